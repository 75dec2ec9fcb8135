/*
 * Wraps three receipt calls to the payment API. Each method builds a request on one shared
 * RestClient, whose base URL and authenticator are fixed at construction. Each method re-parses
 * the raw body as a RegistrationResponse and reduces the outcome to a bool. Any transport failure,
 * non-success status, parse error or exception yields false. So false cannot tell "no" apart from
 * "failed".
 */
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melbetra.Services
{
    public class MelbetraBillyAPIService : IMelbetraBillyAPI
    {
        readonly RestClient _client;
        /// <summary>
        /// Globals.MelbetraPaymentAPIUrl is read only here, so a later change to it does not reach
        /// this instance.
        /// </summary>
        public MelbetraBillyAPIService(RestAuthenticator authenticator)
        {
            _client = new RestClient(Globals.MelbetraPaymentAPIUrl)
            {
                Authenticator = authenticator
            };
        }

        /**
         * Verifica se ci sono scontrini emessi per questo viaggio.
         */
        public async Task<bool> CheckReceiptEmit(int idAzienda, int idViaggio)
        {
            try
            {
                // Both ids go straight into the query string; the endpoint answers whether an
                // invoice exists for the trip.
                var request = new RestRequest($"v2/viaggi/invoice-exists?idazienda={idAzienda}&idviaggio={idViaggio}", Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };

                var response = await _client.ExecuteAsync<RegistrationResponse>(request);

                if (response.IsSuccessful)
                {
                    var result = JsonConvert.DeserializeObject<RegistrationResponse>(response.Content);

                    if (result.success)
                    {
                        // The payload is re-serialized through ToString and read as a loose
                        // key/value map, so its shape is not checked beyond the lookup below.
                        var d = JsonConvert.DeserializeObject<Dictionary<string, object>>(result.payload.ToString());

                        // True needs an "idFattura" key with non-blank text, for example "123". An
                        // empty or whitespace value counts as not emitted. A null value makes
                        // ToString throw, which the catch turns into false.
                        return (d.ContainsKey("idFattura") && !string.IsNullOrWhiteSpace(d["idFattura"].ToString()));
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                // The exception is dropped, so network and parsing problems look the same as "no
                // receipt".
                return false;
            }
        }

        /**
         * Emetti scontrino e invialo al cliente.
         */
        public async Task<bool> EmitAndSendReceipt(int idAzienda, int idViaggio, string sendEmail, string codiceLotteria)
        {
            try
            {
                var request = new RestRequest($"v2/cicloattivo/scontrini/scontrina-invia?idazienda={idAzienda}", Method.POST)
                {
                    RequestFormat = DataFormat.Json
                };

                // The anonymous object's property names become the JSON field names the endpoint
                // reads, so renaming them changes the request.
                var sendableObj = new
                {
                    email = sendEmail,
                    viaggioId = idViaggio,
                    codiceLotteria = codiceLotteria
                };

                request.AddJsonBody(JsonConvert.SerializeObject(sendableObj));

                var response = await _client.ExecuteAsync<RegistrationResponse>(request);

                if (response.IsSuccessful)
                {
                    var result = JsonConvert.DeserializeObject<RegistrationResponse>(response.Content);

                    // A 2xx HTTP status alone is not enough: the body's own success flag decides
                    // the result.
                    return result.success;
                }

                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /**
         * Effettua l'invio dello scontrino di un viaggio già emesso.
         */
        public async Task<bool> SendReceipt(int idAzienda, int idViaggio, string sendEmail)
        {
            try
            {
                // Uses a different endpoint from EmitAndSendReceipt and sends no lottery code. It
                // only re-sends a receipt that already exists.
                var request = new RestRequest($"v2/cicloattivo/scontrini/invia-scontrino?idazienda={idAzienda}", Method.POST)
                {
                    RequestFormat = DataFormat.Json
                };

                var sendableObj = new
                {
                    email = sendEmail,
                    viaggioId = idViaggio
                };

                request.AddJsonBody(JsonConvert.SerializeObject(sendableObj));

                var response = await _client.ExecuteAsync<RegistrationResponse>(request);

                if (response.IsSuccessful)
                {
                    var result = JsonConvert.DeserializeObject<RegistrationResponse>(response.Content);

                    return result.success;
                }

                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
}
