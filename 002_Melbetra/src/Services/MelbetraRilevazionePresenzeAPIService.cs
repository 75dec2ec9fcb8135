/*
 * Records driver attendance. Start-of-shift and end-of-shift events go through the injected
 * IMelbetraWS as InsertPresenza calls, and location readings are posted with RestSharp. Starting a
 * shift takes two calls: the insert, then a fetch of the driver's started records to find the new
 * record and its IDRilevazione. The caller later passes that id and start time back to end the
 * shift. A web-service call counts as successful only on a 2xx status whose JSON "ret" value is
 * not "Error".
 */
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Melbetra.Services
{
    /// <summary>
    /// Shift start and end go through IMelbetraWS. Location points go through a RestSharp client
    /// aimed at Globals.MelbetraViaggiAPIUrl.
    /// </summary>
    public class MelbetraRilevazionePresenzeAPIService : IMelbetraRilevazionePresenzeAPI
    {
        /// <summary>
        /// Rebuilt by UpdateBaseUrlClient; each request uses whichever client is current at that
        /// moment.
        /// </summary>
        private RestClient _client;
        /// <summary>
        /// Kept so that a rebuilt client gets the same authenticator as the first one.
        /// </summary>
        private RestAuthenticator _authenticator;
        private readonly IMelbetraWS wsClient;
        public MelbetraRilevazionePresenzeAPIService(IMelbetraWS ws,RestAuthenticator authenticator)
        {
            _client = new RestClient(Globals.MelbetraViaggiAPIUrl)
            {
                Authenticator = authenticator
            };
            wsClient = ws;
            _authenticator = authenticator;
        }

        /// <summary>
        /// The client keeps the URL it was built with. Call this after Globals.MelbetraViaggiAPIUrl
        /// changes. The same authenticator is reused.
        /// </summary>
        public void UpdateBaseUrlClient()
        {
            _client = new RestClient(Globals.MelbetraViaggiAPIUrl);
            _client.Authenticator = _authenticator;
        }   

        /// <summary>
        /// DataFine is the device clock at the moment of the call. dataInizio and idRilevazione are
        /// expected to come from the record returned when the shift started. A non-2xx status gives
        /// false.
        /// </summary>
        public async Task<bool> InsertRilevazioneFineGiornata(int idAutista,int idRilevazione, DateTime dataInizio,string note)
        {
            InsertPresenzaModel newPresenza = new InsertPresenzaModel()
            {
                IDAutista=idAutista,
                DataFine=DateTime.Now,
                DataInizio=dataInizio,
                IDRilevazione=idRilevazione,
                Note=note
            };

            var response = await wsClient.InsertPresenza(newPresenza);

            if (response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                var responseDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseContent);
                // The body must be a JSON object containing "ret"; if it is missing,
                // KeyNotFoundException propagates, since there is no try here. The comparison is
                // exact and case-sensitive, so "error" counts as success.
                if(!responseDictionary["ret"].ToString().Equals("Error"))                
                    return true;
                else
                    return false;
            }
            else
            {
                return false;
            }

        }

        public async Task<RilevamentiPresenzeModel> InsertRilevazioneInizioGiornata(int idAutista)
        {
            // Only the driver and a start time of now are sent; the end time and record id are
            // left unset.
            InsertPresenzaModel newPresenza = new InsertPresenzaModel()
            {
                IDAutista = idAutista,                
                DataInizio = DateTime.Now                
            };

            var response = await wsClient.InsertPresenza(newPresenza);
            if (response.IsSuccessStatusCode)
            {
               var responseContent = await response.Content.ReadAsStringAsync();
               var responseDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseContent);
               if(!responseDictionary["ret"].ToString().Equals("Error"))
               {
                    // The insert response carries no record, so the started records are listed and
                    // the one with the highest IDRilevazione is taken: ids 41 and 57 give 57.
                    response = await wsClient.GetRilevamentiPresenzeIniziate(idAutista);
                    if (response.IsSuccessStatusCode)
                    {
                        responseContent = await response.Content.ReadAsStringAsync();
                        var processoDiVenditaDTO = JsonConvert.DeserializeObject<IEnumerable<RilevamentiPresenzeModel>>(responseContent);
                        return processoDiVenditaDTO?.OrderByDescending(r => r.IDRilevazione)?.FirstOrDefault();
                    }                    
               }
            }

            // Null means any step failed: a non-2xx insert, a "ret" of "Error", a non-2xx fetch,
            // or an empty list.
            return await Task.FromResult<RilevamentiPresenzeModel>(null);
        }

        public async Task<bool> InsertRilevamento(GeolocationItem rilevamento, int idAzienda)
        {
            try
            {
                // The company id travels in the query string and the reading travels as the JSON
                // body.
                var request = new RestRequest(String.Format("v2/viaggi/AddRilevameto?idazienda={0}", idAzienda),Method.POST)
                                          .AddJsonBody(rilevamento);
                request.RequestFormat = DataFormat.Json;
                var response = await _client.ExecuteAsync(request);
                
                // False for a non-2xx or failed response; the catch below also turns any thrown
                // exception into false.
                return response.IsSuccessful;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
