/*
 * Wraps the payment and Nexi endpoints of the service at Globals.MelbetraPaymentAPIUrl with a
 * synchronous RestSharp client whose authenticator is kept across rebuilds. Every call reads a
 * PaymentResponse envelope. Some methods return the envelope itself, while others unpack its
 * payload with Json.NET or parse it as an int or a bool. On failure the methods give back
 * different things: a success-false PaymentResponse, raw Data that may be null, null, false, an
 * empty list or the number 1, so each caller must check the form its method uses.
 * UpdateBaseUrlClient replaces the client so later calls reach a changed URL.
 */
using System;
using System.Collections.Generic;
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;

using App = Xamarin.Forms.Application;

namespace Melbetra.Services
{
    /// <summary>
    /// class used to make web service calls
    /// </summary>
    public class MelbetraPaymentAPIService : IMelbetraPaymentAPI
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
        /// Creates new instance of <see cref="MelbetraPaymentAPIService"/>.
        /// </summary>
        /// <param name="authenticator">the authenticator</param>
        public MelbetraPaymentAPIService(RestAuthenticator authenticator)
        {
            _client = new RestClient(Globals.MelbetraPaymentAPIUrl)
            {
                Authenticator = authenticator
            };
            _authenticator = authenticator;
        }

        /// <summary>
        /// Rebuilds the client for a changed Globals.MelbetraPaymentAPIUrl. The saved authenticator
        /// is kept, so no new login is needed.
        /// </summary>
        public void UpdateBaseUrlClient()
        {
            _client = new RestClient(Globals.MelbetraPaymentAPIUrl);
            _client.Authenticator = _authenticator;
        }
        
        /// <summary>
        /// Posts the payment. When no body could be deserialized, it builds a success-false
        /// response carrying RestSharp's error message, and a thrown exception gives one carrying
        /// the exception message.
        /// </summary>
        public PaymentResponse SendPaymentData(PaymentRequest req)
        {
            try
            {
                var request = new RestRequest("payment/insertpayment", Method.POST)
                {
                    RequestFormat = DataFormat.Json,
                };
                request.AddJsonBody(req);

                var response = _client.Execute<PaymentResponse>(request);
                var webServiceResult = response.Data;

                return webServiceResult ?? new PaymentResponse() { success = false, message = response.ErrorMessage };
            }
            catch (Exception ex)
            {
                return new PaymentResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Unlike SendPaymentData, this returns Data unchanged, so the result is null when no body
        /// could be deserialized. Only thrown exceptions become a success-false response.
        /// </summary>
        public PaymentResponse ClearPaymentData(PaymentRequest req)
        {
            try
            {
                var request = new RestRequest("payment/clearpayment", Method.POST)
                {
                    RequestFormat = DataFormat.Json,
                };
                request.AddJsonBody(req);

                var response = _client.Execute<PaymentResponse>(request);
                var webServiceResult = response.Data;

                return webServiceResult;
            }
            catch (Exception ex)
            {
                return new PaymentResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Sends the payment method as a query parameter and, like ClearPaymentData, may return
        /// null.
        /// </summary>
        public PaymentResponse CheckDirect(string metododipagamento)
        {
            try
            {
                var request = new RestRequest("payment/checkdirect", Method.GET)
                {
                    RequestFormat = DataFormat.Json,
                };

                request.AddParameter("metododipagamento", metododipagamento);

                var response = _client.Execute<PaymentResponse>(request);
                var webServiceResult = response.Data;

                return webServiceResult;
            }
            catch (Exception ex)
            {
                return new PaymentResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Returns the trip's Nexi payment. It returns null when the envelope reports failure or
        /// the payload text is empty, and also when anything throws, including a null body or a
        /// null payload reaching ToString.
        /// </summary>
        public NexiPagamentiViaggio CheckNexiPayment(String idviaggio, String idazienda)
        {
            try
            {
                var request = new RestRequest("payment/checknexipayment", Method.GET)
                {
                    RequestFormat = DataFormat.Json,
                };

                request.AddParameter("idviaggio", idviaggio);
                request.AddParameter("idazienda", idazienda);
                
                var response = _client.Execute<PaymentResponse>(request);
                

                var webServiceResult = response.Data;
                if (webServiceResult.success && !string.IsNullOrEmpty(webServiceResult.payload.ToString()))
                {

                    var nexiPayment = JsonConvert.DeserializeObject<NexiPagamentiViaggio>(webServiceResult.payload.ToString());
                    return nexiPayment;
                }


                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        /// <summary>
        /// Posts an AllowNexiRequest that pairs the Nexi trip id with the allow flag. The result is
        /// the envelope's success flag, and false on any exception, including a missing body.
        /// </summary>
        public bool AllowNexiDriverTransaction(String idnexi, bool allow)
        {
            try
            {
                var request = new RestRequest("payment/allowdrivertransaction", Method.POST)
                {
                    RequestFormat = DataFormat.Json,
                };

                AllowNexiRequest anr = new AllowNexiRequest()
                {
                    idnexiviaggio = idnexi,
                    allowdrivertransaction = allow,
                };

                request.AddJsonBody(anr);

                var response = _client.Execute<PaymentResponse>(request);

                var webServiceResult = response.Data;

                return webServiceResult.success;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Lists the client's Nexi payments for a company. Failure gives an empty list, never null.
        /// </summary>
        public IEnumerable<NexiPagamentiModel> GetNexiPayments(int idCliente, int idAzienda)
        {
            try
            {
                var request = new RestRequest("payment/nexi/list", Method.GET)
                {
                    RequestFormat = DataFormat.Json,
                };
                
                request.AddParameter("idCliente", idCliente);
                request.AddParameter("idAzienda", idAzienda);

                var response = _client.Execute<PaymentResponse>(request);
                var webServiceResult = response.Data;

                if (webServiceResult.success)
                {
                    var totalPayments = JsonConvert.DeserializeObject<IEnumerable<NexiPagamentiModel>>(webServiceResult.payload.ToString());
                    return totalPayments;
                }
            }
            catch (Exception ex)
            {

            }

            return new List<NexiPagamentiModel>();
        }

        /// <summary>
        /// Sends the deletion as a GET with idPagamento in the query. It builds a success-false
        /// response when no body arrives.
        /// </summary>
        public PaymentResponse DeleteNexiCard(int idPagamento)
        {
            try
            {
                var request = new RestRequest("payment/nexi/delete", Method.GET);

                request.AddParameter("idPagamento", idPagamento);

                var response = _client.Execute<PaymentResponse>(request);
                var webServiceResult = response.Data;

                return webServiceResult ?? new PaymentResponse() { success = false, message = response.ErrorMessage };
            }
            catch (Exception ex)
            {
                return new PaymentResponse() { success = false, message = ex.Message };
            }
        }
        
        /// <summary>
        /// Reads the next progressive number for the client from the payload text, so a payload of
        /// 7 gives 7. A false success flag, a missing body, or payload text that int.Parse rejects
        /// all give 1.
        /// </summary>
        public int GetNextProgressivoCliente(int idCliente, int idAzienda)
        {
            try
            {
                var request = new RestRequest("payment/nextprogressivo", Method.GET);

                request.AddParameter("idCliente", idCliente);
                request.AddParameter("idAzienda", idAzienda);

                var response = _client.Execute<PaymentResponse>(request);
                var webServiceResult = response.Data;

                if (webServiceResult.success)
                {
                    var progressivo = int.Parse(webServiceResult.payload.ToString());
                    return progressivo;
                }

            }
            catch (Exception ex)
            { }

            return 1;
        }

        /// <summary>
        /// Reads a boolean from the payload text. bool.Parse accepts true or false in any letter
        /// case, and a null payload falls back to the text false.
        /// </summary>
        public bool GetShowNexiButton(int idViaggio, int idAzienda)
        {
            try
            {
                var request = new RestRequest("payment/shownexibutton", Method.GET);

                request.AddParameter("idViaggio", idViaggio);
                request.AddParameter("idAzienda", idAzienda);

                var response = _client.Execute<PaymentResponse>(request);
                var webServiceResult = response.Data;

                if (webServiceResult.success)
                {
                    // Any other text, such as 1, makes bool.Parse throw, and the catch turns that
                    // into false.
                    var showNexiButton = bool.Parse(webServiceResult?.payload?.ToString() ?? "false");
                    return showNexiButton;
                }
            }
            catch (Exception ex)
            {
                
            }

            return false;
        }

        /// <summary>
        /// Parses the payload the same way as GetShowNexiButton, against the dofromviaggio
        /// endpoint. Returns false whenever the call fails or the flag is off.
        /// </summary>
        public bool NexiDoFromViaggio(int idViaggio, int idAzienda)
        {
            try
            {
                var request = new RestRequest("payment/nexi/dofromviaggio", Method.GET);

                request.AddParameter("idViaggio", idViaggio);
                request.AddParameter("idAzienda", idAzienda);

                var response = _client.Execute<PaymentResponse>(request);
                var webServiceResult = response.Data;

                if (webServiceResult.success)
                {
                    var doFromViaggio = bool.Parse(webServiceResult?.payload?.ToString() ?? "false");
                    return doFromViaggio;
                }
            }
            catch (Exception ex)
            {
                
            }

            return false;
        }
    }
}
