using System;
using System.Net;
using System.Threading.Tasks;
using Melbetra.Interfaces;
using Melbetra.Models;
using Melbetra.Services;
using Newtonsoft.Json;
using RestSharp;

using DataFormat = RestSharp.DataFormat;
using Method = RestSharp.Method;

namespace Melbetra.Authentication
{
    /// <summary>
    /// Keeps the stored user in step with the server. Validate refreshes the stored user from the
    /// server, and Logout forgets it on the phone and ends the session on the server. A single
    /// instance is shared by the whole app.
    /// </summary>
    public class Authentication
    {
        /// <summary>
        /// How long Validate waits for the server before treating it as unreachable, in ms.
        /// </summary>
        private const int ValidateTimeout = 15000;

        /// <summary>
        /// How long Logout waits for the server, in ms. The user is signed out locally either way.
        /// </summary>
        private const int LogoutTimeout = 10000;

        private readonly IUserPersistence _userPersistence;
        private readonly RestAuthenticator _authenticator;

        public Authentication(IUserPersistence userPersistence, RestAuthenticator authenticator)
        {
            _userPersistence = userPersistence;
            _authenticator = authenticator;
        }

        /// <summary>
        /// Returns the current state of the stored user, or null when there is none.
        /// - With no stored token (a sign-in waiting for its one-time code) the stored user is
        ///   returned as it is: there is nothing for the server to check yet.
        /// - Otherwise the server is asked; its answer is saved and returned.
        /// - When the server rejects the token (HTTP 401), the stored user is deleted and null is
        ///   returned.
        /// - When the server cannot be reached or gives no usable answer, the stored user is
        ///   returned as it is, since a phone may be offline.
        /// With throwError true each failure throws instead (a rejected token after deleting the
        /// user).
        /// </summary>
        public async Task<Registration> Validate(bool throwError)
        {
            var stored = _userPersistence.GetStoredUser();

            if (stored == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(stored.access_token))
            {
                return stored;
            }

            IRestResponse<RegistrationResponse> response;
            try
            {
                var request = new RestRequest("v2/registration/validate", Method.GET)
                {
                    RequestFormat = DataFormat.Json,
                    Timeout = ValidateTimeout
                };
                if (!string.IsNullOrEmpty(stored.idazienda))
                {
                    request.AddParameter("idazienda", stored.idazienda);
                }

                // The client is built on each call, so a change of Globals.IsStaging is followed.
                // The authenticator adds the stored token as the Bearer header.
                var client = new RestClient(Globals.MelbetraRegistrationAPIUrl)
                {
                    Authenticator = _authenticator
                };

                response = await client.ExecuteAsync<RegistrationResponse>(request);
            }
            catch (Exception ex)
            {
                if (throwError)
                {
                    throw;
                }

                Console.WriteLine(ex);
                return stored;
            }

            // The server answered and refused the token: the session is over.
            if (response.ResponseStatus == ResponseStatus.Completed && response.StatusCode == HttpStatusCode.Unauthorized)
            {
                _userPersistence.DeleteUser();
                _userPersistence.DeleteToken();

                if (throwError)
                {
                    throw new UnauthorizedAccessException(response.Data?.message ?? "Unauthorized");
                }

                return null;
            }

            // No answer at all: offline, timed out or refused.
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                if (throwError)
                {
                    throw new WebException(response.ErrorMessage ?? "The server cannot be reached", response.ErrorException, WebExceptionStatus.ConnectFailure, null);
                }

                return stored;
            }

            try
            {
                var resp = response.Data;

                if (response.IsSuccessful && resp != null && resp.success && resp.payload != null)
                {
                    var user = JsonConvert.DeserializeObject<Registration>(RalneTraService.PayloadText(resp.payload));

                    if (user != null)
                    {
                        // SaveUser keeps the stored token when the server's copy carries none, and
                        // writes it into user, so the returned user has it too.
                        _userPersistence.SaveUser(user);
                        return user;
                    }
                }

                if (throwError)
                {
                    throw new InvalidOperationException(resp?.message ?? response.ErrorMessage ?? $"Validation failed ({(int)response.StatusCode})");
                }
            }
            catch (Exception ex) when (!throwError)
            {
                Console.WriteLine(ex);
            }

            return stored;
        }

        /// <summary>
        /// Forgets the stored user and token, then tells the server, sending the token that was
        /// stored. A failure of that call is ignored: the user is signed out on the phone anyway.
        /// The stored company and the settings are left to the callers.
        /// </summary>
        public async Task Logout()
        {
            var token = _userPersistence.GetStoredUser()?.access_token;

            _userPersistence.DeleteUser();
            _userPersistence.DeleteToken();

            if (string.IsNullOrEmpty(token))
            {
                return;
            }

            try
            {
                var request = new RestRequest("v2/registration/logout", Method.POST)
                {
                    RequestFormat = DataFormat.Json,
                    Timeout = LogoutTimeout
                };
                // The stored user is already gone, so the authenticator would add nothing: the
                // token is set here instead.
                request.AddHeader("Authorization", $"Bearer {token}");

                var client = new RestClient(Globals.MelbetraRegistrationAPIUrl);

                await client.ExecuteAsync<RegistrationResponse>(request);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
