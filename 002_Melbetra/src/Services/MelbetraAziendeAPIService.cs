using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using RalneTra.Models;
using RestSharp;

using DataFormat = RestSharp.DataFormat;
using Method = RestSharp.Method;

namespace Melbetra.Services
{
    /// <summary>
    /// Wraps the company endpoints of the booking API: notification switches, company data and
    /// logo, tax-agency credentials, add-ons and the exchanged-services report. Every method
    /// catches its exceptions and returns a fallback (false, null, an empty list or an empty
    /// result) instead of throwing.
    /// </summary>
    public class MelbetraAziendeAPIService : IMelbetraAziendeAPI
    {
        /// <summary>
        /// the restsharp client instance
        /// </summary>
        private RestClient _client;

        /// <summary>
        /// stored here in order to update the base url without re-login
        /// </summary>
        private readonly RestAuthenticator _authenticator;

        /// <summary>
        /// Creates new instance of <see cref="MelbetraAziendeAPIService"/>.
        /// </summary>
        /// <param name="authenticator">the authenticator</param>
        public MelbetraAziendeAPIService(RestAuthenticator authenticator)
        {
            // The base URL is read once here. A later change to it needs UpdateBaseUrlClient.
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
            _client = new RestClient(Globals.MelbetraViaggiAPIUrl)
            {
                Authenticator = _authenticator
            };
        }

        /// <summary>
        /// Whether the company receives notifications by email. False on any failure.
        /// </summary>
        public Task<bool> CheckNotificheEmailAbilitate(int idAzienda) =>
            GetBool("v2/aziende/notifiche/email", idAzienda);

        /// <summary>
        /// Turns the company's email notifications over (on becomes off and the reverse). True
        /// when the server made the switch.
        /// </summary>
        public Task<bool> SwitchAbilitazioneNotificheEmail(int idAzienda) =>
            PostSuccess($"v2/aziende/notifiche/email/switch?idazienda={idAzienda}", null);

        /// <summary>
        /// Whether the company receives push notifications. False on any failure.
        /// </summary>
        public Task<bool> CheckNotifichePushAbilitate(int idAzienda) =>
            GetBool("v2/aziende/notifiche/push", idAzienda);

        /// <summary>
        /// Turns the company's push notifications over. True when the server made the switch.
        /// </summary>
        public Task<bool> SwitchAbilitazioneNotifichePush(int idAzienda) =>
            PostSuccess($"v2/aziende/notifiche/push/switch?idazienda={idAzienda}", null);

        /// <summary>
        /// Saves the company's data. The company id goes in the query string and the company in
        /// the JSON body.
        /// </summary>
        public Task<bool> UpdateAziendaInfo(Azienda azienda, int idAzienda) =>
            PostSuccess($"v2/aziende/update?idazienda={idAzienda}", azienda);

        /// <summary>
        /// Sends the photo as a multipart file named "file", authenticated by the given token
        /// rather than the stored one. True only when the server reports success; the new logo is
        /// then read back through the company search.
        /// </summary>
        public async Task<bool> UploadAziendaLogo(MediaFile photo, int idAzienda, string accessToken)
        {
            try
            {
                byte[] bytes;
                using (var stream = photo.GetStream())
                using (var memory = new MemoryStream())
                {
                    await stream.CopyToAsync(memory);
                    bytes = memory.ToArray();
                }

                var fileName = Path.GetFileName(photo.Path);
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    fileName = $"logo_{idAzienda}.jpg";
                }

                var request = new RestRequest($"v2/aziende/logo?idazienda={idAzienda}", Method.POST)
                {
                    AlwaysMultipartFormData = true
                };
                request.AddFile("file", bytes, fileName, ContentTypeOf(fileName));

                // With a token given, a client without the authenticator is used, so that the
                // request carries exactly one Authorization header: the one given here.
                var client = _client;
                if (!string.IsNullOrEmpty(accessToken))
                {
                    client = new RestClient(Globals.MelbetraViaggiAPIUrl);
                    request.AddHeader("Authorization", $"Bearer {accessToken}");
                }

                var response = await client.ExecuteAsync<BaseWSResponse>(request);

                return response.IsSuccessful && response.Data.success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The company's tax-agency credentials. Null when none are stored or anything fails.
        /// </summary>
        public Task<AdeCredentials> GetAdeCredentials(int idAzienda) =>
            GetPayload<AdeCredentials>("v2/aziende/ade-credentials", idAzienda);

        public Task<bool> UpdateAdeCredentials(AdeCredentials credentials, int idAzienda) =>
            PostSuccess($"v2/aziende/ade-credentials/update?idazienda={idAzienda}", credentials);

        /// <summary>
        /// The company's add-ons (Billy: receipts). Null on any failure, which callers read as
        /// no add-on.
        /// </summary>
        public Task<ConfigurazioneAddons> GetConfigurazioneAddons(int idAzienda) =>
            GetPayload<ConfigurazioneAddons>("v2/aziende/addons", idAzienda);

        public Task<bool> UpdateConfigurazioneAddons(ConfigurazioneAddons addons, int idAzienda) =>
            PostSuccess($"v2/aziende/addons/update?idazienda={idAzienda}", addons);

        /// <summary>
        /// The companies that exchanged services with this one between dateFrom and dateTo, both
        /// days included. An empty list, never null, on any failure.
        /// </summary>
        public async Task<List<AziendaModel>> GetAziendeServiziScambiati(int idAzienda, DateTime dateFrom, DateTime dateTo)
        {
            try
            {
                var request = new RestRequest("v2/aziende/servizi-scambiati", Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddParameter("idazienda", idAzienda);
                request.AddParameter("datefrom", FormatDate(dateFrom));
                request.AddParameter("dateto", FormatDate(dateTo));

                var response = await _client.ExecuteAsync<BaseWSResponse>(request);
                var webServiceResult = response.Data;

                if (webServiceResult.success)
                {
                    var aziende = JsonConvert.DeserializeObject<IEnumerable<AziendaModel>>(RalneTraService.PayloadText(webServiceResult.payload));
                    return aziende.ToList();
                }
            }
            catch (Exception)
            {
            }

            return new List<AziendaModel>();
        }

        /// <summary>
        /// The report of the services exchanged with the company idLimo, as a PDF. The answer is
        /// the file itself, not an envelope: its bytes come back as a stream, with the response's
        /// Content-Type. (null, null) when the call fails or the body is empty.
        /// </summary>
        public async Task<(Stream Content, string MimeType)> DownloadPdfServiziScambiati(int idAzienda, DateTime dateFrom, DateTime dateTo, int idLimo)
        {
            try
            {
                var request = new RestRequest("v2/aziende/servizi-scambiati/pdf", Method.GET);
                request.AddParameter("idazienda", idAzienda);
                request.AddParameter("datefrom", FormatDate(dateFrom));
                request.AddParameter("dateto", FormatDate(dateTo));
                request.AddParameter("idlimo", idLimo);

                var response = await _client.ExecuteAsync(request);

                if (response.IsSuccessful && response.RawBytes != null && response.RawBytes.Length > 0)
                {
                    var contentType = string.IsNullOrWhiteSpace(response.ContentType) ? "application/pdf" : response.ContentType;
                    return (new MemoryStream(response.RawBytes), contentType);
                }
            }
            catch (Exception)
            {
            }

            return (null, null);
        }

        /// <summary>
        /// A GET by company id whose payload is a bool. False on any failure.
        /// </summary>
        private async Task<bool> GetBool(string path, int idAzienda)
        {
            try
            {
                var request = new RestRequest(path, Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddParameter("idazienda", idAzienda);

                var response = await _client.ExecuteAsync<BaseWSResponse>(request);
                var webServiceResult = response.Data;

                if (webServiceResult.success)
                {
                    // The payload may come as a bool or as the text "true"/"false"; anything else
                    // ends in false.
                    return bool.Parse(RalneTraService.PayloadText(webServiceResult.payload) ?? "false");
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// A GET by company id whose payload is one object. Null on any failure or a null payload.
        /// </summary>
        private async Task<T> GetPayload<T>(string path, int idAzienda) where T : class
        {
            try
            {
                var request = new RestRequest(path, Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddParameter("idazienda", idAzienda);

                var response = await _client.ExecuteAsync<BaseWSResponse>(request);
                var webServiceResult = response.Data;

                if (webServiceResult.success && webServiceResult.payload != null)
                {
                    return JsonConvert.DeserializeObject<T>(RalneTraService.PayloadText(webServiceResult.payload));
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// A POST whose body, when there is one, is sent as JSON. True only when the HTTP call
        /// succeeded and the server reported success.
        /// </summary>
        private async Task<bool> PostSuccess(string path, object body)
        {
            try
            {
                var request = new RestRequest(path, Method.POST)
                {
                    RequestFormat = DataFormat.Json
                };
                if (body != null)
                {
                    request.AddJsonBody(JsonConvert.SerializeObject(body));
                }

                var response = await _client.ExecuteAsync<BaseWSResponse>(request);

                return response.IsSuccessful && response.Data.success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Dates travel as yyyy-MM-dd, whatever the phone's culture.
        /// </summary>
        private static string FormatDate(DateTime date) =>
            date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// The MIME type of a photo from its extension; JPEG unless it says otherwise.
        /// </summary>
        private static string ContentTypeOf(string fileName)
        {
            switch (Path.GetExtension(fileName)?.ToLowerInvariant())
            {
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                case ".webp":
                    return "image/webp";
                default:
                    return "image/jpeg";
            }
        }
    }
}
