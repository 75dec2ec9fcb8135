/*
 * Sends passenger list, delete and insert requests as JSON POSTs to the service at
 * Globals.MelbetraPaymentAPIUrl through a synchronous RestSharp client. All three methods follow
 * one pattern: the request object is posted unchanged and the deserialized PasseggeriResponse is
 * returned directly. A transport error, a missing body or a thrown exception instead becomes a new
 * PasseggeriResponse with success false and a message. The client is readonly and has no rebuild
 * method, so the base URL is fixed when the instance is created.
 */
using System;
using System.Net.Http;
using Melbetra.Interfaces;
using Melbetra.Models;
using RestSharp;
using RestSharp.Authenticators;

namespace Melbetra.Services
{
    /// <summary>
    /// class used to make web service calls
    /// </summary>
    public class MelbetraPasseggeriAPIService : IMelbetraPasseggeriAPI
    {
        /// <summary>
        /// the restsharp client instance
        /// </summary>
        private readonly RestClient _client;

        /// <summary>
        /// Creates new instance of <see cref="MelbetraPasseggeriAPIService"/>.
        /// </summary>
        /// <param name="authenticator">the authenticator</param>
        public MelbetraPasseggeriAPIService(RestAuthenticator authenticator)
        {
            _client = new RestClient(Globals.MelbetraPaymentAPIUrl)
            {
                Authenticator = authenticator
            };
        }

        /// <summary>
        /// Execute blocks the calling thread until the server answers or the request fails.
        /// </summary>
        public PasseggeriResponse GetListaPasseggeri(PasseggeriRequest req)
        {
            try
            {
                var request = new RestRequest("passeggeri/getpasseggeri", Method.POST)
                {
                    RequestFormat = DataFormat.Json,
                };
                request.AddJsonBody(req);

                var response = _client.Execute<PasseggeriResponse>(request);
                // When RestSharp leaves ErrorMessage null, the HTTP status description becomes the
                // message, so the returned response is never null.
                if (response.ErrorException != null || response.Data == null)
                    return new PasseggeriResponse() { success = false, message = response.ErrorMessage ?? response.StatusDescription };
                var passeggeriResposne = response.Data;

                return passeggeriResposne;
            }
            catch(Exception ex)
            {
                return new PasseggeriResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Follows the same pattern as the list call, posted to the delete endpoint.
        /// </summary>
        public PasseggeriResponse DeletePasseggero(PasseggeriRequest req)
        {
            try
            {
                var request = new RestRequest("passeggeri/deletepasseggero", Method.POST)
                {
                    RequestFormat = DataFormat.Json,
                };
                request.AddJsonBody(req);

                var response = _client.Execute<PasseggeriResponse>(request);
                if (response.ErrorException != null || response.Data == null)
                    return new PasseggeriResponse() { success = false, message = response.ErrorMessage ?? response.StatusDescription };
                var passeggeriResposne = response.Data;

                return passeggeriResposne;
            }
            catch (Exception ex)
            {
                return new PasseggeriResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Follows the same pattern, posted to the insert endpoint.
        /// </summary>
        public PasseggeriResponse InsertNewPasseggero(PasseggeriRequest req)
        {
            try
            {
                var request = new RestRequest("passeggeri/insertpasseggero", Method.POST)
                {
                    RequestFormat = DataFormat.Json,
                };
                request.AddJsonBody(req);

                var response = _client.Execute<PasseggeriResponse>(request);
                if (response.ErrorException != null || response.Data == null)
                    return new PasseggeriResponse() { success = false, message = response.ErrorMessage ?? response.StatusDescription };
                var passeggeriResposne = response.Data;

                return passeggeriResposne;
            }
            catch (Exception ex)
            {
                return new PasseggeriResponse() { success = false, message = ex.Message };
            }
        }
    }
}
