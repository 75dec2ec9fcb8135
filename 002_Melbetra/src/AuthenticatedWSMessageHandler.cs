/*
 * An HTTP handler that adds the stored user's access token as a Bearer Authorization header to
 * each outgoing request, then passes the request on.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Melbetra.Interfaces;

namespace Melbetra
{
    public class AuthenticatedWSMessageHandler : HttpClientHandler
    {
        private readonly IUserPersistence up;

        public AuthenticatedWSMessageHandler(IUserPersistence up)
        {
            this.up = up;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // See if we have some credentials
            var token = this.up.GetStoredUser()?.access_token;

            // If there is no stored user or the token is empty, the request goes out unchanged,
            // without authorization.
            if (!string.IsNullOrEmpty(token))
            {
                // TryAddWithoutValidation skips header format checks and does not throw when the
                // header can't be added.
                request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
