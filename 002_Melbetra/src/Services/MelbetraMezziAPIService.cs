/*
 * Calls the vehicle endpoints of the REST service at Globals.MelbetraViaggiAPIUrl through an
 * authenticated RestSharp client. Each read sends a GET, reads the shared BaseWSResponse envelope
 * and, when its success flag is set, parses the payload with Json.NET into the model type. Any
 * exception, including a missing body or bad JSON, is caught and becomes an empty list, null or
 * false, so a failed call and an empty result look the same to callers. UpdateBaseUrlClient swaps
 * the client in place, so calls made after it use the new URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;

using App = Xamarin.Forms.Application;
using Melbetra.Interfaces;
using Melbetra.Models;

namespace Melbetra.Services
{
    /// <summary>
    /// class used to make web service calls
    /// </summary>
    public class MelbetraMezziAPIService : IMelbetraMezziAPIService
    {
        /// <summary>
        /// the restsharp client instance
        /// </summary>
        private RestClient _client;

        /// <summary>
        /// stored here in order to update the base url without re-login
        /// </summary>
        private RestAuthenticator _authenticator;

        /// <summary>
        /// Creates new instance of <see cref="MelbetraMezziAPIService"/>.
        /// </summary>
        /// <param name="authenticator">the authenticator</param>
        public MelbetraMezziAPIService(RestAuthenticator authenticator)
        {
            _client = new RestClient(Globals.MelbetraViaggiAPIUrl)
            {
                Authenticator = authenticator
            };
            _authenticator = authenticator;
        }

        /// <summary>
        /// Rebuilds the client so a changed Globals.MelbetraViaggiAPIUrl takes effect. The saved
        /// authenticator is reattached, so no new login is needed.
        /// </summary>
        public void UpdateBaseUrlClient()
        {
            _client = new RestClient(Globals.MelbetraViaggiAPIUrl);
            _client.Authenticator = _authenticator;
        }

        /// <summary>
        /// Returns the company's vehicles. A false success flag or any exception gives an empty
        /// list, never null.
        /// </summary>
        public async Task<List<MezziModel>> GetAllMezziByAzienda(string idAzienda)
        {
            try
            {
                var request = new RestRequest("v2/cars/carsbycompany", Method.GET)
                {
                    RequestFormat = DataFormat.Json,
                };
                // On a GET request RestSharp sends this as the idcompany query-string parameter.
                request.AddParameter("idcompany", idAzienda);

                var res = await _client.ExecuteAsync<BaseWSResponse>(request);
                // If the body could not be read as BaseWSResponse, Data is null and the next line
                // throws, which lands in the catch.
                var webServiceResult = res.Data;

                if (webServiceResult.success)
                {
                    // The payload is rendered back to text with ToString and parsed again as a
                    // vehicle list.
                    var listMezzi = JsonConvert.DeserializeObject<IEnumerable<MezziModel>>(webServiceResult.payload.ToString());
                    return listMezzi.ToList();
                }
            }
            catch (Exception e)
            {
            }

            return new List<MezziModel>();
        }

        /// <summary>
        /// Handles the envelope like the list call, but for one vehicle by id. Returns null on any
        /// failure or a false success flag.
        /// </summary>
        public async Task<MezziModel> GetMezzoById(string idmezzo)
        {
            try
            {
                var request = new RestRequest("v2/cars/car", Method.GET)
                {
                    RequestFormat = DataFormat.Json,
                };
                request.AddParameter("idcar", idmezzo);

                var res = await _client.ExecuteAsync<BaseWSResponse>(request);
                var webServiceResult = res.Data;

                if (webServiceResult.success)
                {
                    var mezzo = JsonConvert.DeserializeObject<MezziModel>(webServiceResult.payload.ToString());
                    return mezzo;
                }
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        /// Fetches the vehicle categories. It takes no parameters and returns an empty list on
        /// failure.
        /// </summary>
        public async Task<List<CategorieMezziModel>> GetCategorie()
        {
            try
            {
                var request = new RestRequest("v2/cars/categories", Method.GET)
                {
                    RequestFormat = DataFormat.Json,
                };

                var res = await _client.ExecuteAsync<BaseWSResponse>(request);
                var webServiceResult = res.Data;

                if (webServiceResult.success)
                {
                    var ListaCategorie = JsonConvert.DeserializeObject<IEnumerable<CategorieMezziModel>>(webServiceResult.payload.ToString());
                    return ListaCategorie.ToList();
                }
            }
            catch (Exception e)
            {
            }

            return new List<CategorieMezziModel>();
        }

        /// <summary>
        /// Posts the vehicle with the company id in the URL query. Returns true only when the HTTP
        /// call succeeds and the envelope reports success, and false on any exception.
        /// </summary>
        public async Task<bool> UpdateMezzo(string idAzienda, MezziModel mezzo)
        {
            try
            {
                // The model is serialized with Json.NET here, so Json.NET settings and attributes
                // on the model shape the body.
                var json = JsonConvert.SerializeObject(mezzo);
                var request = new RestRequest("v2/cars/update-lite?idazienda=" + idAzienda, Method.POST)
                {
                    RequestFormat = DataFormat.Json,
                };
                request.AddJsonBody(json);

                var response = await _client.ExecuteAsync<BaseWSResponse>(request);
                // The && short-circuits, so Data is read only after a successful HTTP status.
                return response.IsSuccessful && response.Data.success;
            }
            catch (Exception e)
            {
            }

            return false;
        }
    }
}
