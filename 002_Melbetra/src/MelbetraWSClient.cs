/*
 * Wraps the trip, attendance, fuel, drop-down and invoice endpoints of two REST services in one
 * async class. Most methods serialize their argument to JSON with Json.NET and send it through the
 * shared _httpClient. They then either return the raw HttpResponseMessage or deserialize the body
 * themselves. The current base address is shared by all calls: SetForLIMO, SetForMelbetra and
 * GetRentalStationPerAzienda replace the client, and any method that calls none of them resolves
 * its relative path against the last base set. Response-returning methods turn exceptions into a
 * synthetic 500, model-returning methods rethrow a plain Exception, and list loaders return null;
 * some lists are cached in dicDD.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Melbetra.Models;
using System.Net.Http.Headers;
using System.IO;
using System.Linq;
using RalneTra.Models;

namespace Melbetra
{
    using Melbetra.Helpers;
    using Melbetra.Interfaces;
    using Xamarin.Forms;

    /// <summary>
    /// Client for the melbetra and collabora web services. One HttpClient is shared and is replaced
    /// by SetForMelbetra/SetForLIMO before many calls. Methods that do not call either one send
    /// their request to whichever base the previous call left in place.
    /// </summary>
    public class MelbetraWSClient : IMelbetraWS
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this already holds
        /// Configuration.BaseWSPath when the constructor builds the first client. After that only
        /// the BaseWSPath setter changes it. SetForLIMO and the other client replacements leave it
        /// alone.
        /// </summary>
        string _strBasePath = Configuration.BaseWSPath;
        /// <summary>
        /// The getter reports the stored root, which can differ from the address the client
        /// actually uses. For example, after SetForLIMO the client targets the collabora root while
        /// this property still returns the melbetra root.
        /// </summary>
        public string BaseWSPath
        {
            get { return _strBasePath; }
            // HttpClient.BaseAddress cannot be changed after the client has sent its first
            // request. Once a call has gone out, setting this throws InvalidOperationException. It
            // only rebases the current client, and the next SetForMelbetra/SetForLIMO discards
            // that client.
            set
            {
                // The field is written before the client is touched. If building the Uri or
                // assigning BaseAddress throws, the getter already reports the new value while
                // requests still go to the old base.
                _strBasePath = value;
                // The setter keeps the "api/melbetra/" suffix, the same as the constructor. The
                // property therefore holds the root path, not the full endpoint base.
                _httpClient.BaseAddress = new Uri(_strBasePath + "api/melbetra/");
            }
        }
        /// <summary>
        /// The client is replaced as a whole, never edited in place, apart from the BaseWSPath
        /// setter. Each request method reads this field when it sends. The base it uses is
        /// therefore whichever one the most recent replacement installed, even a replacement made
        /// by another call that has not finished yet.
        /// </summary>
        HttpClient _httpClient;
        
        /// <summary>
        /// Every AuthenticatedWSMessageHandler built in this class receives this same object.
        /// Replacement clients therefore keep authenticating the way the first one did.
        /// </summary>
        IUserPersistence UserPersistence;
        /// <summary>
        /// Per-instance cache of drop-down lists, keyed by fixed names. Values are stored as object
        /// and cast back on a hit, so each key must be written with the exact type its reader casts
        /// to: "Mezzi" as ObservableCollection&lt;DropDownModule&gt;, and "CategoriaMezzi" as the
        /// IEnumerable that Json.NET produced. No method here removes or refreshes an entry, so a
        /// list stays for the life of the instance.
        /// </summary>
        Dictionary<string, object> dicDD = new Dictionary<string, object>();
        /// <summary>
        /// Builds the first client on the melbetra base. The handler is created per client and
        /// passed with disposeHandler set to true, so disposing that client would dispose its
        /// handler as well.
        /// </summary>
        public MelbetraWSClient(IUserPersistence up)
        {
            UserPersistence = up;

            _httpClient = new HttpClient(new AuthenticatedWSMessageHandler(up), true);
            // Relative request paths resolve under this base only because it ends with '/'. For
            // example, "GetMezziDD" becomes the root + "api/melbetra/GetMezziDD".
            // Configuration.BaseWSPath must itself end with '/'; otherwise "api" is glued onto its
            // last path segment.
            _httpClient.BaseAddress = new Uri(_strBasePath + "api/melbetra/");
        }
        /// <summary>
        /// Builds a fresh HttpClient pointed at Configuration.BaseWSPath + "api/melbetra/". It
        /// reads Configuration again rather than _strBasePath, so a value assigned through
        /// BaseWSPath is not used here. The previous client is only replaced, not disposed, at this
        /// point.
        /// </summary>
        private void SetForMelbetra()
        {
            var path = Configuration.BaseWSPath;
            _httpClient = new HttpClient(new AuthenticatedWSMessageHandler(UserPersistence), true);
            _httpClient.BaseAddress = new Uri(path + "api/melbetra/");
        }
        /// <summary>
        /// Mirrors SetForMelbetra but roots the new client at Configuration.BaseCollaboraWSPath +
        /// "api/collabora/". Many trip, client and shared-trip methods call this first. Methods
        /// that skip it reach collabora only if the previous call left that base in place.
        /// </summary>
        private void SetForLIMO()
        {
            var path = Configuration.BaseCollaboraWSPath;
            _httpClient = new HttpClient(new AuthenticatedWSMessageHandler(UserPersistence), true);
            _httpClient.BaseAddress = new Uri(path + "api/collabora/");
        }
        #region API per vedere i viaggi

        /// <summary>
        /// Posts the model as JSON to InstallDevice on the collabora base. The server's response is
        /// returned whatever its status. Only an exception from serialization, client construction
        /// or the transport becomes the synthetic 500.
        /// </summary>
        public async Task<HttpResponseMessage> InstallDevice(SendNotificationHandleModel mod)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();

                var jsonUpd = JsonConvert.SerializeObject(mod);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                // response is assigned only after the await completes. Nothing follows it inside
                // the try, so whenever the catch runs, response is still null and a fresh message
                // is built.
                response = await _httpClient.PostAsync("InstallDevice", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                // The synthetic message has no request attached and is not a real server reply.
                // Callers can tell it apart from a genuine 500 only by the text placed in
                // ReasonPhrase.
                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("InstallDevice failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Sends "RemoveDevice" relative to the current base without switching. It reaches the
        /// collabora endpoint when the last base set was collabora, for example right after
        /// InstallDevice; after a melbetra switch it goes to api/melbetra/RemoveDevice.
        /// </summary>
        public async Task<HttpResponseMessage> RemoveDevice(SendNotificationHandleModel mod)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(mod);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                // The awaited result is returned directly and never stored in response, so the
                // catch below always starts from null and builds a new message.
                return await _httpClient.PostAsync("RemoveDevice", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("RemoveDevice failed: {0}", e.Message);
            }
            return response;
        }

        /// <summary>
        /// Posts the GeolocationItem as JSON without choosing a base. The route name is sent
        /// exactly as spelled here, so a rename on either side must match character for character.
        /// </summary>
        public async Task<HttpResponseMessage> AddRilevameto(GeolocationItem gli)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(gli);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("AddRilevameto", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("AddRilevameto failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// The three arguments become the Mese, Anno and IDAzienda properties of one
        /// GetRiepilogoViaggiNCModel object. Mese is Int16, so callers holding an int must cast it;
        /// a value above 32767 cannot be passed. There is no base switch.
        /// </summary>
        public async Task<HttpResponseMessage> GetRiepilogoViaggiNonConclusi(Int16 mese, int anno, int idAzienda)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(new GetRiepilogoViaggiNCModel() { Mese = mese, Anno = anno, IDAzienda = idAzienda});
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("GetRiepilogoViaggiNonConclusi", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetRiepilogoViaggiNonConclusi failed: {0}", e.Message);
            }
            return response;
        }

        /// <summary>
        /// Same request shape as the not-concluded summary, minus the company id: the body is a
        /// MeseAnnoModel carrying month and year only. The target base is whatever the previous
        /// call left.
        /// </summary>
        public async Task<HttpResponseMessage> GetRiepilogoViaggiConclusi(Int16 mese, int anno)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(new MeseAnnoModel() { Mese = mese, Anno = anno});
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("GetRiepilogoViaggiConclusi", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetRiepilogoViaggiConclusi failed: {0}", e.Message);
            }
            return response;
        }

        /// <summary>
        /// Forwards the search model unchanged as the JSON body. Filtering is left entirely to the
        /// server, and the raw response is returned for the caller to parse.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiReport(StoricoViaggiRicercaModel svrm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(svrm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("GetViaggiReport", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetStoricoViaggi failed: {0}", e.Message);
            }
            return response;
        }

        /// <summary>
        /// Switches to collabora and GETs GetViaggio?id=N; for example, id 15 gives
        /// api/collabora/GetViaggio?id=15. The body is deserialized into ViaggiModel. A non-success
        /// status produces an exception rather than a null result.
        /// </summary>
        public async Task<ViaggiModel> GetViaggio(int ID_Viaggio)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                response = await _httpClient.GetAsync(string.Format("GetViaggio?id={0}", ID_Viaggio)).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var itm = JsonConvert.DeserializeObject<ViaggiModel>(strResult);
                    // CatMezzo is filled from Categoria after deserialization. Code reading
                    // CatMezzo sees the server's Categoria value only for trips loaded through
                    // this method, not through GetViaggioCondiviso or GetViaggioPrisalix.
                    itm.CatMezzo = itm.Categoria;
                    return itm;
                }
                // This line is reached only for non-success statuses. Its message passes through
                // the catch unchanged, because the catch copies ex.Message.
                throw new Exception("Impossibile Caricare il viaggio.");
            }
            catch (Exception ex)
            {
                // Rewrapping keeps only the message text. The original exception type and stack
                // trace are dropped, so callers can only catch Exception and cannot tell a
                // transport failure from a bad status or a JSON error.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Same flow as GetViaggio against the GetViaggioCondiviso route: collabora base, GET by
        /// id, throw on a non-success status. The deserialized model is returned as it arrives.
        /// </summary>
        public async Task<ViaggiModel> GetViaggioCondiviso(int ID_Viaggio)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                response = await _httpClient.GetAsync(string.Format("GetViaggioCondiviso?id={0}", ID_Viaggio)).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var itm = JsonConvert.DeserializeObject<ViaggiModel>(strResult);
                    return itm;
                }
                throw new Exception("Impossibile Caricare il viaggio.");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Same flow as GetViaggioCondiviso, against the GetViaggioPrisalix route on the collabora
        /// base.
        /// </summary>
        public async Task<ViaggiModel> GetViaggioPrisalix(int ID_Viaggio)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                response = await _httpClient.GetAsync(string.Format("GetViaggioPrisalix?id={0}", ID_Viaggio)).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var itm = JsonConvert.DeserializeObject<ViaggiModel>(strResult);
                    return itm;
                }
                throw new Exception("Impossibile Caricare il viaggio.");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Unlike the trip loaders around it, this method does not switch base. With Json.NET, a
        /// Dictionary&lt;string, object&gt; receives nested objects as JObject, arrays as JArray,
        /// whole numbers as long and decimals as double. Callers must convert values themselves.
        /// </summary>
        public async Task<Dictionary<string, object>> GetAzienda(int ID_Azienda)
        {
            HttpResponseMessage response = null;
            try
            {
                response = await _httpClient.GetAsync(string.Format("GetAzienda?id={0}", ID_Azienda)).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var itm = JsonConvert.DeserializeObject<Dictionary<string, object>>(strResult);
                    return itm;
                }
                throw new Exception("Impossibile Caricare l'azienda.");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Posts the fixed Aliquota string together with the company id to GetAliquotaAzienda on
        /// collabora. The body comes back as a loose dictionary. A non-success status throws, and
        /// the catch rewraps every error as a plain Exception.
        /// </summary>
        public async Task<Dictionary<string, object>> GetAliquotaAzienda(int ID_Azienda)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var toSend = new GetAliquotaAziendaModel() { Aliquota = "10.00", IDAzienda = ID_Azienda };
                var jsonUpd = JsonConvert.SerializeObject(toSend);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                response = await _httpClient.PostAsync("GetAliquotaAzienda", content).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var itm = JsonConvert.DeserializeObject<Dictionary<string, object>>(strResult);
                    return itm;
                }
                throw new Exception("Impossibile ottenere aliquota");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Posts the DateTimeModel as JSON. Json.NET writes its DateTime members in ISO 8601 form
        /// by default, so the server must accept that format. There is no base switch.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiPerGiorno(DateTimeModel dtm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(dtm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("GetViaggiPerGiorno", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiPerGiorno failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Takes the same DateTimeModel body as GetViaggiPerGiorno but targets the
        /// GetStoricoViaggiPerGiorno route on the current base.
        /// </summary>
        public async Task<HttpResponseMessage> GetStoricoViaggiPerGiorno(DateTimeModel dtm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(dtm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("GetStoricoViaggiPerGiorno", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiPerGiorno failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Sends a MeseAnnoModel built from the arguments to GetStoricoViaggi; the Int16 month rule
        /// from the summary methods applies here too.
        /// </summary>
        public async Task<HttpResponseMessage> GetStoricoViaggi(Int16 mese, int anno)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(new MeseAnnoModel() { Mese = mese, Anno=anno });
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("GetStoricoViaggi", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetStoricoViaggi failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// GET with the driver id in the query string. This await has no ConfigureAwait(false), so
        /// the continuation resumes on the caller's synchronization context, if one exists. There
        /// is no base switch.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiCondivisi(int idAutista)
        {
            HttpResponseMessage response = null;
            try
            {
                // The id is formatted with string.Format and the current culture. Negative ids
                // therefore keep their minus sign, and no escaping is needed for an int.
                return await _httpClient.GetAsync(string.Format("GetViaggiCondivisi?idAutista={0}", idAutista));
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiCondivisi failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Plain GET with no parameters against the current base. string.Format with no arguments
        /// returns the route text unchanged.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiNonAncoraConclusi()
        {
            HttpResponseMessage response = null;
            try
            {
                return await _httpClient.GetAsync(string.Format("GetViaggiNonAncoraConclusi"));
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiNonAncoraConclusi failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Parameterless GET to GetViaggiNonConfermati on the current base. The raw response is
        /// returned, and exceptions become the synthetic 500.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiNonConfermati()
        {
            HttpResponseMessage response = null;
            try
            {
                return await _httpClient.GetAsync(string.Format("GetViaggiNonConfermati"));
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiNonConfermati failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Parameterless GET to GetViaggiProssimiNonIniziati, with the same base dependence and
        /// error handling as the other GETs.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiProssimiNonIniziati()
        {
            HttpResponseMessage response = null;
            try
            {
                return await _httpClient.GetAsync(string.Format("GetViaggiProssimiNonIniziati"));
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiProssimiNonIniziati failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// This overload pages through results on collabora by posting a PagingSelectionModel. The
        /// single-int overload below is a different request: a GET on the current base filtered by
        /// driver. A call with one argument binds to that one.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiNonConclusi(int PageIndex, int PageSize)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                PagingSelectionModel psm = new PagingSelectionModel() { PageIndex = PageIndex, PageSize = PageSize };
                var jsonUpd = JsonConvert.SerializeObject(psm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                // The response is returned whatever its status. Callers must check
                // IsSuccessStatusCode before reading the page body.
                var a = await _httpClient.PostAsync("GetViaggiNonConclusi", content).ConfigureAwait(false);
                return a;
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiNonConclusi failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// This GET overload filters by driver and does not switch base. After the paged overload
        /// it therefore lands on collabora; after a melbetra switch it lands on melbetra.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiNonConclusi(int idAutista)
        {
            HttpResponseMessage response = null;
            try
            {
                return await _httpClient.GetAsync(string.Format("GetViaggiNonConclusi?idAutista={0}", idAutista));
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiNonConclusi failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Switches to collabora, then GETs the not-concluded list for one driver. It is the
        /// collabora counterpart of the single-int GetViaggiNonConclusi, which keeps the current
        /// base.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiNonConclusiLM(int idAutista)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                return await _httpClient.GetAsync(string.Format("GetViaggiNonConclusiLM?idAutista={0}", idAutista));
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiNonConclusiLM failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Concluded-trip counterpart of GetViaggiNonConclusiLM. It always targets collabora,
        /// because SetForLIMO runs inside the try before the GET.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiConclusiLM(int idAutista)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                return await _httpClient.GetAsync(string.Format("GetViaggiConclusiLM?idAutista={0}", idAutista));
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiConclusiLM failed: {0}", e.Message);
            }
            return response;
        }

        /// <summary>
        /// Paged concluded trips on collabora. The same overload rule applies: one int argument
        /// selects the GET version below instead.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiConclusi(int PageIndex, int PageSize)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                PagingSelectionModel psm = new PagingSelectionModel() { PageIndex = PageIndex, PageSize = PageSize };
                var jsonUpd = JsonConvert.SerializeObject(psm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                var a = await _httpClient.PostAsync("GetViaggiConclusi", content).ConfigureAwait(false);
                return a;
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiConclusi failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Driver-filtered concluded trips via GET on the current base, with no switch.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiConclusi(int idAutista)
        {
            HttpResponseMessage response = null;
            try
            {
                return await _httpClient.GetAsync(string.Format("GetViaggiConclusi?idAutista={0}", idAutista));
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiConclusi failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Paged query like GetViaggiNonConclusi(PageIndex, PageSize), sent to the
        /// GetViaggiNonConclusiCliente route on collabora.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiNonConclusiCliente(int PageIndex, int PageSize)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                PagingSelectionModel psm = new PagingSelectionModel() { PageIndex = PageIndex, PageSize = PageSize };
                var jsonUpd = JsonConvert.SerializeObject(psm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                var a = await _httpClient.PostAsync("GetViaggiNonConclusiCliente", content).ConfigureAwait(false);
                return a;
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiNonConclusiCliente failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Paged query on collabora for the concluded-trip list of the client route. The
        /// PagingSelectionModel body is built the same way as in the other paged calls.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiConclusiCliente(int PageIndex, int PageSize)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                PagingSelectionModel psm = new PagingSelectionModel() { PageIndex = PageIndex, PageSize = PageSize };
                var jsonUpd = JsonConvert.SerializeObject(psm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                var a = await _httpClient.PostAsync("GetViaggiConclusiCliente", content).ConfigureAwait(false);
                return a;
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiConclusiCliente failed: {0}", e.Message);
            }
            return response;
        }
        #endregion

        /// <summary>
        /// Posts the status change as JSON to the current base without switching.
        /// </summary>
        public async Task<HttpResponseMessage> UpdateStatusViaggio(ChangeViaggioStatusModel cvsm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(cvsm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("UpdateStatusViaggio", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("UpdateStatusViaggio failed: {0}", e.Message);
            }
            return response;
        }
        
        /// <summary>
        /// Despite the route name, this does not call SetForLIMO. It posts to whichever base is
        /// current, so it reaches collabora only when an earlier call left that base.
        /// </summary>
        public async Task<HttpResponseMessage> UpdateStatusViaggioCollabora(ChangeViaggioStatusModel cvsm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(cvsm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("UpdateStatusViaggioCollabora", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("UpdateStatusViaggioCollabora failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Posts the assignment notification model to the current base and returns the server's
        /// reply unchanged.
        /// </summary>
        public async Task<HttpResponseMessage> NotificaAssegnazioneViaggio(NotificaAssegnazioneViaggioModel navm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(navm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("NotificaAssegnazioneViaggio", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("NotificaAssegnazioneViaggio failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Switches to collabora before posting the filter model. Its ReasonPhrase formats the
        /// exception object itself rather than only e.Message.
        /// </summary>
        public async Task<HttpResponseMessage> GetClienti(GetClientiModel cm)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var jsonUpd = JsonConvert.SerializeObject(cm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("GetClienti", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetClienti failed: {0}", e);
            }
            return response;
        }
        /// <summary>
        /// Parameterless GET with ConfigureAwait(false), so the continuation may run on a
        /// thread-pool thread. There is no base switch.
        /// </summary>
        public async Task<HttpResponseMessage> GetAutisti()
        {
            HttpResponseMessage response = null;
            try
            {
                return await _httpClient.GetAsync("GetAutisti").ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetAutisti failed: {0}", e);
            }
            return response;
        }
        /// <summary>
        /// Posts the collaborator filter model to the current base, without switching.
        /// </summary>
        public async Task<HttpResponseMessage> GetCollaboratori(GetCollaboratoriModel gcmod)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(gcmod);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("GetCollaboratori", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiPerGiorno failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// SetForLIMO runs before the try here. A failure while building the client therefore
        /// propagates to the caller instead of becoming the synthetic 500 response.
        /// </summary>
        public async Task<HttpResponseMessage> CondividiViaggio(CondividiViaggioModel cvm)
        {
            SetForLIMO();
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(cvm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("CondividiViaggio", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("CondividiViaggio failed: {0}", e.Message);
            }
            return response;
        }

        /// <summary>
        /// Posts the driver filter to GetRilevamentiPresenze on the current base and returns the
        /// raw response.
        /// </summary>
        public async Task<HttpResponseMessage> GetRilevamentiPresenze(GetRilevamentiAutistaModel rpm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(rpm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("GetRilevamentiPresenze", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetRilevamentiPresenze failed: {0}", e);
            }
            return response;
        }
        /// <summary>
        /// GET with the driver id in the query and no ConfigureAwait(false), on the current base.
        /// </summary>
        public async Task<HttpResponseMessage> GetRilevamentiPresenzeIniziate(int idAutista)
        {
            HttpResponseMessage response = null;
            try
            {
                return await _httpClient.GetAsync(string.Format("GetRilevamentiPresenzeIniziate?idAutista={0}", idAutista));
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetRilevamentiPresenzeIniziate failed: {0}", e);
            }
            return response;
        }
        /// <summary>
        /// Switches to collabora before inserting the attendance record, so it does not depend on
        /// the previous call's base.
        /// </summary>
        public async Task<HttpResponseMessage> InsertPresenza(InsertPresenzaModel ipm)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var jsonUpd = JsonConvert.SerializeObject(ipm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("InsertPresenza", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("InsertPresenza failed: {0}", e);
            }
            return response;
        }

        /// <summary>
        /// Sends the paging model as the body, so the server decides page size and offset from
        /// PageIndex and PageSize. There is no base switch.
        /// </summary>
        public async Task<HttpResponseMessage> GetRilevazionePresenzeNonControllate(PagingSelectionModel psm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(psm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("GetRilevazionePresenzeNonControllate", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetRilevazionePresenzeNonControllate failed: {0}", e);
            }
            return response;
        }

        /// <summary>
        /// Marks one detection as checked by posting the IDRilevazioneModel to the current base.
        /// </summary>
        public async Task<HttpResponseMessage> PresenzaControllata(IDRilevazioneModel rm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(rm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("PresenzaControllata", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("PresenzaControllata failed: {0}", e);
            }
            return response;
        }
        /// <summary>
        /// Same body type as PresenzaControllata, sent to the PresenzaInizioControllato route on
        /// the current base.
        /// </summary>
        public async Task<HttpResponseMessage> PresenzaInizioControllato(IDRilevazioneModel rm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(rm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("PresenzaInizioControllato", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("PresenzaInizioControllato failed: {0}", e);
            }
            return response;
        }

        /// <summary>
        /// Paged fuel-record query using the same PagingSelectionModel body as the attendance list,
        /// on the current base.
        /// </summary>
        public async Task<HttpResponseMessage> GetRifornimentiCarburante(PagingSelectionModel psm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(psm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("GetRifornimentiCarburante", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetRifornimentiCarburante failed: {0}", e);
            }
            return response;
        }

        /// <summary>
        /// Posts the attendance record to InsertRilevamentoPresenze on the current base. The update
        /// twin below sends the same model type to a different route.
        /// </summary>
        public async Task<HttpResponseMessage> InsertRilevamentoPresenze(RilevamentiPresenzeModel rpm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonIns = JsonConvert.SerializeObject(rpm);
                HttpContent content = new StringContent(jsonIns, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("InsertRilevamentoPresenze", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("InsertRilevamentoPresenze failed: {0}", e);
            }
            return response;
        }

        /// <summary>
        /// Same model and flow as InsertRilevamentoPresenze, sent to the UpdateRilevamentoPresenze
        /// route.
        /// </summary>
        public async Task<HttpResponseMessage> UpdateRilevamentoPresenze(RilevamentiPresenzeModel rpm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(rpm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("UpdateRilevamentoPresenze", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("UpdateRilevamentoPresenze failed: {0}", e);
            }
            return response;
        }
        #region Chiamate per Comobbox, DropDown
        /// <summary>
        /// A cache hit returns before any HTTP work or base change. The base is therefore switched
        /// to melbetra only on a miss.
        /// </summary>
        public async Task<ObservableCollection<DropDownModule>> GetMezziDD()
        {
            HttpResponseMessage response = null;
            // A stored null counts as a hit. If the server once answered with the JSON literal
            // null, the key holds null and later calls return null without asking again.
            if (dicDD.ContainsKey("Mezzi"))
                return (ObservableCollection<DropDownModule>)(dicDD["Mezzi"]);
            try
            {
                // Switches to the melbetra base on a cache miss, so the endpoint reached does not
                // depend on the previous call.
                SetForMelbetra();
                response = await _httpClient.GetAsync("GetMezziDD").ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var ddList = JsonConvert.DeserializeObject<ObservableCollection<DropDownModule>>(strResult);
                    dicDD["Mezzi"] = ddList;
                    return ddList;
                }
                // Non-success statuses are not cached, so the next call sends the request again.
                return null;
            }
            catch (Exception ex)
            {
                // Transport, parse and client-construction errors all end here. To the caller they
                // look the same as a non-success status: null.
                return null;
            }
        }
        /// <summary>
        /// On a miss, this method does not switch base. The request goes to wherever the previous
        /// call left the client, and only the first successful answer is cached under
        /// "CategoriaMezzi".
        /// </summary>
        public async Task<IEnumerable<DropDownModule>> GetCategorieMezziDD()
        {
            HttpResponseMessage response = null;
            if (dicDD.ContainsKey("CategoriaMezzi"))
                return (IEnumerable<DropDownModule>)(dicDD["CategoriaMezzi"]);
            try
            {
                response = await _httpClient.GetAsync("GetCategorieMezziDD").ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // When asked for IEnumerable<T>, Json.NET creates a List<T>. The cached value
                    // is that list, so the cast on a hit succeeds.
                    var ddList = JsonConvert.DeserializeObject<IEnumerable<DropDownModule>>(strResult);
                    dicDD["CategoriaMezzi"] = ddList;
                    return ddList;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Not cached, because the result depends on the categorie argument. The string is inserted
        /// into the query without escaping, so it must already be valid URL text; an '&amp;' inside
        /// it would start a new query parameter.
        /// </summary>
        public async Task<ObservableCollection<DropDownModule>> GetMezziDDCollaboratori(string categorie)
        {
            HttpResponseMessage response = null;
            try
            {
                response = await _httpClient.GetAsync(string.Format("GetMezziDDCollaboratori?categorie={0}", categorie)).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var ddList = JsonConvert.DeserializeObject<ObservableCollection<DropDownModule>>(strResult);
                    
                    return ddList;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        
        /// <summary>
        /// Switches to collabora and GETs the client configuration. The body is a dictionary with
        /// Json.NET value types, and a non-success status throws.
        /// </summary>
        public async Task<Dictionary<string, object>> GetConfigurazioneCliente(int idCliente, string idAzienda)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();

                // idAzienda is a string and is inserted as given. For example, idCliente 5 with
                // idAzienda "3" gives GetConfigurazioneCliente?idCliente=5&idAzienda=3.
                response = await _httpClient.GetAsync(string.Format("GetConfigurazioneCliente?idCliente={0}&idAzienda={1}", idCliente, idAzienda)).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var itm = JsonConvert.DeserializeObject<Dictionary<string, object>>(strResult);
                    return itm;
                }
                throw new Exception("Impossibile Caricare la Configurazione Generale Cliente.");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Builds a CalculateCostModel from the two points and the numeric ids, posts it to
        /// CheckEstero on collabora, and returns the reply as a dictionary. A non-success status or
        /// a bad id throws.
        /// </summary>
        public async Task<Dictionary<string, object>> CheckEstero(Models.Point partenza, Models.Point arrivo, string idAzienda, string idcliente)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var toSend = new CalculateCostModel();
                toSend.PointArrivo = arrivo;
                toSend.PointPartenza = partenza;
                // int.Parse uses the current culture and throws on null, empty or non-numeric
                // text. For example, "12" gives 12 but "12a" throws FormatException. The catch
                // turns either error into a plain Exception carrying the same message.
                toSend.idAzienda = int.Parse(idAzienda);
                toSend.CliID = int.Parse(idcliente);
                var jsonUpd = JsonConvert.SerializeObject(toSend);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                response = await _httpClient.PostAsync("CheckEstero", content).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var itm = JsonConvert.DeserializeObject<Dictionary<string, object>>(strResult);
                    return itm;
                }
                throw new Exception("Impossibile Effettuare un check");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// The company id defaults to "1". SetForMelbetra runs outside the try, so client
        /// construction errors propagate.
        /// </summary>
        public async Task<ObservableCollection<TipoServizi>> GetDisposizioniPerAzienda(string idazienda = "1")
        {
            SetForMelbetra();
            HttpResponseMessage response = null;
            try
            {
                // With the default argument, the request is GetDisposizioniPerAzienda?id=1 under
                // api/melbetra/.
                response = await _httpClient.GetAsync(String.Format("GetDisposizioniPerAzienda?id={0}", idazienda)).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var ddList = JsonConvert.DeserializeObject<ObservableCollection<TipoServizi>>(strResult);
                    // The result is written to "Disposizioni", but this method never reads that
                    // key, so each call goes to the server. GetTourPerAzienda writes the same key,
                    // and the list stored there is the one from whichever of the two ran last.
                    dicDD["Disposizioni"] = ddList;
                    return ddList;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Cached under "Autisti". SetForLIMO runs only on a miss, so a cache hit leaves the
        /// current base untouched.
        /// </summary>
        public async Task<ObservableCollection<DropDownModule>> GetAutistiDD()
        {
            HttpResponseMessage response = null;
            if (dicDD.ContainsKey("Autisti"))
                return (ObservableCollection<DropDownModule>)(dicDD["Autisti"]);
            try
            {
                SetForLIMO();
                response = await _httpClient.GetAsync("GetAutistiDD").ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var ddList = JsonConvert.DeserializeObject<ObservableCollection<DropDownModule>>(strResult);
                    dicDD["Autisti"] = ddList;
                    return ddList;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Cached like GetAutistiDD, but with no base switch on a miss. The first successful answer
        /// from whichever base is current is the one kept.
        /// </summary>
        public async Task<ObservableCollection<DropDownModule>> GetAutistiCollaboratoriDD()
        {
            HttpResponseMessage response = null;
            if (dicDD.ContainsKey("AutistiCollaboratori"))
                return (ObservableCollection<DropDownModule>)(dicDD["AutistiCollaboratori"]);
            try
            {
                response = await _httpClient.GetAsync("GetAutistiCollaboratoriDD").ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var ddList = JsonConvert.DeserializeObject<ObservableCollection<DropDownModule>>(strResult);
                    dicDD["AutistiCollaboratori"] = ddList;
                    return ddList;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Cached under "ModPagamento", with a collabora switch only on a miss.
        /// GetModPagamentoClienteDD never touches this key.
        /// </summary>
        public async Task<ObservableCollection<DropDownModule>> GetModPagamentoDD()
        {
            HttpResponseMessage response = null;
            if (dicDD.ContainsKey("ModPagamento"))
                return (ObservableCollection<DropDownModule>)(dicDD["ModPagamento"]);
            try
            {
                SetForLIMO();
                response = await _httpClient.GetAsync("GetModPagamentoDD").ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var ddList = JsonConvert.DeserializeObject<ObservableCollection<DropDownModule>>(strResult);
                    dicDD["ModPagamento"] = ddList;
                    return ddList;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// This is the only list loader that tells failures apart. A non-success status yields an
        /// empty collection, and an exception yields null.
        /// </summary>
        public async Task<ObservableCollection<DropDownModule>> GetModPagamentoClienteDD(int idCliente)
        {
            HttpResponseMessage response = null;
            // This call sits outside the try, so a failure while building the client propagates.
            // The call inside the try then replaces that client again before the request is sent.
            SetForLIMO();            
            try
            {
                SetForLIMO();
                // The id is appended by concatenation. For example, idCliente 8 gives
                // GetModPagamentoClienteDD?idCliente=8 under api/collabora/.
                response = await _httpClient.GetAsync("GetModPagamentoClienteDD?idCliente="+idCliente.ToString()).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var ddList = JsonConvert.DeserializeObject<ObservableCollection<DropDownModule>>(strResult);
                    // The client-specific list is not cached, so the shared "ModPagamento" entry
                    // used by GetModPagamentoDD is left untouched.
                    return ddList;
                }

                return new ObservableCollection<DropDownModule>();
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Cached under "Aziende", with no base switch on a miss.
        /// </summary>
        public async Task<ObservableCollection<DropDownModule>> GetAziendeDD()
        {
            HttpResponseMessage response = null;
            if (dicDD.ContainsKey("Aziende"))
                return (ObservableCollection<DropDownModule>)(dicDD["Aziende"]);
            try
            {
                response = await _httpClient.GetAsync("GetAziendeDD").ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var ddList = JsonConvert.DeserializeObject<ObservableCollection<DropDownModule>>(strResult);
                    dicDD["Aziende"] = ddList;
                    return ddList;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Not cached, because the list depends on the posted GetDDItemsModel. The base is switched
        /// to collabora before each request.
        /// </summary>
        public async Task<ObservableCollection<DropDownModule>> GetClientiDD(GetDDItemsModel ddim)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var jsonUpd = JsonConvert.SerializeObject(ddim);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                response = await _httpClient.PostAsync("GetClientiDD", content).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var ddList = JsonConvert.DeserializeObject<ObservableCollection<DropDownModule>>(strResult);
                    return ddList;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// The result is written to "Commesse" on every success, overwriting the previous client's
        /// list, but it is always fetched from the server rather than read from that key. There is
        /// no base switch.
        /// </summary>
        public async Task<ObservableCollection<DropDownModule>> GetCommesseClienteDD(ClientiModel cm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(cm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                response = await _httpClient.PostAsync("GetCommesseClienteDD", content).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var ddList = JsonConvert.DeserializeObject<ObservableCollection<DropDownModule>>(strResult);
                    dicDD["Commesse"] = ddList;
                    return ddList;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Same pattern as GetCommesseClienteDD: posts the client model to the current base, then
        /// stores the list under "Cdc" on success.
        /// </summary>
        public async Task<ObservableCollection<DropDownModule>> GetCdcClienteDD(ClientiModel cm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(cm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                response = await _httpClient.PostAsync("GetCdcClienteDD", content).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var ddList = JsonConvert.DeserializeObject<ObservableCollection<DropDownModule>>(strResult);
                    dicDD["Cdc"] = ddList;
                    return ddList;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Not cached; the province list depends on the posted model. The request goes to the
        /// current base.
        /// </summary>
        public async Task<ObservableCollection<DropDownModule>> GetProvinceDD(GetDDItemsModel ddim)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(ddim);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                response = await _httpClient.PostAsync("GetProvinceDD", content).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var ddList = JsonConvert.DeserializeObject<ObservableCollection<DropDownModule>>(strResult);
                    return ddList;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Posts the fuel record to InsertRifornimentoCarburante on the current base and returns
        /// the raw response.
        /// </summary>
        public async Task<HttpResponseMessage> InsertRifornimentoCarburante(RifornimentiCarburanteModel rpm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonIns = JsonConvert.SerializeObject(rpm);
                HttpContent content = new StringContent(jsonIns, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("InsertRifornimentoCarburante", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("InsertRifornimentoCarburante failed: {0}", e);
            }
            return response;
        }

        /// <summary>
        /// Same model and flow as InsertRifornimentoCarburante, sent to the update route.
        /// </summary>
        public async Task<HttpResponseMessage> UpdateRifornimentoCarburante(RifornimentiCarburanteModel rpm)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(rpm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("UpdateRifornimentoCarburante", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("UpdateRifornimentoCarburante failed: {0}", e);
            }
            return response;
        }
        /// <summary>
        /// Accepts any object. Json.NET serializes its runtime type, so anonymous objects and
        /// dictionaries work; the property names sent are whatever that object exposes. The base is
        /// switched to collabora first.
        /// </summary>
        public async Task<HttpResponseMessage> UpdateViaggio(object obj)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var jsonUpd2 = JsonConvert.SerializeObject(obj);
                HttpContent content = new StringContent(jsonUpd2, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("UpdateViaggio", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("UpdateViaggio failed: {0}", e);
            }
            return response;
        }
        /// <summary>
        /// Same as UpdateViaggio, sent to the UpdateInviaViaggio route on collabora.
        /// </summary>
        public async Task<HttpResponseMessage> UpdateInviaViaggio(object obj)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var jsonUpd = JsonConvert.SerializeObject(obj);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("UpdateInviaViaggio", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("UpdateInviaViaggio failed: {0}", e);
            }
            return response;
        }
        /// <summary>
        /// Unlike UpdateViaggio, this does not switch base. The object is posted to UpdateViaggioLM
        /// relative to whatever base the previous call left.
        /// </summary>
        public async Task<HttpResponseMessage> UpdateViaggioLM(object obj)
        {
            HttpResponseMessage response = null;
            try
            {
                var jsonUpd = JsonConvert.SerializeObject(obj);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("UpdateViaggioLM", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("UpdateViaggioLM failed: {0}", e);
            }
            return response;
        }
        /// <summary>
        /// Switches to collabora, then posts the acquisition model. The raw response is returned
        /// for the caller to check.
        /// </summary>
        public async Task<HttpResponseMessage> AcquisisciViaggioCondiviso(AcqViaggioCondivisoModel avcm)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var jsonUpd = JsonConvert.SerializeObject(avcm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("AcquisisciViaggioCondiviso", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("AcquisisciViaggioCondiviso failed: {0}", e);
            }
            return response;
        }
        /// <summary>
        /// Collabora call that posts an AccRifViaggioCondivisoModel. RifiutaViaggioCondiviso below
        /// sends the same model type to its own route.
        /// </summary>
        public async Task<HttpResponseMessage> AccettaModificheViaggio(AccRifViaggioCondivisoModel rvcm)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var jsonUpd = JsonConvert.SerializeObject(rvcm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("AccettaModificheViaggio", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("AccettaModificheViaggio failed: {0}", e);
            }
            return response;
        }
        /// <summary>
        /// Same body type as AccettaModificheViaggio, sent to RifiutaViaggioCondiviso on collabora.
        /// </summary>
        public async Task<HttpResponseMessage> RifiutaViaggioCondiviso(AccRifViaggioCondivisoModel rvcm)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var jsonUpd = JsonConvert.SerializeObject(rvcm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("RifiutaViaggioCondiviso", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("RifiutaViaggioCondiviso failed: {0}", e);
            }
            return response;
        }
        /// <summary>
        /// Posts a RiprendiViaggioCondivisoModel to collabora and returns the raw response.
        /// </summary>
        public async Task<HttpResponseMessage> RiprendiViaggioCondiviso(RiprendiViaggioCondivisoModel rvcm)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var jsonUpd = JsonConvert.SerializeObject(rvcm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("RiprendiViaggioCondiviso", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("RiprendiViaggioCondiviso failed: {0}", e);
            }
            return response;
        }
        /// <summary>
        /// Posts the trip model to InsertViaggio on collabora. InsertInviaViaggio takes the same
        /// model and differs only in the route.
        /// </summary>
        public async Task<HttpResponseMessage> InsertViaggio(InsUpdViaggioModel uivm)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var jsonIns = JsonConvert.SerializeObject(uivm);
                HttpContent content = new StringContent(jsonIns, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("InsertViaggio", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("InsertViaggio failed: {0}", e);
            }
            return response;
        }

        /// <summary>
        /// Same body as InsertViaggio, sent to the InsertInviaViaggio route on collabora.
        /// </summary>
        public async Task<HttpResponseMessage> InsertInviaViaggio(InsUpdViaggioModel uivm)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var jsonIns = JsonConvert.SerializeObject(uivm);
                HttpContent content = new StringContent(jsonIns, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("InsertInviaViaggio", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("InsertInviaViaggio failed: {0}", e);
            }
            return response;
        }

        /// <summary>
        /// Posts the assignment model to collabora. AssegnaViaggioCollInterno sends the same model
        /// type to melbetra instead.
        /// </summary>
        public async Task<HttpResponseMessage> AssegnaViaggioCollabora(AssegnaCollaboraModel acm)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var jsonIns = JsonConvert.SerializeObject(acm);
                HttpContent content = new StringContent(jsonIns, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("AssegnaViaggioCollabora", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("AssegnaViaggioCollabora failed: {0}", e);
            }
            return response;
        }
        public async Task<HttpResponseMessage> AssegnaViaggioCollInterno(AssegnaCollaboraModel acm)
        {
            HttpResponseMessage response = null;
            try
            {
                // This is one of the few calls that switches back to the melbetra base. The calls
                // after it reach melbetra unless they reset the base.
                SetForMelbetra();
                var jsonIns = JsonConvert.SerializeObject(acm);
                HttpContent content = new StringContent(jsonIns, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("AssegnaViaggioCollInterno", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("AssegnaViaggioCollInterno failed: {0}", e);
            }
            return response;
        }
        /// <summary>
        /// Switches to melbetra before the GET, so the call does not depend on the previous base,
        /// and later calls that do not switch will also land on melbetra.
        /// </summary>
        public async Task<HttpResponseMessage> GetGeolocationParameters()
        {
            HttpResponseMessage response = null;
            try
            {
                SetForMelbetra();
                return await _httpClient.GetAsync(string.Format("GetGeolocationParameters")).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetGeolocationParameters failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Same shape as GetGeolocationParameters: switch to melbetra, then a parameterless GET
        /// whose response is returned unchanged.
        /// </summary>
        public async Task<HttpResponseMessage>  GetInserimentoViaggiParameters()
        {
            HttpResponseMessage response = null;
            try
            {
                SetForMelbetra();
                return await _httpClient.GetAsync(string.Format("GetInserimentoViaggiParameters")).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetInserimentoViaggiParameters failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// Sends the same GetRiepilogoViaggiNCModel body as GetRiepilogoViaggiNonConclusi. Unlike
        /// that method, it switches to collabora first.
        /// </summary>
        public async Task<HttpResponseMessage> GetRiepilogoViaggiCondivisi(Int16 mese, int anno, int idAzienda)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var jsonUpd = JsonConvert.SerializeObject(new GetRiepilogoViaggiNCModel() { Mese = mese, Anno = anno, IDAzienda = idAzienda });
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("GetRiepilogoViaggiCondivisi", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetRiepilogoViaggiCondivisi failed: {0}", e.Message);
            }
            return response;
        }

        /// <summary>
        /// Takes a GetViaggiPerGiornoModel rather than the DateTimeModel used by
        /// GetViaggiPerGiorno, and posts it to collabora.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiCondivisiPerGiorno(GetViaggiPerGiornoModel dtm)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                var jsonUpd = JsonConvert.SerializeObject(dtm);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("GetViaggiCondivisiPerGiorno", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiCondivisiPerGiorno failed: {0}", e.Message);
            }
            return response;
        }

        /// <summary>
        /// Switches to melbetra and posts the AutistiModel as the body to GetViaggiConclusiMezzo.
        /// </summary>
        public async Task<HttpResponseMessage> GetViaggiConclusiMezzo(AutistiModel autistaModel)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForMelbetra();
                var jsonUpd = JsonConvert.SerializeObject(autistaModel);
                HttpContent content = new StringContent(jsonUpd, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("GetViaggiConclusiMezzo", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("GetViaggiConclusiMezzo failed: {0}", e.Message);
            }
            return response;
        }
        public async Task<HttpResponseMessage> CancellaViaggioCliente(int idViaggio, int idCliente, int idAzienda = 1)
        {
            HttpResponseMessage response = null;
            try
            {
                SetForLIMO();
                // The anonymous object's property names become the JSON keys as written. For
                // example, (42, 7) with the default company id sends
                // {"ID_Viaggio":42,"ID_Cliente":7,"ID_Azienda":1}.
                var jsonSel = JsonConvert.SerializeObject(new
                {
                    ID_Viaggio = idViaggio,
                    ID_Cliente = idCliente,
                    ID_Azienda = idAzienda
                });
                HttpContent content = new StringContent(jsonSel, Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync("CancellaViaggioCliente", content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (response == null)
                    response = new HttpResponseMessage();

                response.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                response.ReasonPhrase = string.Format("CancellaViaggioCliente failed: {0}", e.Message);
            }
            return response;
        }
        /// <summary>
        /// There is no try here, so client construction, transport and header errors propagate to
        /// the caller. On success the method returns the body stream and a file name taken from
        /// Content-Disposition.
        /// </summary>
        public async Task<(Stream Stream, string FileName)> GetInvoicePdfAsync(int invoiceId)
        {
            SetForLIMO();
            // With invoiceId 42 the request goes to the collabora root +
            // "api/collabora/invoices/42/export/pdf". This await and the stream read below omit
            // ConfigureAwait(false).
            var response = await _httpClient.GetAsync($"invoices/{invoiceId}/export/pdf");
            if (response.IsSuccessStatusCode)
            {
                // If no Content-Disposition header arrives, cd stays null and the returned file
                // name is the empty string.
                var cd = default(ContentDisposition);
                foreach (var h in response.Content.Headers)
                {
                    // The comparison is ordinal and case-sensitive, so it matches only a key
                    // spelled exactly "Content-Disposition". Only content headers are searched,
                    // not response headers.
                    if (h.Key.Equals("Content-Disposition"))
                    {
                        // Only the first value is used; any further values of the header are
                        // ignored.
                        var fileDipositionStr = h.Value.FirstOrDefault();
                        try
                        {
                            // Helpers.ContentDisposition throws on a value it cannot
                            // parse, and also on null. That happens when the header is present but
                            // has no values.
                            cd = new ContentDisposition(fileDipositionStr);
                        }
                        catch (Exception ex)
                        {
                            // The fallback goes through the same constructor, so in this case the
                            // file name comes from this fixed header text.
                            cd = new ContentDisposition("attachment; filename=invoice.pdf");
                        }
                    }
                }
                // The returned stream is the response content, and the response itself is not
                // disposed here. The caller owns the stream and should dispose it when done.
                var stream = await response.Content.ReadAsStreamAsync();
                return (stream, cd?.FileName ?? string.Empty);
            }
            // On a non-success status both items are null. On success FileName is never null,
            // because of the ?? above.
            return (null, null);
        }
        /// <summary>
        /// Same flow as GetDisposizioniPerAzienda against the GetToursPerAzienda route. It
        /// overwrites the "Disposizioni" entry that method also writes.
        /// </summary>
        public async Task<ObservableCollection<TipoServizi>> GetTourPerAzienda(string idazienda = "1")
        {
            SetForMelbetra();
            HttpResponseMessage response = null;
            try
            {
                response = await _httpClient.GetAsync(String.Format("GetToursPerAzienda?id={0}", idazienda)).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var ddList = JsonConvert.DeserializeObject<ObservableCollection<TipoServizi>>(strResult);
                    dicDD["Disposizioni"] = ddList;
                    return ddList;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Builds its own client on Configuration.BasePath, with no api suffix, outside the try. It
        /// then GETs favorites/azienda/get?type=noleggio&amp;idazienda=N; the default id gives
        /// idazienda=1.
        /// </summary>
        public async Task<ObservableCollection<TipoServizi>> GetRentalStationPerAzienda(string idazienda = "1")
        {
            var path = Configuration.BasePath;
            _httpClient = new HttpClient(new AuthenticatedWSMessageHandler(UserPersistence), true);
            // This client stays in _httpClient afterwards. A later method that does not switch
            // base will send its route relative to Configuration.BasePath rather than to either
            // API root.
            _httpClient.BaseAddress = new Uri(path);
            HttpResponseMessage response = null;
            try
            {
                response = await _httpClient.GetAsync(String.Format("favorites/azienda/get?type=noleggio&idazienda={0}", idazienda)).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // The body is an ObjectResponse whose Payload holds JSON text, which is parsed
                    // a second time. If Payload is null, the second DeserializeObject throws
                    // ArgumentNullException, and the catch returns null.
                    var objresponse = JsonConvert.DeserializeObject<ObjectResponse>(strResult);
                    var ddList = JsonConvert.DeserializeObject<ObservableCollection<TipoServizi>>(objresponse.Payload);
                    // The rental list is not stored in dicDD, so every call repeats the request.
                    return ddList;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the fixed local value through a thread-pool task without any HTTP request.
        /// </summary>
        public Task<double> GetKmPerDayRental(string idazienda = "1")
        {
            double price = 450;
            return Task.Factory.StartNew(() => price);
        }

        /// <summary>
        /// Builds two trips with their legs in memory on every call and returns them through an
        /// already-completed task. No request is made and nothing is cached.
        /// </summary>
        public Task<ObservableCollection<CarPooling_Viaggio>> GetCarPoolingViaggi(string idazienda = "1")
        {
            // Ordine runs from 0 in list order within each trip, while leg Ids continue across
            // both trips, from 0 to 11.
            CarPooling_Viaggio_Tratta t11 = new CarPooling_Viaggio_Tratta() { Id = 0, IdViaggio = 0, Destinazione = "Brindisi", Importo = 120, Iva = 22, Durata = 145, Ordine = 0 };
            CarPooling_Viaggio_Tratta t12 = new CarPooling_Viaggio_Tratta() { Id = 1, IdViaggio = 0, Destinazione = "Bari", Importo = 120, Iva = 22, Durata = 145, Ordine = 1 };
            CarPooling_Viaggio_Tratta t13 = new CarPooling_Viaggio_Tratta() { Id = 2, IdViaggio = 0, Destinazione = "Barletta", Importo = 120, Iva = 22, Durata = 145, Ordine = 2 };
            CarPooling_Viaggio_Tratta t14 = new CarPooling_Viaggio_Tratta() { Id = 3, IdViaggio = 0, Destinazione = "Pescara", Importo = 120, Iva = 22, Durata = 145, Ordine = 3 };
            CarPooling_Viaggio_Tratta t15 = new CarPooling_Viaggio_Tratta() { Id = 4, IdViaggio = 0, Destinazione = "Ancona", Importo = 120, Iva = 22, Durata = 145, Ordine = 4 };
            CarPooling_Viaggio_Tratta t16 = new CarPooling_Viaggio_Tratta() { Id = 5, IdViaggio = 0, Destinazione = "Rimini", Importo = 120, Iva = 22, Durata = 145, Ordine = 5 };
            CarPooling_Viaggio_Tratta t17 = new CarPooling_Viaggio_Tratta() { Id = 6, IdViaggio = 0, Destinazione = "Bologna", Importo = 120, Iva = 22, Durata = 145, Ordine = 6 };
            // DataInserimento and DataModifica take DateTime.Now at the moment of the call, so
            // each call yields different timestamps.
            CarPooling_Viaggio v11 = new CarPooling_Viaggio() { Id = 0, Codice = "aaa", TipoMezzo = "e.png", IdAzienda = 1, Titolo = "CARPOOLING ADRIATICA", Partenza = "Lecce", NPasseggeriMax = 9, DataOra = new DateTime(2021, 11, 05), LimiteEliminazione = 60, LimitePrenotazione = 60, DataInserimento = DateTime.Now, DataModifica = DateTime.Now, Autore = "", Tratte = new List<CarPooling_Viaggio_Tratta>() { t11, t12, t13, t14, t15, t16, t17 } };

            CarPooling_Viaggio_Tratta t21 = new CarPooling_Viaggio_Tratta() { Id = 7, IdViaggio = 0, Destinazione = "Avellino", Importo = 120, Iva = 22, Durata = 145, Ordine = 0 };
            CarPooling_Viaggio_Tratta t22 = new CarPooling_Viaggio_Tratta() { Id = 8, IdViaggio = 0, Destinazione = "Andria", Importo = 120, Iva = 22, Durata = 145, Ordine = 1 };
            CarPooling_Viaggio_Tratta t23 = new CarPooling_Viaggio_Tratta() { Id = 9, IdViaggio = 0, Destinazione = "Bari", Importo = 120, Iva = 22, Durata = 145, Ordine = 2 };
            CarPooling_Viaggio_Tratta t24 = new CarPooling_Viaggio_Tratta() { Id = 10, IdViaggio = 0, Destinazione = "Brindisi", Importo = 120, Iva = 22, Durata = 145, Ordine = 3 };
            CarPooling_Viaggio_Tratta t25 = new CarPooling_Viaggio_Tratta() { Id = 11, IdViaggio = 0, Destinazione = "Lecce", Importo = 120, Iva = 22, Durata = 145, Ordine = 4 };
            CarPooling_Viaggio v12 = new CarPooling_Viaggio() { Id = 1, Codice = "bbb", TipoMezzo = "v.png", IdAzienda = 1, Titolo = "CARPOOLING SUD ITALIA", Partenza = "Napoli", NPasseggeriMax = 9, DataOra = new DateTime(2021, 12, 05), LimiteEliminazione = 60, LimitePrenotazione = 60, DataInserimento = DateTime.Now, DataModifica = DateTime.Now, Autore = "", Tratte = new List<CarPooling_Viaggio_Tratta>() { t21, t22, t23, t24, t25 } };

            // A new collection is created on every call, so a caller that adds or removes items
            // does not affect later results.
            ObservableCollection<CarPooling_Viaggio> viaggi = new ObservableCollection<CarPooling_Viaggio>();
            viaggi.Add(v11);
            viaggi.Add(v12);
            return Task.FromResult(viaggi);
        }
    }
}
