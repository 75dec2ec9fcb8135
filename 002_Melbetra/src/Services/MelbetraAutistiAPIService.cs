/*
 * Fetches and updates driver records from the remote API through one RestSharp client, whose
 * authenticator is attached to every request it sends. The read methods expect a BaseWSResponse
 * envelope whose success flag gates parsing its payload text into the model type. Any exception or
 * false flag yields an empty list or empty model instead of an error, so callers cannot tell a
 * failure from no data. The base URL is read from Globals at construction, and UpdateBaseUrlClient
 * must run after that value changes for later requests to use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using RestSharp;

using DataFormat = RestSharp.DataFormat;
using Method = RestSharp.Method;

namespace Melbetra.Services
{
    public class MelbetraAutistiAPIService : IMelbetraAutistiAPIService
    {
        private RestClient _client;
        private RestAuthenticator _authenticator;

        public MelbetraAutistiAPIService(RestAuthenticator authenticator)
        {
            _client = new RestClient(Globals.MelbetraViaggiAPIUrl)
            {
                Authenticator = authenticator
            };
            // Kept so UpdateBaseUrlClient can attach the same authenticator to the rebuilt client.
            _authenticator = authenticator;

        }

        /// <summary>
        /// Replaces the whole client rather than changing its base URL.
        /// </summary>
        public void UpdateBaseUrlClient() =>
            _client = new RestClient(Globals.MelbetraViaggiAPIUrl)
            {
                Authenticator = _authenticator
            };

        public async Task<List<AutistiModel>> GetAllAutistiByAzienda(string idAzienda)
        {
            try
            {
                var request = new RestRequest("v2/drivers/driversbycompany", Method.GET) { RequestFormat = DataFormat.Json };
                request.AddParameter("idcompany", idAzienda);

                var response = await _client.ExecuteAsync<BaseWSResponse>(request);

                // If Data is null, reading data.success throws and the catch below returns the
                // empty list.
                BaseWSResponse data = response.Data;
                if (data.success)
                {
                    // The payload's ToString text is parsed as a JSON array of drivers.
                    var items = JsonConvert.DeserializeObject<IEnumerable<AutistiModel>>(data.payload.ToString());
                    return items.ToList();
                }
            }
            catch (System.Exception)
            {
            }
            // Reached on any exception or when success is false.
            return new List<AutistiModel>();
        }

        public async Task<AutistiModel> GetAutistaById(string idAutista)
        {
            try
            {
                    var request = new RestRequest("v2/drivers/driver", Method.GET) { RequestFormat = DataFormat.Json };
                    request.AddParameter("iddriver", idAutista);
                var response = await _client.ExecuteAsync<BaseWSResponse>(request);

                BaseWSResponse data = response.Data;
                if (data.success)
                {
                    var autista = JsonConvert.DeserializeObject<AutistiModel>(data.payload.ToString());
                    return autista;
                }
            }
            catch (System.Exception)
            {
            }
            // Returns an empty model rather than null for a failed or unsuccessful lookup.
            return new AutistiModel();
        }

        public async Task<bool> UpdateAutista(int idAzienda, AutistiModel autista)
        {
            try
            {
                string jsonData = JsonConvert.SerializeObject(autista);
                var request = new RestRequest($"v2/autisti/update-lite?idazienda={idAzienda}", Method.POST) { RequestFormat = DataFormat.Json };
                // The model is serialized with Newtonsoft first, and the resulting string is
                // passed as the body.
                request.AddJsonBody(jsonData);

                var response = await _client.ExecuteAsync<BaseWSResponse>(request);
                // Both must hold; IsSuccessful is checked first, so Data is only read after a
                // successful HTTP response.
                return response.IsSuccessful && response.Data.success;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
