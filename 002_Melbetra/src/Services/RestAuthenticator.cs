/*
 * Adds a bearer Authorization header to each request, using the stored user's access token, and
 * leaves the request unchanged when no user or no non-empty token is stored.
 */
using RestSharp;
using RestSharp.Authenticators;
using Melbetra.Interfaces;

namespace Melbetra.Services
{
    public class RestAuthenticator : IAuthenticator
    {
        private readonly IUserPersistence persistence;
        
        public RestAuthenticator(IUserPersistence persistence)
        {
            this.persistence = persistence;
        }

        public void Authenticate(IRestClient client, IRestRequest request)
        {

            var possibileToken = persistence.GetStoredUser()?.access_token;

            if (!string.IsNullOrEmpty(possibileToken))
            {
                request.AddHeader("Authorization", $"Bearer {possibileToken}");
            }
        }

    }
}
