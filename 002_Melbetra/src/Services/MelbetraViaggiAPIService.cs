/*
 * Calls a remote viaggi service through two channels: a RestSharp client aimed at
 * Globals.MelbetraViaggiAPIUrl for the viaggi, v2/viaggi and v2/areeoperative endpoints, and the
 * injected IMelbetraWS client for the viaggi lists, status updates, rifornimenti, mezzi, autisti
 * and deletion. Every REST method builds a fresh RestRequest on the shared _client, which
 * UpdateBaseUrlClient can replace at any time. The REST methods each trap exceptions and turn them
 * into a failure ViaggiResponse, an empty collection, null or a fixed fallback value. The
 * IMelbetraWS-backed methods have no try blocks, so their exceptions reach the caller, while a
 * non-success status gives an empty, false or null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;

namespace Melbetra.Services
{
    /// <summary>
    /// One instance holds one RestClient and one IMelbetraWS, and every REST method reads _client
    /// at call time, so a client rebuilt by UpdateBaseUrlClient is used by all later calls.
    /// </summary>
    public class MelbetraViaggiAPIService : IMelbetraViaggiAPI
    {
        /// <summary>
        /// Not readonly because UpdateBaseUrlClient assigns a new RestClient to it.
        /// </summary>
        private RestClient _client;
        /// <summary>
        /// Stored only so that a rebuilt client can be given the same authenticator; the requests
        /// themselves never read it.
        /// </summary>
        private RestAuthenticator _authenticator;
        /// <summary>
        /// Most of its calls return a response whose IsSuccessStatusCode and Content are read here;
        /// GetMezziDD instead yields its items directly.
        /// </summary>
        private readonly IMelbetraWS wsClient;
		/// <summary>
		/// The base URL is read from Globals.MelbetraViaggiAPIUrl once, here. The authenticator is
		/// attached to the new client and also kept for UpdateBaseUrlClient.
		/// </summary>
		public MelbetraViaggiAPIService(RestAuthenticator authenticator, IMelbetraWS ws)
        {
            _client = new RestClient(Globals.MelbetraViaggiAPIUrl) { Authenticator = authenticator };
            wsClient = ws;
            _authenticator = authenticator;
        }

        /// <summary>
        /// Call this after Globals.MelbetraViaggiAPIUrl changes. The base URL is fixed when a
        /// RestClient is created, so a new client is built and the same authenticator is attached
        /// again.
        /// </summary>
        public void UpdateBaseUrlClient()
		{
            _client = new RestClient(Globals.MelbetraViaggiAPIUrl);
            _client.Authenticator = _authenticator;
        }
		/// <summary>
		/// Runs synchronously: posts costRequest as the JSON body with idazienda in the query
		/// string. It returns whatever Execute placed in Data, null included, because the catch
		/// below only covers thrown exceptions.
		/// </summary>
		public ViaggiResponse CalculateViaggio(CalculateCostRequest costRequest, string idazienda)
        {
            try
            {
                var json = JsonConvert.SerializeObject(costRequest);
                var request = new RestRequest("viaggi/calculateviaggio?idazienda=" + idazienda, Method.POST);
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(costRequest);
                var response = _client.Execute<ViaggiResponse>(request);

                return response.Data;
            }
			catch(Exception ex)
			{
                // A thrown exception becomes a ViaggiResponse with success false and the exception
                // text in message. That is the same shape the service returns, so callers check
                // success rather than catching. The other ViaggiResponse methods below use the
                // same fallback.
                var viaggioResp = new ViaggiResponse
                {
                    success = false,
                    message = ex.Message
                };
                return viaggioResp;
            }
        }

        /// <summary>
        /// Returns the response body as a string. Any exception yields "{}", an empty JSON object,
        /// so the result can be parsed as JSON either way.
        /// </summary>
        public async Task<string> GetDirections(string apikey, string origin, string destination, DateTime departuretime)
		{
			try
			{
                // No time zone conversion is done: the difference is taken from departuretime's
                // own clock value, whatever its Kind.
                var hdEpoch = new DateTime(1970, 01, 01);
                // Whole seconds since the epoch, rounded with Math.Round's default to-even rule.
                // For example, 1970-01-01 00:01:00 gives "60", a 2.5 s offset rounds to "2", and a
                // 3.5 s offset rounds to "4".
                var timestamp = ((Int32)Math.Round(departuretime.Subtract(hdEpoch).TotalSeconds, 0)).ToString();
                var request = new RestRequest("viaggi/getdirections", Method.GET);
                request.RequestFormat = DataFormat.Json;
                request.AddParameter("apikey", apikey);
                request.AddParameter("origin", origin);
                request.AddParameter("destination", destination);
                request.AddParameter("departuretime", timestamp);
                var resp = await _client.ExecuteAsync<string>(request);
                return resp.Data;
            }
            catch (Exception ex)
			{
                return "{}";
			}
        }

        /// <summary>
        /// GET with idazienda added as a parameter, which RestSharp sends in the query string for a
        /// GET. Data is returned unchanged.
        /// </summary>
        public async Task<ViaggiResponse> GetAziendaInfo(string idazienda)
        {
            try
            {
                var request = new RestRequest("viaggi/aziendainfo", Method.GET);
                request.RequestFormat = DataFormat.Json;
                request.AddParameter("idazienda", idazienda);
                var response = await _client.ExecuteAsync<ViaggiResponse>(request);

                return response.Data;
            }
            catch (Exception ex)
            {
                var viaggioResp = new ViaggiResponse
                {
                    success = false,
                    message = ex.Message
                };
                return viaggioResp;
            }
        }

        /// <summary>
        /// Posts lat, lng, both ids and token as a MinutesForAreaRequest. Unlike GetMinutesCliente,
        /// it includes token, uses the unversioned path, and puts idazienda only in the body.
        /// </summary>
        public async Task<ViaggiResponse> GetMinutesForArea(string lat, string lng, string idcliente, string idazienda, string token)
        {
            try
            {
                var minRequest = new MinutesForAreaRequest
                {
                    latitude = lat,
                    longitude = lng,
                    idazienda = idazienda,
                    idcliente = idcliente,
                    token = token
                };
                var json = JsonConvert.SerializeObject(minRequest);
                var request = new RestRequest("viaggi/minutesforarea", Method.POST);
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(minRequest);
                var response = _client.Execute<ViaggiResponse>(request);

                return response.Data;
            }
            catch (Exception ex)
            {
                var viaggioResp = new ViaggiResponse
                {
                    success = false,
                    message = ex.Message
                };
                return viaggioResp;
            }
        }

        /// <summary>
        /// Same request shape as GetMinutesForArea but without a token, posted to the v2 path with
        /// idAzienda repeated in the query string.
        /// </summary>
        public async Task<ViaggiResponse> GetMinutesCliente(string idCliente, string idAzienda, string lat, string lng)
		{
            try
            {
                var minRequest = new MinutesForAreaRequest
                {
                    latitude = lat,
                    longitude = lng,
                    idazienda = idAzienda,
                    idcliente = idCliente
                };
                var json = JsonConvert.SerializeObject(minRequest);
                var request = new RestRequest("v2/viaggi/getminutescliente?idazienda=" + idAzienda, Method.POST);
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(minRequest);
                var response = await _client.ExecuteAsync<ViaggiResponse>(request);

                return response.Data;
            }
            catch (Exception ex)
            {
                var viaggioResp = new ViaggiResponse
                {
                    success = false,
                    message = ex.Message
                };
                return viaggioResp;
            }
        }

		/// <summary>
		/// Returns payload.ToString() only when success is true, otherwise null. A null Data makes
		/// the success check throw, and the outer catch turns that into null. A null payload is
		/// swallowed by the inner catch and also leaves null.
		/// </summary>
		public async Task<string> ReverseGeocoding(string apikey, string address)
        {
            string resplocation = null;
            try
            {
                var request = new RestRequest("viaggi/getcoords", Method.GET);
                request.RequestFormat = DataFormat.Json;
                request.AddParameter("apikey", apikey);
                request.AddParameter("address", address);
                var response = await _client.ExecuteAsync<ViaggiResponse>(request);
                if (response.Data.success)
                {
                    try
                    {
                        resplocation = response.Data.payload.ToString();
                    }
                    catch
                    {

                    }
                }
                return resplocation;
            }
            catch (Exception ex)
            {
                return resplocation;
            }
        }

        /// <summary>
        /// idmezzo is sent under the parameter name id.
        /// </summary>
        public async Task<ViaggiResponse> GetTargaForMezzo(string idmezzo)
        {
            try
            {
                var request = new RestRequest("viaggi/gettargaformezzo", Method.GET);
                request.RequestFormat = DataFormat.Json;
                request.AddParameter("id", idmezzo);
                var response = await _client.ExecuteAsync<ViaggiResponse>(request);

                return response.Data;
            }
            catch (Exception ex)
            {
                var viaggioResp = new ViaggiResponse
                {
                    success = false,
                    message = ex.Message
                };
                return viaggioResp;
            }
        }

        public async Task<ViaggiResponse> GetListaMezzi()
        {
            try
            {
                var request = new RestRequest("viaggi/listamezzi", Method.GET);
                request.RequestFormat = DataFormat.Json;
                var response = await _client.ExecuteAsync<ViaggiResponse>(request);

                return response.Data;
            }
            catch (Exception ex)
            {
                var viaggioResp = new ViaggiResponse
                {
                    success = false,
                    message = ex.Message
                };
                return viaggioResp;
            }
        }

		/// <summary>
		/// idazienda defaults to "1" when the caller omits it; idcliente is sent under the name id.
		/// </summary>
		public async Task<ViaggiResponse> GetAlias(string idcliente, string idazienda = "1")
        {
            try
            {
                var request = new RestRequest("viaggi/alias", Method.GET);
                request.RequestFormat = DataFormat.Json;
                request.AddParameter("id", idcliente);
                request.AddParameter("idazienda", idazienda);
                var response = await _client.ExecuteAsync<ViaggiResponse>(request);

                return response.Data;
            }
            catch (Exception ex)
            {
                var viaggioResp = new ViaggiResponse
                {
                    success = false,
                    message = ex.Message
                };
                return viaggioResp;
            }
        }

        /// <summary>
        /// Calls IMelbetraWS with both arguments 0 and, on a success status, parses the body as a
        /// JSON array. A body of JSON null adds nothing, and a failure status also returns the
        /// empty list, so callers get a list rather than null.
        /// </summary>
        public async Task<List<ViaggiModel>> GetViaggiConclusi()
        {
            var viaggiConclusi = new List<ViaggiModel>();
            var resp = await wsClient.GetViaggiConclusiCliente(0, 0);
            if (resp.IsSuccessStatusCode)
            {
                var respContent = await resp.Content.ReadAsStringAsync();
                var viaggi = JsonConvert.DeserializeObject<IEnumerable<ViaggiModel>>(respContent);
                viaggiConclusi.AddRange(viaggi ?? Enumerable.Empty<ViaggiModel>());
            }

            return viaggiConclusi;
        }

        /// <summary>
        /// Same flow as GetViaggiConclusi, except that the deserialized sequence goes straight to
        /// AddRange. A JSON null body therefore raises ArgumentNullException to the caller instead
        /// of giving an empty list.
        /// </summary>
        public async Task<List<ViaggiModel>> GetViaggiNonConclusi()
        {
            var viaggiNonConclusi = new List<ViaggiModel>();
            var resp = await wsClient.GetViaggiNonConclusiCliente(0, 0);
            if (resp.IsSuccessStatusCode)
            {
                var respContent = await resp.Content.ReadAsStringAsync();
                var viaggi = JsonConvert.DeserializeObject<IEnumerable<ViaggiModel>>(respContent);
                viaggiNonConclusi.AddRange(viaggi);
            }

            return viaggiNonConclusi;
        }

        /// <summary>
        /// idAutista picks the list through GetViaggiConclusiLM. A null or empty parsed sequence,
        /// or a failure status, leaves the returned list empty.
        /// </summary>
        public async Task<List<ViaggiModel>> GetViaggiConclusiAutista(int idAutista)
        {
            var viaggiConclusi = new List<ViaggiModel>();

            var resp = await wsClient.GetViaggiConclusiLM(idAutista);
            if (resp.IsSuccessStatusCode)
            {
                var respContent = await resp.Content.ReadAsStringAsync();
                var viaggi = JsonConvert.DeserializeObject<IEnumerable<ViaggiModel>>(respContent);
                if (viaggi is not null && viaggi.Any())
                {
                    viaggiConclusi.AddRange(viaggi);
                }
            }

            return viaggiConclusi;
        }

        /// <summary>
        /// Mirror of GetViaggiConclusiAutista using GetViaggiNonConclusiLM.
        /// </summary>
        public async Task<List<ViaggiModel>> GetViaggiNonConclusiAutista(int idAutista)
        {
            var viaggiNonConclusi = new List<ViaggiModel>();

            var resp = await wsClient.GetViaggiNonConclusiLM(idAutista);
            if (resp.IsSuccessStatusCode)
            {
                var respContent = await resp.Content.ReadAsStringAsync();
                var viaggi = JsonConvert.DeserializeObject<IEnumerable<ViaggiModel>>(respContent);
                if (viaggi is not null && viaggi.Any())
                {
                    viaggiNonConclusi.AddRange(viaggi);
                }
            }

            return viaggiNonConclusi;
        }

        /// <summary>
        /// A failure status returns false without reading the body. Otherwise the body must be a
        /// boolean literal: bool.Parse accepts "true" or "False" in any case, with surrounding
        /// spaces. Any other text throws FormatException to the caller.
        /// </summary>
        public async Task<bool> UpdateStatusViaggio(int idViaggio, int idAzienda, ViaggiStatus status)
        {
            ChangeViaggioStatusModel requestChangeStatus = new ChangeViaggioStatusModel()
            {
                IDViaggio = idViaggio,
                IDAzienda = idAzienda,
                Status = status
            };
            var resp = await wsClient.UpdateStatusViaggioCollabora(requestChangeStatus);
            if (resp.IsSuccessStatusCode)
            {
                var result = await resp.Content.ReadAsStringAsync();
                return bool.Parse(result);
            }
            return false;
        }

        /// <summary>
        /// pageIndex and pageSize are forwarded unchanged, with no range check here. As in
        /// GetViaggiNonConclusi, the parsed sequence reaches AddRange without a null check.
        /// </summary>
        public async Task<List<RifornimentiCarburanteModel>> GetRifornimentiCarburante(int pageIndex, int pageSize)
		{
            var request = new PagingSelectionModel()
            {
                PageIndex = pageIndex,
                PageSize = pageSize
            };

			var rifornimenti = new List<RifornimentiCarburanteModel>();
            var resp = await wsClient.GetRifornimentiCarburante(request);
            if (resp.IsSuccessStatusCode)
            {
                var respContent = await resp.Content.ReadAsStringAsync();
                var rifornimentisRes = JsonConvert.DeserializeObject<IEnumerable<RifornimentiCarburanteModel>>(respContent);
                rifornimenti.AddRange(rifornimentisRes);
            }

            return rifornimenti;
        }

        /// <summary>
        /// The result depends on the exact body text. "0" gives false, while "17" or "OK" gives
        /// true. The comparison is ordinal and untrimmed, so " 0" or a quoted "0" also counts as
        /// true. A failure status gives false.
        /// </summary>
        public async Task<bool> InsertRifornimentoCarburante(RifornimentiCarburanteModel rcm)
        {
            var resp = await wsClient.InsertRifornimentoCarburante(rcm);
            if (resp.IsSuccessStatusCode)
            {
                var content = await resp.Content.ReadAsStringAsync();
                return !content.Equals("0");
            }
            return false;
        }

        /// <summary>
        /// Maps each item's Desc and ID into a SelezioneMezzoAutistaModel. ID is a string parsed
        /// with int.Parse, so "12" becomes 12 and a non-numeric ID throws FormatException out of
        /// the method. A null or empty source gives an empty list.
        /// </summary>
        public async Task<List<SelezioneMezzoAutistaModel>> GetMezziDD()
        {
            var mezziDD = await wsClient.GetMezziDD();
            if (mezziDD is not null && mezziDD.Any())
            {
                return mezziDD.Select(m => new SelezioneMezzoAutistaModel()
                {
                    Descrizione = m.Desc,
                    Id = int.Parse(m.ID)
                }).ToList();
            }

            return new List<SelezioneMezzoAutistaModel>();
        }

        /// <summary>
        /// Sends the whole AutistiModel to IMelbetraWS. On success the parsed sequence goes to
        /// AddRange without a null check.
        /// </summary>
        public async Task<List<ViaggiModel>> GetViaggiConclusiMezzo(AutistiModel autistaModel)
        {
            var viaggi = new List<ViaggiModel>();
            var resp = await wsClient.GetViaggiConclusiMezzo(autistaModel);
            if (resp.IsSuccessStatusCode)
            {
                var respContent = await resp.Content.ReadAsStringAsync();
                var viaggiConclusi = JsonConvert.DeserializeObject<IEnumerable<ViaggiModel>>(respContent);
                viaggi.AddRange(viaggiConclusi);
            }

            return viaggi;
        }

        /// <summary>
        /// Loads the complete list from GetAutisti and picks the entry whose IDAutista equals
        /// idAutista. GetAutisti is called even when idAutista is null. The result is null in that
        /// case, on a failure status, or when no entry matches.
        /// </summary>
        public async Task<AutistiModel> GetAutista(int? idAutista)
        {
            AutistiModel autista = null;

            var respAutistiRaw = await wsClient.GetAutisti();
            if (respAutistiRaw.IsSuccessStatusCode && idAutista.HasValue)
            {
                var respAutisti = await respAutistiRaw.Content.ReadAsStringAsync();
                var autisti = JsonConvert.DeserializeObject<IEnumerable<AutistiModel>>(respAutisti);
                
                // If several entries share the id, FirstOrDefault keeps the first one in response
                // order.
                autista = autisti.FirstOrDefault(a => a.IDAutista.Equals(idAutista.Value));
            }

            return autista;
        }

        /// <summary>
        /// Returns an empty string unless the body is a JSON object whose "result" is not exactly
        /// "OK" (a case-sensitive comparison); then the "error" value is returned. A failure status
        /// also leaves the string empty. A missing "result" key, or a missing "error" key when
        /// result is not OK, throws KeyNotFoundException to the caller.
        /// </summary>
        public async Task<string> DeleteViaggio(int idViaggio, int idCliente, int idAzienda)
		{
            var messageResponse = string.Empty;
            var response = await wsClient.CancellaViaggioCliente(idViaggio, idCliente, idAzienda);
            if (response.IsSuccessStatusCode)
            {
                var raw = await response.Content.ReadAsStringAsync();

                var respDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(raw);

                if (!respDict["result"].Equals("OK"))
				{
                    messageResponse = respDict["error"];
				}
            }
            return messageResponse;
        }

        /// <summary>
        /// finshed selects ViaggiAdminStatus.Finished when true and Ongoing when false; dateFrom
        /// and dateTo may be null and are passed through as they are. On success, payload is turned
        /// into text and parsed as a ViaggiModel array. Any exception, including one from a null
        /// Data or payload, is swallowed. The list is then still empty, because AddRange is the
        /// last step.
        /// </summary>
        public async Task<List<ViaggiModel>> GetViaggiAdmin(string idAzienda, DateTime? dateFrom, DateTime? dateTo, bool finshed)
        {
            var viaggi = new List<ViaggiModel>();
            try
            {
                var status = finshed ? ViaggiAdminStatus.Finished : ViaggiAdminStatus.Ongoing;

                var adminRequest = new ViaggiAdminRequest
                {
                    IdAzienda = idAzienda,
                    DateFrom = dateFrom,
                    DateTo = dateTo,
                    Status = status
                };

                var json = JsonConvert.SerializeObject(adminRequest);
                var request = new RestRequest("viaggi/admin/getviaggihome", Method.POST);
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(json);
                var response = await _client.ExecuteAsync<ViaggiResponse>(request);
                
                if (response.Data.success)
                {
                    var viaggiRes = JsonConvert.DeserializeObject<IEnumerable<ViaggiModel>>(response.Data.payload.ToString());
                    viaggi.AddRange(viaggiRes);
                }
            }
            catch
            {

            }
            return viaggi;
        }

        /// <summary>
        /// payload is read as one string of keys separated by '|', with empty entries dropped, so
        /// "a||b|" gives ["a", "b"]. A missing response or Data, success false, a null payload or
        /// any exception gives an empty array, never null.
        /// </summary>
        public async Task<string[]> GetApiKeys(string idazienda)
        {
            try
            {
                var request = new RestRequest("viaggi/getapikeys?idazienda=" + idazienda, Method.GET);
                request.RequestFormat = DataFormat.Json;

                var response = await _client.ExecuteAsync<ViaggiResponse>(request);
                
                if (response?.Data?.success == true)
                {
                    return response.Data.payload.ToString().Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    return Array.Empty<string>();
                }                
            }
            catch (Exception ex)
            {
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// dtm is serialized and posted, with dtm.IDAzienda also in the query string, and the body
        /// is parsed directly into cell models. A null Data gives an empty list. Any exception,
        /// including a null dtm failing in the interpolation, also gives an empty list.
        /// </summary>
        public async Task<IEnumerable<ViaggiCondivisiCellModel>> GetViaggiCondivisiCells(GetViaggiPerGiornoModel dtm)
        {
            var viaggi = new List<ViaggiCondivisiCellModel>();
            try
            {
                var viaggiReq = JsonConvert.SerializeObject(dtm);
                var request = new RestRequest($"v2/viaggi/condivisi-list?idazienda={dtm.IDAzienda}", Method.POST);
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(viaggiReq);
                var response = await _client.ExecuteAsync<IEnumerable<ViaggiCondivisiCellModel>>(request);
                var viaggiRes = response?.Data ?? new List<ViaggiCondivisiCellModel>();
                viaggi.AddRange(viaggiRes);
                return viaggi;
            }
            catch (Exception ex)
            {
                return viaggi;
            }
        }

        /// <summary>
        /// Commas become dots, so "45,4642" is sent as "45.4642"; the values stay strings and are
        /// not parsed as numbers. The answer is the success flag of the body, read again as a
        /// RegistrationResponse. A failure status, null coordinates or any exception return false.
        /// </summary>
        public async Task<bool> CheckAddressAllowed(string idAzienda, string latitude, string longitude)
        {
            try
            {
                latitude = latitude.Replace(",", ".");
                longitude = longitude.Replace(",", ".");

                var coords = new { Latitude = latitude, Longitude = longitude };
                var json = JsonConvert.SerializeObject(coords);
                var request = new RestRequest($"v2/areeoperative/iscoordinateallowed?idazienda={idAzienda}", Method.POST);
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(json);
                var response = await _client.ExecuteAsync<RegistrationResponse>(request);

                if (response.IsSuccessful)
				{
                    var tkDataRes = JsonConvert.DeserializeObject<RegistrationResponse > (response.Content);

                    return tkDataRes.success;
				}
				else
				{
                    return false;
				}
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Executes as ViaggiResponse but judges the result by parsing response.Content as a
        /// RegistrationResponse. It returns the payload text on success, and null for success
        /// false, a null payload, a failure status or any exception.
        /// </summary>
        public async Task<string> GetComunicazione(string idViaggio, string idAziendaViaggio, string idAzienda)
        {
            try
            {
                var request = new RestRequest($"v2/viaggi/comunicazione?idviaggio={idViaggio}&idaziendaviaggio={idAziendaViaggio}&idazienda={idAzienda}", Method.GET);
                request.RequestFormat = DataFormat.Json;
                var response = await _client.ExecuteAsync<ViaggiResponse>(request);

                if (response.IsSuccessful)
                {
                    var tkDataRes = JsonConvert.DeserializeObject<RegistrationResponse>(response.Content);

                    if (tkDataRes.success)
                    {
                        return tkDataRes.payload?.ToString();
                    }
                    else
					{
                        return null;
					}
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Same flow as GetViaggiAdmin with only IdAzienda set, against getviaggihomeadmin, parsing
        /// ViaggiClient items. Any exception leaves an empty list.
        /// </summary>
        public async Task<List<ViaggiClient>> GetViaggiAdminHome(string idAzienda)
        {
            var viaggi = new List<ViaggiClient>();
            try
            {
                var adminRequest = new ViaggiAdminRequest
                {
                    IdAzienda = idAzienda
                };

                var json = JsonConvert.SerializeObject(adminRequest);
                var request = new RestRequest("viaggi/admin/getviaggihomeadmin", Method.POST);
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(json);
                var response = await _client.ExecuteAsync<ViaggiResponse>(request);

                if (response.Data.success)
                {
                    var viaggiRes = JsonConvert.DeserializeObject<IEnumerable<ViaggiClient>>(response.Data.payload.ToString());
                    viaggi.AddRange(viaggiRes);
                }
            }
            catch
            {

            }
            return viaggi;
        }

        /// <summary>
        /// On any failure, callers get a new, empty ViaggiModel rather than null, so emptiness must
        /// be judged from its fields. fromApp=true is always added to the query. Only when success
        /// is true is the payload text parsed into the returned model.
        /// </summary>
        public async Task<ViaggiModel> GetViaggio(int ID_Viaggio, int idAzienda)
		{
            var viaggio = new ViaggiModel();
            try
            {
                var url = $"v2/viaggi/GetViaggio?id={ID_Viaggio}&idAzienda={idAzienda}&fromApp=true";
                var request = new RestRequest(url, Method.GET);
                request.RequestFormat = DataFormat.Json;
                
                var response = await _client.ExecuteAsync<ViaggiResponse>(request);

                var data = response.Data;
                if (data?.success == true)
				{
                    var jsonStr = data.payload.ToString();
                    viaggio = JsonConvert.DeserializeObject<ViaggiModel>(jsonStr);
				}
            }
            catch
            {

            }
            return viaggio;
        }

        /// <summary>
        /// rvcm is serialized and posted with idAzienda in the query string. On a success status
        /// the body is parsed into a dictionary and returned as is. A failure status or any
        /// exception returns a dictionary whose only entry is ret = "ko".
        /// </summary>
        public async Task<Dictionary<string, object>> AccettaModificheViaggio(int idAzienda, AccRifViaggioCondivisoModel rvcm)
        {
            try
            {
                var regReq = JsonConvert.SerializeObject(rvcm);
                var request = new RestRequest($"v2/viaggi/AccettaModificheViaggio?idazienda={idAzienda}", Method.POST);
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(regReq);
                var response = await _client.ExecuteAsync<Dictionary<string, object>>(request);

                if (response.IsSuccessful)
                {
                    var tkDataRes = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.Content);

                    return tkDataRes;
                }
                else
                {
                    return new Dictionary<string, object>() { { "ret", "ko" } };
                }
            }
            catch (Exception ex)
            {
                return new Dictionary<string, object>() { { "ret", "ko" } };
            }
        }
    }
}
