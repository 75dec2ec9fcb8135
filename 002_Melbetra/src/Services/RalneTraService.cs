using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melbetra.Authentication;
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

using DataFormat = RestSharp.DataFormat;
using Method = RestSharp.Method;

namespace Melbetra.Services
{
    /// <summary>
    /// Wraps the registration API: sign-in, registration and one-time codes, the user's data,
    /// companies and partners, credit and vouchers, loyalty programmes and features. Every call
    /// catches its exceptions and returns a value instead (a RegistrationResponse with success
    /// false and the message, an empty list, null or false), so callers check the result rather
    /// than catch.
    /// </summary>
    public class RalneTraService : IRalneTra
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
        /// The stored user, read for the calls that take no user or company id of their own.
        /// </summary>
        private readonly IUserPersistence _userPersistence;

        public RalneTraService(RestAuthenticator authenticator, IUserPersistence userPersistence)
        {
            // The base URL is read once here. A later change to it needs UpdateBaseUrlClient.
            _client = new RestClient(Globals.MelbetraRegistrationAPIUrl)
            {
                Authenticator = authenticator
            };
            _authenticator = authenticator;
            _userPersistence = userPersistence;
        }

        /// <summary>
        /// Rebuilds the client so a changed Globals.MelbetraRegistrationAPIUrl takes effect. The
        /// saved authenticator is reattached, so no new login is needed.
        /// </summary>
        public void UpdateBaseUrlClient()
        {
            _client = new RestClient(Globals.MelbetraRegistrationAPIUrl)
            {
                Authenticator = _authenticator
            };
        }

        #region Registration, login and OTP

        /// <summary>
        /// Starts a registration by phone. On success the payload is the new user (a
        /// Registration), which the caller stores before the OTP page opens.
        /// </summary>
        public RegistrationResponse RegisterNewNumber(string country, string prefix, string phone, string idazienda)
        {
            return PostRegistration("v2/registration/register", new
            {
                country = country,
                prefix = prefix,
                phone = phone,
                idazienda = idazienda
            });
        }

        /// <summary>
        /// Starts a registration by email; the payload is the new user, as for RegisterNewNumber.
        /// </summary>
        public RegistrationResponse Register(string email, string idazienda)
        {
            return PostRegistration("v2/registration/register-email", new
            {
                email = email,
                idazienda = idazienda
            });
        }

        /// <summary>
        /// True only when the server answers and reports success; false when it cannot be reached.
        /// </summary>
        public bool GetOnlineStatus()
        {
            try
            {
                var request = new RestRequest("v2/registration/onlinestatus", Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };

                var response = _client.Execute<RegistrationResponse>(request);

                return response.IsSuccessful && response.Data?.success == true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a new one-time code to the phone or the email (whichever is given) of a pending
        /// sign-in.
        /// </summary>
        public RegistrationResponse ResendOTP(string phone, string email, string idazienda)
        {
            return PostRegistration("v2/registration/resendotp", new
            {
                phone = phone,
                email = email,
                idazienda = idazienda
            });
        }

        /// <summary>
        /// Checks a one-time code. On success the payload is the signed-in user (a Registration)
        /// carrying its access_token.
        /// </summary>
        public RegistrationResponse BurnOTP(string phone, string email, string otp, string idazienda)
        {
            return PostRegistration("v2/registration/burnotp", new
            {
                phone = phone,
                email = email,
                otp = otp,
                idazienda = idazienda
            });
        }

        /// <summary>
        /// Asks whether a phone number is valid and free; the answer is in success and message.
        /// </summary>
        public RegistrationResponse CheckNumberValid(string phone)
        {
            return GetRegistration("v2/registration/checknumber", new Dictionary<string, object>
            {
                { "phone", phone }
            });
        }

        /// <summary>
        /// Starts a sign-in by phone. On success the payload is the user (a Registration), which
        /// the caller stores before the OTP page opens.
        /// </summary>
        public RegistrationResponse Login(string country, string prefix, string phone, string idazienda)
        {
            return PostRegistration("v2/registration/login", new
            {
                country = country,
                prefix = prefix,
                phone = phone,
                idazienda = idazienda
            });
        }

        /// <summary>
        /// Starts a sign-in by email; the payload is the user, as for the phone Login.
        /// </summary>
        public RegistrationResponse Login(string email, string idazienda)
        {
            return PostRegistration("v2/registration/login-email", new
            {
                email = email,
                idazienda = idazienda
            });
        }

        #endregion

        #region User data

        /// <summary>
        /// Updates the signed-in user (the owner of the bearer token). On success the payload is
        /// the updated user.
        /// </summary>
        public RegistrationResponse UpdateUser(string name, string surname, string email, string phone, string idazienda)
        {
            return PostRegistration("v2/registration/updateuser", new
            {
                name = name,
                surname = surname,
                email = email,
                phone = phone,
                idazienda = idazienda,
                idcliente = _userPersistence.GetStoredUser()?.cliente?.IDCliente
            });
        }

        /// <summary>
        /// Deletes the customer's account. True only when the server reports success.
        /// </summary>
        public async Task<bool> DeleteUser(string idCliente, string idAzienda)
        {
            try
            {
                var request = new RestRequest("v2/registration/deleteuser", Method.POST)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddJsonBody(JsonConvert.SerializeObject(new
                {
                    idcliente = idCliente,
                    idazienda = idAzienda
                }));

                var response = await _client.ExecuteAsync<RegistrationResponse>(request);

                return response.IsSuccessful && response.Data.success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Saves the billing data. Both arguments are JSON text (the customer and the billing
        /// record) and are sent as the objects they hold, in one body.
        /// </summary>
        public RegistrationResponse SaveDatiFatturazione(string cliente, string dati)
        {
            try
            {
                var body = new JObject
                {
                    ["cliente"] = string.IsNullOrWhiteSpace(cliente) ? JValue.CreateNull() : JToken.Parse(cliente),
                    ["dati"] = string.IsNullOrWhiteSpace(dati) ? JValue.CreateNull() : JToken.Parse(dati)
                };

                return PostRegistration("v2/registration/datifatturazione/save", body.ToString(Formatting.None));
            }
            catch (Exception ex)
            {
                return new RegistrationResponse { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Reads the billing data of a customer. The argument is the customer as JSON text and is
        /// sent as the body, so this read is a POST. The payload is the billing record.
        /// </summary>
        public RegistrationResponse GetDatiFatturazione(string cliente)
        {
            return PostRegistration("v2/registration/datifatturazione", string.IsNullOrWhiteSpace(cliente) ? "{}" : cliente);
        }

        /// <summary>
        /// The payload is the customer's personalised configuration, a list of
        /// {Nome, Valore, Bloccato}.
        /// </summary>
        public RegistrationResponse GetConfig(string idcliente, string idazienda)
        {
            return GetRegistration("v2/registration/config", new Dictionary<string, object>
            {
                { "idcliente", idcliente },
                { "idazienda", idazienda }
            });
        }

        #endregion

        #region Companies

        /// <summary>
        /// The payload is the list of companies (AziendaModel) known to the signed-in user's
        /// company, used to name the company of each trip.
        /// </summary>
        public RegistrationResponse GetAziende()
        {
            return GetRegistration("v2/aziende/list", new Dictionary<string, object>
            {
                { "idazienda", _userPersistence.GetStoredUser()?.idazienda }
            });
        }

        /// <summary>
        /// The payload is the list of companies (AziendaModel) a company works with directly.
        /// </summary>
        public RegistrationResponse GetDirectAziende(int idAzienda)
        {
            return GetRegistration("v2/aziende/direct", new Dictionary<string, object>
            {
                { "idazienda", idAzienda }
            });
        }

        #endregion

        #region Group Collaboratori - GIS APP

        /// <summary>
        /// Searches the partners matching the filters. Returns null on any failure, so the caller
        /// opens no picker.
        /// </summary>
        public async Task<CollaboratoriModel> GetCollaboratoriGis(GetCollaboratoriModel gcm, string idAzienda)
        {
            try
            {
                var request = new RestRequest($"v2/partners/gis?idazienda={idAzienda}", Method.POST)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddJsonBody(JsonConvert.SerializeObject(gcm));

                var response = await _client.ExecuteAsync<RegistrationResponse>(request);
                var resp = response.Data;

                if (resp.success)
                {
                    return JsonConvert.DeserializeObject<CollaboratoriModel>(PayloadText(resp.payload));
                }
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// Returns an empty list, never null, when the server reports failure or anything throws.
        /// </summary>
        public async Task<List<PartnerGroupModel>> GetGruppiCollaboratori(string idAzienda)
        {
            try
            {
                var request = new RestRequest("v2/partners/groups", Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddParameter("idazienda", idAzienda);

                var response = await _client.ExecuteAsync<RegistrationResponse>(request);
                var resp = response.Data;

                if (resp.success)
                {
                    var gruppi = JsonConvert.DeserializeObject<IEnumerable<PartnerGroupModel>>(PayloadText(resp.payload));
                    return gruppi.ToList();
                }
            }
            catch (Exception) { }

            return new List<PartnerGroupModel>();
        }

        /// <summary>
        /// The companies in a partner group. An empty list, never null, on any failure.
        /// </summary>
        public async Task<List<AziendaModel>> GetCollaboratoriGruppo(string groupId, string idAzienda)
        {
            try
            {
                var request = new RestRequest("v2/partners/groups/aziende", Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddParameter("idgruppo", groupId);
                request.AddParameter("idazienda", idAzienda);

                var response = await _client.ExecuteAsync<RegistrationResponse>(request);
                var resp = response.Data;

                if (resp.success)
                {
                    var aziende = JsonConvert.DeserializeObject<IEnumerable<AziendaModel>>(PayloadText(resp.payload));
                    return aziende.ToList();
                }
            }
            catch (Exception) { }

            return new List<AziendaModel>();
        }

        /// <summary>
        /// Saves a partner group (for example its notification switch). True only when the HTTP
        /// call succeeded and the server reported success.
        /// </summary>
        public async Task<bool> UpdateGruppo(PartnerGroupModel gruppo, string idAzienda)
        {
            try
            {
                var request = new RestRequest($"v2/partners/groups/update?idazienda={idAzienda}", Method.POST)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddJsonBody(JsonConvert.SerializeObject(gruppo));

                var response = await _client.ExecuteAsync<RegistrationResponse>(request);

                return response.IsSuccessful && response.Data.success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// The payload is the list of provinces, each {Provincia}.
        /// </summary>
        public RegistrationResponse GetProvince()
        {
            return GetRegistration("v2/province/list", new Dictionary<string, object>());
        }

        #region Company association

        /// <summary>
        /// Companies whose name or VAT number matches, for the user to ask to join. An empty array
        /// on a blank search or any failure; a cancelled search also ends here.
        /// </summary>
        public Task<MasterInfo[]> SearchAzienda(string ragsocOrPiva, string idazienda, CancellationToken ct)
        {
            return SearchMasterInfo("v2/aziende/search", ragsocOrPiva, idazienda, ct);
        }

        /// <summary>
        /// Asks for the signed-in user to be associated with the chosen company; the answer is in
        /// success and message.
        /// </summary>
        public async Task<RegistrationResponse> RichiestaAssociazioneUtenteAziendale(MasterInfo mi, string idazienda)
        {
            var user = _userPersistence.GetStoredUser();

            return await PostRegistrationAsync("v2/aziende/associazione/richiesta", new
            {
                master = mi,
                idazienda = idazienda,
                idcliente = user?.cliente?.IDCliente
            });
        }

        /// <summary>
        /// Asks for the company payment methods to be enabled for the signed-in user.
        /// </summary>
        public async Task<RegistrationResponse> RichiestaAssociazionePagamentiAziendali(bool melbetra = true)
        {
            var user = _userPersistence.GetStoredUser();

            return await PostRegistrationAsync("v2/aziende/associazione/pagamenti", new
            {
                melbetra = melbetra,
                idazienda = user?.idazienda,
                idcliente = user?.cliente?.IDCliente
            });
        }

        /// <summary>
        /// The companies matching a company code (or a name or VAT number), each with its id, name
        /// and logo. An empty array on a blank search or any failure, so the caller picks nothing.
        /// </summary>
        public Task<MasterInfo[]> SearchAziendaLimo(string ragsocOrPiva, CancellationToken ct)
        {
            return SearchMasterInfo("v2/aziende/search-limo", ragsocOrPiva, null, ct);
        }

        /// <summary>
        /// Associates the signed-in user with the company whose code was scanned from a QR code.
        /// </summary>
        public async Task<RegistrationResponse> RichiestaAutoAssociazioneUtenteAziendale(string aziendaCode)
        {
            var user = _userPersistence.GetStoredUser();

            return await PostRegistrationAsync("v2/aziende/associazione/auto", new
            {
                codice = aziendaCode,
                idazienda = user?.idazienda,
                idcliente = user?.cliente?.IDCliente
            });
        }

        #endregion

        #region Credit and vouchers

        /// <summary>
        /// The customer's credit; the payload is {Importo}. A failure gives success false with the
        /// message.
        /// </summary>
        public async Task<CreditResponse> GetCredito(CreditRequest creditRequest)
        {
            try
            {
                var request = new RestRequest("v2/credito", Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddParameter("idazienda", creditRequest.idazienda);
                request.AddParameter("idcliente", creditRequest.idcliente);

                var response = await _client.ExecuteAsync<CreditResponse>(request);
                var resp = response.Data ?? new CreditResponse { success = false, message = FailureMessage(response) };
                resp.payload = PayloadText(resp.payload);

                return resp;
            }
            catch (Exception ex)
            {
                return new CreditResponse { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Adds importo to the customer's credit; the payload is the new credit, {Importo}.
        /// </summary>
        public async Task<CreditResponse> AddCredito(CreditRequest creditRequest)
        {
            try
            {
                var request = new RestRequest("v2/credito/add", Method.POST)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddJsonBody(JsonConvert.SerializeObject(creditRequest));

                var response = await _client.ExecuteAsync<CreditResponse>(request);
                var resp = response.Data ?? new CreditResponse { success = false, message = FailureMessage(response) };
                resp.payload = PayloadText(resp.payload);

                return resp;
            }
            catch (Exception ex)
            {
                return new CreditResponse { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// Marks a voucher as used; the payload is the voucher, {Importo}. The caller adds the
        /// amount to the credit itself with AddCredito. The message is never null, since callers
        /// compare it.
        /// </summary>
        public async Task<VoucherResponse> BurnVoucher(VoucherRequest voucherRequest)
        {
            try
            {
                var request = new RestRequest("v2/voucher/burn", Method.POST)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddJsonBody(JsonConvert.SerializeObject(voucherRequest));

                var response = await _client.ExecuteAsync<VoucherResponse>(request);
                var resp = response.Data ?? new VoucherResponse { success = false, message = FailureMessage(response) };
                resp.payload = PayloadText(resp.payload);

                if (!resp.success && resp.message == null)
                {
                    resp.message = string.Empty;
                }

                return resp;
            }
            catch (Exception ex)
            {
                return new VoucherResponse { success = false, message = ex.Message };
            }
        }

        #endregion

        #region Loyalty

        public Task<BaseWSResponse> SaveFlyingBlueCode(string idCliente, string idAzienda, string code) =>
            SaveLoyaltyCode("flyingblue", idCliente, idAzienda, code);

        public Task<List<LogCurrencyAllianceModel>> GetFlyingBlueLogList(string idCliente, string code) =>
            GetLoyaltyLogList("flyingblue", idCliente, code);

        public Task<FlyingBlueSettingsModel> GetFlyingBlueSettings(string language) =>
            GetLoyaltySettings<FlyingBlueSettingsModel>("flyingblue", language);

        public Task<BaseWSResponse> SaveMilleMigliaCode(string idCliente, string idAzienda, string code) =>
            SaveLoyaltyCode("millemiglia", idCliente, idAzienda, code);

        public Task<List<LogCurrencyAllianceModel>> GetMilleMigliaLogList(string idCliente, string code) =>
            GetLoyaltyLogList("millemiglia", idCliente, code);

        public Task<MilleMigliaSettingsModel> GetMilleMigliaSettings(string language) =>
            GetLoyaltySettings<MilleMigliaSettingsModel>("millemiglia", language);

        public Task<BaseWSResponse> SaveVolareCode(string idCliente, string idAzienda, string code) =>
            SaveLoyaltyCode("volare", idCliente, idAzienda, code);

        public Task<List<LogCurrencyAllianceModel>> GetVolareLogList(string idCliente, string code) =>
            GetLoyaltyLogList("volare", idCliente, code);

        public Task<VolareSettingsModel> GetVolareSettings(string language) =>
            GetLoyaltySettings<VolareSettingsModel>("volare", language);

        /// <summary>
        /// Stores the customer's membership code for a programme. Never null: a failure gives
        /// success false with the message.
        /// </summary>
        private async Task<BaseWSResponse> SaveLoyaltyCode(string programme, string idCliente, string idAzienda, string code)
        {
            try
            {
                var request = new RestRequest($"v2/loyalty/{programme}/code", Method.POST)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddJsonBody(JsonConvert.SerializeObject(new
                {
                    idcliente = idCliente,
                    idazienda = idAzienda,
                    code = code
                }));

                var response = await _client.ExecuteAsync<BaseWSResponse>(request);
                var resp = response.Data ?? new BaseWSResponse { success = false, message = FailureMessage(response) };
                resp.payload = PayloadText(resp.payload);

                return resp;
            }
            catch (Exception ex)
            {
                return new BaseWSResponse { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// The points credited to a membership code. An empty list, never null, on any failure.
        /// </summary>
        private async Task<List<LogCurrencyAllianceModel>> GetLoyaltyLogList(string programme, string idCliente, string code)
        {
            try
            {
                var request = new RestRequest($"v2/loyalty/{programme}/logs", Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddParameter("idcliente", idCliente);
                request.AddParameter("code", code);

                var response = await _client.ExecuteAsync<BaseWSResponse>(request);
                var resp = response.Data;

                if (resp.success)
                {
                    var logs = JsonConvert.DeserializeObject<IEnumerable<LogCurrencyAllianceModel>>(PayloadText(resp.payload));
                    return logs.ToList();
                }
            }
            catch (Exception) { }

            return new List<LogCurrencyAllianceModel>();
        }

        /// <summary>
        /// The programme's texts and multiplier in a language. Null on any failure, so the caller
        /// keeps what it saved before.
        /// </summary>
        private async Task<T> GetLoyaltySettings<T>(string programme, string language) where T : class
        {
            try
            {
                var request = new RestRequest($"v2/loyalty/{programme}/settings", Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddParameter("language", language);

                var response = await _client.ExecuteAsync<BaseWSResponse>(request);
                var resp = response.Data;

                if (resp.success)
                {
                    return JsonConvert.DeserializeObject<T>(PayloadText(resp.payload));
                }
            }
            catch (Exception) { }

            return null;
        }

        #endregion

        /// <summary>
        /// Which features a company has switched on, by name ("Tour", "CarRental", "CarPooling").
        /// The argument is what the user typed to find the company (its code). An empty dictionary,
        /// never null, on any failure, so every feature keeps its current setting.
        /// </summary>
        public async Task<Dictionary<string, bool>> GetFeaturesEnabled(string ragsocOrPiva)
        {
            try
            {
                var request = new RestRequest("v2/aziende/features", Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddParameter("ragsocorpiva", ragsocOrPiva ?? string.Empty);

                var response = await _client.ExecuteAsync<RegistrationResponse>(request);
                var resp = response.Data;

                if (resp.success)
                {
                    var features = JsonConvert.DeserializeObject<Dictionary<string, bool>>(PayloadText(resp.payload));
                    return features ?? new Dictionary<string, bool>();
                }
            }
            catch (Exception) { }

            return new Dictionary<string, bool>();
        }

        /// <summary>
        /// Sets the language of the customer's notifications. True only when the server reports
        /// success.
        /// </summary>
        public async Task<bool> UpdateNotificationLanguage(string idAzienda, string idCliente, string twoDigitLanguage)
        {
            try
            {
                var request = new RestRequest("v2/registration/notificationlanguage", Method.POST)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddJsonBody(JsonConvert.SerializeObject(new
                {
                    idazienda = idAzienda,
                    idcliente = idCliente,
                    language = twoDigitLanguage
                }));

                var response = await _client.ExecuteAsync<RegistrationResponse>(request);

                return response.IsSuccessful && response.Data.success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The hire-by-the-hour services (durations) a company offers a customer. An empty list,
        /// never null, on any failure.
        /// </summary>
        public async Task<List<TipoServizi>> GetDisposizioniPerAzienda(string idAzienda, string idCliente)
        {
            try
            {
                var request = new RestRequest("v2/aziende/disposizioni", Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddParameter("idazienda", idAzienda);
                request.AddParameter("idcliente", idCliente);

                var response = await _client.ExecuteAsync<RegistrationResponse>(request);
                var resp = response.Data;

                if (resp.success)
                {
                    var disposizioni = JsonConvert.DeserializeObject<IEnumerable<TipoServizi>>(PayloadText(resp.payload));
                    return disposizioni.ToList();
                }
            }
            catch (Exception) { }

            return new List<TipoServizi>();
        }

        #region Helpers

        /// <summary>
        /// Shared by the two company searches: the payload is an array of MasterInfo. The token is
        /// passed on, so a newer search can abandon this one.
        /// </summary>
        private async Task<MasterInfo[]> SearchMasterInfo(string path, string ragsocOrPiva, string idazienda, CancellationToken ct)
        {
            // A blank search asks nothing, so it can never pick a company by accident.
            if (string.IsNullOrWhiteSpace(ragsocOrPiva))
            {
                return new MasterInfo[] { };
            }

            try
            {
                var request = new RestRequest(path, Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddParameter("ragsocorpiva", ragsocOrPiva.Trim());
                if (idazienda != null)
                {
                    request.AddParameter("idazienda", idazienda);
                }

                var response = await _client.ExecuteAsync<RegistrationResponse>(request, ct);
                var resp = response.Data;

                if (resp.success)
                {
                    var aziende = JsonConvert.DeserializeObject<MasterInfo[]>(PayloadText(resp.payload));
                    return aziende ?? new MasterInfo[] { };
                }
            }
            catch (Exception) { }

            return new MasterInfo[] { };
        }

        /// <summary>
        /// A synchronous POST of a JSON body: it blocks the calling thread until the server
        /// answers. A body that is already JSON text is sent as it is. An exception or an
        /// unreadable answer becomes a failed response carrying a message.
        /// </summary>
        private RegistrationResponse PostRegistration(string path, object body)
        {
            try
            {
                var request = new RestRequest(path, Method.POST)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddJsonBody(body is string json ? json : JsonConvert.SerializeObject(body));

                var response = _client.Execute<RegistrationResponse>(request);
                var resp = response.Data ?? new RegistrationResponse { success = false, message = FailureMessage(response) };
                resp.payload = PayloadText(resp.payload);

                return resp;
            }
            catch (Exception ex)
            {
                return new RegistrationResponse { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// The asynchronous form of PostRegistration.
        /// </summary>
        private async Task<RegistrationResponse> PostRegistrationAsync(string path, object body)
        {
            try
            {
                var request = new RestRequest(path, Method.POST)
                {
                    RequestFormat = DataFormat.Json
                };
                request.AddJsonBody(body is string json ? json : JsonConvert.SerializeObject(body));

                var response = await _client.ExecuteAsync<RegistrationResponse>(request);
                var resp = response.Data ?? new RegistrationResponse { success = false, message = FailureMessage(response) };
                resp.payload = PayloadText(resp.payload);

                return resp;
            }
            catch (Exception ex)
            {
                return new RegistrationResponse { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// A synchronous GET with query parameters; failures as for PostRegistration.
        /// </summary>
        private RegistrationResponse GetRegistration(string path, Dictionary<string, object> query)
        {
            try
            {
                var request = new RestRequest(path, Method.GET)
                {
                    RequestFormat = DataFormat.Json
                };
                foreach (var parameter in query)
                {
                    request.AddParameter(parameter.Key, parameter.Value ?? string.Empty);
                }

                var response = _client.Execute<RegistrationResponse>(request);
                var resp = response.Data ?? new RegistrationResponse { success = false, message = FailureMessage(response) };
                resp.payload = PayloadText(resp.payload);

                return resp;
            }
            catch (Exception ex)
            {
                return new RegistrationResponse { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// The payload as JSON text, whichever way the server sent it: a JSON string is taken as
        /// it is, while an object or an array (which RestSharp hands over as a dictionary or a
        /// list, whose ToString is not JSON) is written back to JSON. Null stays null. The
        /// envelopes returned to callers carry this text, so their payload.ToString() is JSON.
        /// </summary>
        internal static string PayloadText(object payload)
        {
            if (payload == null)
            {
                return null;
            }

            if (payload is string text)
            {
                return text;
            }

            if (payload is JToken token)
            {
                return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
            }

            return JsonConvert.SerializeObject(payload);
        }

        /// <summary>
        /// The text of a failed call with no readable answer: the transport error, else the HTTP
        /// status. Never null, since callers look the message up in the catalog.
        /// </summary>
        private static string FailureMessage(IRestResponse response)
        {
            if (!string.IsNullOrEmpty(response?.ErrorMessage))
            {
                return response.ErrorMessage;
            }

            if (!string.IsNullOrEmpty(response?.StatusDescription))
            {
                return response.StatusDescription;
            }

            return "Something goes wrong";
        }

        #endregion
    }
}
