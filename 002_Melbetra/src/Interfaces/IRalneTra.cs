/*
 * Contract for registration, login, OTP and company-association calls. Many calls return
 * RegistrationResponse synchronously, while others return Tasks of various models. Ids are strings
 * throughout, except in GetDirectAziende, which takes an int.
 */
using Melbetra.Authentication;
using Melbetra.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Melbetra.Interfaces
{
    public interface IRalneTra
    {
        void UpdateBaseUrlClient();

        RegistrationResponse RegisterNewNumber(string country, string prefix, string phone, string idazienda);
        RegistrationResponse Register(string email, string idazienda);
        bool GetOnlineStatus();
        /// <summary>
        /// ResendOTP and BurnOTP take both phone and email alongside idazienda.
        /// </summary>
        RegistrationResponse ResendOTP(string phone, string email, string idazienda);
        RegistrationResponse BurnOTP(string phone, string email, string otp, string idazienda);
        RegistrationResponse CheckNumberValid(string phone);
        /// <summary>
        /// Four strings select the country, prefix and phone overload, and two select the email
        /// one, so Login(x, id) always means the email form.
        /// </summary>
        RegistrationResponse Login(string country, string prefix, string phone, string idazienda);
        RegistrationResponse Login(string email, string idazienda);
        RegistrationResponse UpdateUser(string name, string surname, string email, string phone, string idazienda);
        /// <summary>
        /// Unlike the other user calls here, deletion is async and returns only a bool.
        /// </summary>
        Task<bool> DeleteUser(string idCliente, string idAzienda);
        RegistrationResponse SaveDatiFatturazione(string cliente, string dati);
        RegistrationResponse GetDatiFatturazione(string cliente);
        RegistrationResponse GetConfig(string idcliente, string idazienda);

        RegistrationResponse GetAziende();
        RegistrationResponse GetDirectAziende(int idAzienda);

        #region Group Collaboratori - GIS APP
        Task<CollaboratoriModel> GetCollaboratoriGis(GetCollaboratoriModel gcm, string idAzienda);

        Task<List<PartnerGroupModel>> GetGruppiCollaboratori(string idAzienda);

        Task<List<AziendaModel>> GetCollaboratoriGruppo(string groupId, string idAzienda);

        Task<bool> UpdateGruppo(PartnerGroupModel gruppo, string idAzienda);

        #endregion

        RegistrationResponse GetProvince();

        /// <summary>
        /// SearchAzienda needs an explicit CancellationToken, while SearchAziendaLimo below
        /// defaults it; both return MasterInfo arrays.
        /// </summary>
        Task<MasterInfo[]> SearchAzienda(string ragsocOrPiva, string idazienda, CancellationToken ct);

        Task<RegistrationResponse> RichiestaAssociazioneUtenteAziendale(MasterInfo mi, string idazienda);
        /// <summary>
        /// melbetra defaults to true when omitted.
        /// </summary>
        Task<RegistrationResponse> RichiestaAssociazionePagamentiAziendali(bool melbetra = true);

        Task<MasterInfo[]> SearchAziendaLimo(string ragsocOrPiva, CancellationToken ct = default);
        Task<RegistrationResponse> RichiestaAutoAssociazioneUtenteAziendale(string aziendaCode);

        /// <summary>
        /// The credit and voucher calls each take one request object and return a matching response
        /// type.
        /// </summary>
        Task<CreditResponse> GetCredito(CreditRequest request);
        Task<CreditResponse> AddCredito(CreditRequest request);
        Task<VoucherResponse> BurnVoucher(VoucherRequest request);

        /// <summary>
        /// Three parallel groups follow. Each Save...Code(idCliente, idAzienda, code) returns
        /// BaseWSResponse, each Get...LogList(idCliente, code) returns LogCurrencyAllianceModel
        /// items, and each Get...Settings(language) returns a settings model of its own type.
        /// </summary>
        Task<BaseWSResponse> SaveFlyingBlueCode(string idCliente, string idAzienda, string code);
        Task<List<LogCurrencyAllianceModel>> GetFlyingBlueLogList(string idCliente, string code);
        Task<FlyingBlueSettingsModel> GetFlyingBlueSettings(string language);

        Task<BaseWSResponse> SaveMilleMigliaCode(string idCliente, string idAzienda, string code);
        Task<List<LogCurrencyAllianceModel>> GetMilleMigliaLogList(string idCliente, string code);
        Task<MilleMigliaSettingsModel> GetMilleMigliaSettings(string language);

        Task<BaseWSResponse> SaveVolareCode(string idCliente, string idAzienda, string code);
        Task<List<LogCurrencyAllianceModel>> GetVolareLogList(string idCliente, string code);
        Task<VolareSettingsModel> GetVolareSettings(string language);

        /// <summary>
        /// Keyed on ragsocOrPiva like the searches above, it returns a string-to-bool map.
        /// </summary>
        Task<Dictionary<string, bool>> GetFeaturesEnabled(string ragsocOrPiva);

        Task<bool> UpdateNotificationLanguage(string idAzienda, string idCliente, string twoDigitLanguage);

        Task<List<TipoServizi>> GetDisposizioniPerAzienda(string idAzienda, string idCliente);
    }
}
