using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;

namespace Melbetra.Services
{
    /// <summary>
    /// Looks up and adds customers through the payment API. The authenticator is kept so the client
    /// can be rebuilt after Globals.MelbetraPaymentAPIUrl changes.
    /// </summary>
    public class MelbetraClientiAPIService : IMelbetraClientiAPI
    {
        private RestClient _client;
        private RestAuthenticator _authenticator;
        public MelbetraClientiAPIService(RestAuthenticator authenticator)
        {
            _client = new RestClient(Globals.MelbetraPaymentAPIUrl)
            {
                Authenticator = authenticator
            };
            _authenticator = authenticator;
        }

        /// <summary>
        /// The client reads the base URL only when it is built, so call this after changing
        /// Globals.MelbetraPaymentAPIUrl or requests keep going to the old address.
        /// </summary>
        public void UpdateBaseUrlClient()
        {
            _client = new RestClient(Globals.MelbetraPaymentAPIUrl)
            {
                Authenticator = _authenticator
            };
        }

        /// <summary>
        /// Returns an empty list on transport failure, when success is false, on a null payload, or
        /// on bad JSON. An empty list does not mean the company has no customers.
        /// </summary>
        public async Task<List<ClientiSearchModel>> GetClientiByIdAzienda(string idAzienda)
        {
            try
            {
                var request = new RestRequest("v2/clienti/clientibyazienda", Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };

                request.AddParameter("idazienda", idAzienda);

                var response = await _client.ExecuteAsync<PaymentResponse>(request);

                var resp = response.Data;

                if (resp.success)
                {
                    // payload is parsed a second time from its string form into the customer list.
                    var clienti = JsonConvert.DeserializeObject<IEnumerable<ClientiSearchModel>>(resp.payload.ToString());

                    return new List<ClientiSearchModel>(clienti);
                }
            }
            catch (Exception) { /* Nothing to do, just return an empty list! */ }

            return new List<ClientiSearchModel>();
        }

        /// <summary>
        /// Returns the new customer's id, or -1 on any failure, including a payload that is not an
        /// integer.
        /// </summary>
        public async Task<int> InsertClienteLite(InsertClienteLiteModel body, int idAzienda)
        {
            try
            {
                var data = JsonConvert.SerializeObject(body);

                var request = new RestRequest($"v2/clienti/insertcliente?idazienda={idAzienda}&mode=lite", Method.POST)
                {
                    RequestFormat = DataFormat.Json
                };

                // The body is already a JSON string, so RestSharp sends that string as it is.
                request.AddJsonBody(data);

                var response = await _client.ExecuteAsync<PaymentResponse>(request);

                var resp = response.Data;

                if (resp.success)
                {
                    var insertedId = int.Parse(resp.payload.ToString());

                    return insertedId;
                }
            }
            catch (Exception) { /* Nothing to do, just return the exit code */  }

            return -1;
        }
    }
}
