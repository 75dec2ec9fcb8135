using Melbetra.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Net.Http;

namespace Melbetra.Interfaces
{
    /// <summary>
    /// Contract for the web calls. Methods returning HttpResponseMessage leave status checks and
    /// body parsing to the caller; the others return parsed results.
    /// </summary>
    public interface IMelbetraWS
    {
        #region Interfaccia ItransportiLIMO2_WS
        Task<HttpResponseMessage> AccettaModificheViaggio(AccRifViaggioCondivisoModel rvcm);
        Task<HttpResponseMessage> AcquisisciViaggioCondiviso(AcqViaggioCondivisoModel avcm);
        Task<HttpResponseMessage> AddRilevameto(GeolocationItem gli);
        Task<HttpResponseMessage> AssegnaViaggioCollabora(AssegnaCollaboraModel acm);
        Task<HttpResponseMessage> AssegnaViaggioCollInterno(AssegnaCollaboraModel acm);
        /// <summary>
        /// The trip, client and company ids are all plain ints, so passing them in the wrong order
        /// still compiles.
        /// </summary>
        Task<HttpResponseMessage> CancellaViaggioCliente(int idViaggio, int idCliente,int idAzienda);
        Task<HttpResponseMessage> CondividiViaggio(CondividiViaggioModel cvm);
        Task<HttpResponseMessage> GetAutisti();
        Task<ObservableCollection<DropDownModule>> GetAutistiCollaboratoriDD();
        Task<ObservableCollection<DropDownModule>> GetAutistiDD();
        /// <summary>
        /// Takes the company id as an int, while GetConfigurazioneCliente and the "per azienda"
        /// calls take it as a string.
        /// </summary>
        Task<Dictionary<string, object>> GetAzienda(int ID_Azienda);
        Task<ObservableCollection<DropDownModule>> GetAziendeDD();
        Task<IEnumerable<DropDownModule>> GetCategorieMezziDD();
        Task<ObservableCollection<DropDownModule>> GetCdcClienteDD(ClientiModel cm);
        Task<HttpResponseMessage> GetClienti(GetClientiModel cm);
        Task<ObservableCollection<DropDownModule>> GetClientiDD(GetDDItemsModel ddim);
        Task<HttpResponseMessage> GetCollaboratori(GetCollaboratoriModel gcmod);
        Task<ObservableCollection<DropDownModule>> GetCommesseClienteDD(ClientiModel cm);
        /// <summary>
        /// Takes the client id as an int and the company id as a string.
        /// </summary>
        Task<Dictionary<string, object>> GetConfigurazioneCliente(int idCliente,string idAzienda);
        Task<HttpResponseMessage> GetGeolocationParameters();
        Task<HttpResponseMessage> GetInserimentoViaggiParameters();
        Task<ObservableCollection<DropDownModule>> GetMezziDD();
        Task<ObservableCollection<DropDownModule>> GetMezziDDCollaboratori(string categorie);
        Task<ObservableCollection<DropDownModule>> GetModPagamentoClienteDD(int idCliente);
        Task<ObservableCollection<DropDownModule>> GetModPagamentoDD();
        Task<ObservableCollection<DropDownModule>> GetProvinceDD(GetDDItemsModel ddim);
        /// <summary>
        /// Month is a short and year an int; the shown contract sets no range for either.
        /// </summary>
        Task<HttpResponseMessage> GetRiepilogoViaggiConclusi(short mese, int anno);
        Task<HttpResponseMessage> GetRiepilogoViaggiCondivisi(short mese, int anno,int idAzienda);
        Task<HttpResponseMessage> GetRiepilogoViaggiNonConclusi(short mese, int anno, int idAzienda);
        Task<HttpResponseMessage> GetRifornimentiCarburante(PagingSelectionModel psm);
        Task<HttpResponseMessage> GetRilevamentiPresenze(GetRilevamentiAutistaModel rpm);
        Task<HttpResponseMessage> GetRilevamentiPresenzeIniziate(int idAutista);
        Task<HttpResponseMessage> GetRilevazionePresenzeNonControllate(PagingSelectionModel psm);
        Task<HttpResponseMessage> GetStoricoViaggi(short mese, int anno);
        Task<HttpResponseMessage> GetStoricoViaggiPerGiorno(DateTimeModel dtm);
        /// <summary>
        /// Overloaded with the single-int version below, so the call is chosen by the number of
        /// arguments. Two ints mean a page index and size; one int means a driver id.
        /// </summary>
        Task<HttpResponseMessage> GetViaggiConclusi(int PageIndex, int PageSize);
        Task<HttpResponseMessage> GetViaggiConclusi(int idAutista);
        Task<HttpResponseMessage> GetViaggiConclusiCliente(int PageIndex, int PageSize);
        Task<HttpResponseMessage> GetViaggiConclusiLM(int idAutista);
        Task<HttpResponseMessage> GetViaggiConclusiMezzo(AutistiModel autistaModel);
        Task<HttpResponseMessage> GetViaggiCondivisi(int idAutista);
        Task<HttpResponseMessage> GetViaggiCondivisiPerGiorno(GetViaggiPerGiornoModel dtm);
        Task<HttpResponseMessage> GetViaggiNonAncoraConclusi();
        /// <summary>
        /// Same overload pairing as GetViaggiConclusi: two ints for paging, one int for a driver
        /// id.
        /// </summary>
        Task<HttpResponseMessage> GetViaggiNonConclusi(int PageIndex, int PageSize);
        Task<HttpResponseMessage> GetViaggiNonConclusi(int idAutista);
        Task<HttpResponseMessage> GetViaggiNonConclusiCliente(int PageIndex, int PageSize); 
        Task<HttpResponseMessage> GetViaggiNonConclusiLM(int idAutista);
        Task<HttpResponseMessage> GetViaggiNonConfermati();
        Task<ViaggiModel> GetViaggio(int ID_Viaggio);
        Task<ViaggiModel> GetViaggioCondiviso(int ID_Viaggio);
        Task<ViaggiModel> GetViaggioPrisalix(int ID_Viaggio);
        Task<HttpResponseMessage> GetViaggiPerGiorno(DateTimeModel dtm);
        Task<HttpResponseMessage> GetViaggiProssimiNonIniziati();
        Task<HttpResponseMessage> GetViaggiReport(StoricoViaggiRicercaModel svrm);
        Task<HttpResponseMessage> InsertInviaViaggio(InsUpdViaggioModel uivm);
        Task<HttpResponseMessage> InsertPresenza(InsertPresenzaModel ipm);
        Task<HttpResponseMessage> InsertRifornimentoCarburante(RifornimentiCarburanteModel rpm);
        Task<HttpResponseMessage> InsertRilevamentoPresenze(RilevamentiPresenzeModel rpm);
        Task<HttpResponseMessage> InsertViaggio(InsUpdViaggioModel uivm);
        Task<HttpResponseMessage> InstallDevice(SendNotificationHandleModel mod);
        Task<HttpResponseMessage> NotificaAssegnazioneViaggio(NotificaAssegnazioneViaggioModel navm);
        Task<HttpResponseMessage> PresenzaControllata(IDRilevazioneModel rm);
        Task<HttpResponseMessage> PresenzaInizioControllato(IDRilevazioneModel rm);
        Task<HttpResponseMessage> RemoveDevice(SendNotificationHandleModel mod);
        Task<HttpResponseMessage> RifiutaViaggioCondiviso(AccRifViaggioCondivisoModel rvcm);
        Task<HttpResponseMessage> RiprendiViaggioCondiviso(RiprendiViaggioCondivisoModel rvcm);
        /// <summary>
        /// Takes an untyped object, so the compiler checks nothing about its shape. The same holds
        /// for UpdateViaggio and UpdateViaggioLM.
        /// </summary>
        Task<HttpResponseMessage> UpdateInviaViaggio(object obj);
        Task<HttpResponseMessage> UpdateRifornimentoCarburante(RifornimentiCarburanteModel rpm);
        Task<HttpResponseMessage> UpdateRilevamentoPresenze(RilevamentiPresenzeModel rpm);
        Task<HttpResponseMessage> UpdateStatusViaggio(ChangeViaggioStatusModel cvsm);
        Task<HttpResponseMessage> UpdateStatusViaggioCollabora(ChangeViaggioStatusModel cvsm);
        Task<HttpResponseMessage> UpdateViaggio(object obj);
        Task<HttpResponseMessage> UpdateViaggioLM(object obj);
        /// <summary>
        /// Root path the calls are built on; it can be set, so it can change between calls.
        /// </summary>
        string BaseWSPath { get ; set ; }

        /// <summary>
        /// Returns the PDF stream together with its file name from the Content-Disposition header.
        /// </summary>
        Task<(Stream Stream, string FileName)> GetInvoicePdfAsync(int invoiceId);
        /// <summary>
        /// When no company id is passed, it defaults to the string "1". The same default applies to
        /// the rental and car pooling calls.
        /// </summary>
        Task<ObservableCollection<TipoServizi>> GetTourPerAzienda(string idazienda = "1");
        Task<Dictionary<string, object>> GetAliquotaAzienda(int ID_Azienda);
        /// <summary>
        /// Takes the start and end points with string company and client ids, and returns an
        /// untyped dictionary.
        /// </summary>
        Task<Dictionary<string, object>> CheckEstero(Point partenza, Point arrivo, string idAzienda, string idcliente);

        Task<ObservableCollection<TipoServizi>> GetRentalStationPerAzienda(string idazienda = "1");
        Task<double> GetKmPerDayRental(string idazienda = "1");
        #endregion
        /// <summary>
        /// The model type is fully qualified because it comes from RalneTra.Models, not
        /// Melbetra.Models.
        /// </summary>
        Task<ObservableCollection<RalneTra.Models.CarPooling_Viaggio>> GetCarPoolingViaggi(string idazienda = "1");
    }
}
