/*
 * Loads shared trips that are still waiting on the current company and turns them into display
 * rows for an admin list. Appearing first resolves CurrentAzienda from the stored company. When
 * firstAppear is set, it then fills the Mezzi, Clienti and Aziende lookups, and finally it calls
 * RefreshData. RefreshData filters the fetched trips and maps each one through
 * buildAdminViaggioModel, which reads all three lookups, so they must be loaded before a refresh
 * builds rows. Selecting a row fetches the full trip, persists it and opens a summary page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Authentication;
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using ReactiveUI;
using Xamarin.Forms;
using RalneTra.Models;

namespace Melbetra.ViewModels
{
    public class AdminViaggiPendingViewModel : BaseViewModel
    {
        private List<AdminViaggioModel> viaggiPending;
        private bool isRefreshing;
        private bool firstAppear = true;
        
        /// <summary>
        /// Company list that buildAdminViaggioModel searches to turn a trip's ID_Collaboratore into
        /// a display name; LoadAziende sets it to an empty list when the API call fails.
        /// </summary>
        public List<AziendaModel> Aziende;
        
        public List<AdminViaggioModel> ViaggiPending
        {
            get => viaggiPending;
            set => RaiseAndSetIfChanged(ref viaggiPending, value);
        }
        
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set { RaiseAndSetIfChanged(ref isRefreshing, value); }
        }
        
        public ICommand RefreshDataCommand { get; set; }
        public ICommand NavigateToRiepilogoViaggioCommand { get; set; }
        
        /// <summary>
        /// Vehicle lookup searched by IDMezzo when each row is built; it stays null until LoadMezzi
        /// has run.
        /// </summary>
        public List<MezziModel> Mezzi { get; private set; }
        public List<ClientiSearchModel> Clienti { get; private set; }


        public AdminViaggiPendingViewModel()
        {
           
            NavigateToRiepilogoViaggioCommand = ReactiveCommand.CreateFromTask<int>(
                itemId => navigateToRiepilogoviaggio(itemId));
        }

        public override async Task Appearing()
        {
            await base.Appearing();

            // The catch swallows any failure here and leaves CurrentAzienda as it was, so the
            // lookups and the refresh below still run.
            try
            {
                IsRefreshing = true;
                // Uses the stored company id, or the string "1" when none is stored, and
                // deserializes the payload into an Azienda only when the result reports success.
                var result = await ViaggiAPIService.GetAziendaInfo(UserPersistence.GetStoredAzienda()?.Id.ToString() ?? "1");
                if (result.success)
                {
                    CurrentAzienda =
                        JsonConvert.DeserializeObject<Azienda>(result.payload
                            .ToString());
                }
            }
            catch (Exception ex)
            {

            }

            // The lookup loaders read CurrentAzienda.IDAzienda, so they come after the company
            // fetch, and they must finish before RefreshData builds rows from them.
            if (firstAppear)
            {
                await LoadMezzi();
                await LoadClienti();
                LoadAziende();
            }

            await RefreshData();
        }

        /// <summary>
        /// Fetches the company's trips with a start date 30 days before today. While CurrentAzienda
        /// has no IDAzienda nothing is fetched and ViaggiPending keeps its old list. Exceptions are
        /// caught, so IsRefreshing is reset on every path.
        /// </summary>
        private async Task RefreshData()
        {
            try
            {
                IsRefreshing = true;
                if (CurrentAzienda?.IDAzienda != null)
                {
                    var idAzienda = CurrentAzienda.IDAzienda.Value;
                    var viaggiFromApi = await ViaggiAPIService.GetViaggiAdmin(idAzienda.ToString(), DateTime.Today.AddDays(-30));

                    // A trip is kept when it is shared and not yet received, and it is either not
                    // transferred or its StatoCondiviso equals Inviato. A transferred trip with a
                    // null StatoCondiviso hits ?? false and is dropped. The second OrderBy makes
                    // Hour the primary key, and because OrderBy is stable, trips with the same
                    // Hour stay in Date order.
                    var oldAdminViaggioModels = viaggiFromApi
                        .Where(v => v.Condiviso && !v.Ricevuto)
                        .Where(v => !v.Trasferito || (v.StatoCondiviso?.Equals((int) StatoConDiviso.Inviato) ?? false))
                        .Select(vc => buildAdminViaggioModel(vc))
                        .OrderBy(v => v.Date).OrderBy(v => v.Hour)
                        .ToList();

                    ViaggiPending = oldAdminViaggioModels;
                }
            }
            catch (Exception e)
            {
                
            }

            IsRefreshing = false;
        }

        public async Task LoadMezzi()
        {
           var mezzi = await MezziAPIService.GetAllMezziByAzienda(CurrentAzienda.IDAzienda.ToString());
            Mezzi = mezzi;
        }
        
        public async Task LoadClienti()
        {
           var clienti = await ClientiAPIService.GetClientiByIdAzienda(CurrentAzienda.IDAzienda.ToString());
            Clienti = clienti;
        }

        public void LoadAziende()
        {
            // This call is synchronous, and a failed result leaves Aziende empty.
            var result = APIService.GetAziende();

            if (result.success)
            {
                var aziende = JsonConvert.DeserializeObject<List<AziendaModel>>(result.payload
                    .ToString());
                
                Aziende = aziende.ToList();
            }
            else
            {
                Aziende = new List<AziendaModel>();
            }
        }


        /// <summary>
        /// Maps one API trip to a list row, resolving the vehicle, client and collaborating company
        /// names from the loaded lookups; a lookup miss leaves that field at its default text.
        /// </summary>
        AdminViaggioModel buildAdminViaggioModel(ViaggiModel viaggio)
        {
            // Takes the first specific culture whose name ends with the app language, or
            // CurrentCulture when none matches; DateGroupKey uses it with the long date pattern
            // "D".
            var userCultureInfo = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                                      .FirstOrDefault(c => c.Name.EndsWith(Catalog.GetLanguage()))
                                  ?? CultureInfo.CurrentCulture;
            // Defaults to the localized InAssegnazione text and becomes "Marca Targa" only when
            // the trip's vehicle id is found in Mezzi.
            var mezzoString = Catalog.GetValue("InAssegnazione");
            if (viaggio.ID_Mezzo != null)
            {
                var mezzoRaw = Mezzi.FirstOrDefault(m => m.IDMezzo == viaggio.ID_Mezzo.Value);
                if (mezzoRaw != null)
                {
                    mezzoString = mezzoRaw.Marca + " " + mezzoRaw.Targa;
                }
            }
            
            // When the client has a master, the master's name becomes Cliente and the client's own
            // name moves to ClienteSlave. Without a master, ClienteSlave stays empty, which makes
            // ClienteHasMaster false.
            var ragioneSocialeCliente = string.Empty;
            var clienteSlave = string.Empty;
             var infoSelectedCliente = Clienti.FirstOrDefault(c => c.IdCliente.Equals(viaggio.ID_Cliente));
             
             if (infoSelectedCliente != null)
             {
                 ragioneSocialeCliente = infoSelectedCliente.RagioneSociale;

                 if (infoSelectedCliente.IdClienteMaster != null)
                 {
                     ragioneSocialeCliente = infoSelectedCliente.RagioneSocialeMaster;
                     clienteSlave = infoSelectedCliente.RagioneSociale;
                 }
             }
             
             // An ID_Collaboratore with no matching company gives an empty name, which also turns
             // ShowAcquirenteCedenteIcon off.
             var aziendaTitle = Aziende.FirstOrDefault(a => a.IDAzienda.Equals(viaggio.ID_Collaboratore))?.Nome ?? "";

            // CatMezzo puts each character of the category label on its own line and uppercases
            // the result, so a label "Van" becomes V, A, N separated by newlines.
            var adminViaggioModel = new AdminViaggioModel
            {
                Id = viaggio.IDViaggio,
                StartAddress = viaggio.Partenza,
                ArrivalAddress = viaggio.Destinazione,
                Date = viaggio.FormatData,
                Hour = viaggio.FormatOra,
                Mezzo = mezzoString,
                FullName = viaggio.Passeggero,
                PassengersNumber = viaggio.NumeroPersone,
                StatusString = Catalog.GetValue(viaggio.Stato),
                Status = ViaggiStatusHelper.GetStatusViaggioAdmin(viaggio),
                DateGroupKey = viaggio.Data.ToString("D", userCultureInfo),
                ComparerDate = viaggio.Data,
                Avere = viaggio.DareAvere,
                Azienda = "",
                IdAzienda =viaggio.ID_Azienda.ToString(),
                CatMezzo = String.Join(Environment.NewLine, 
                    MezziHelper.GetLabelForCategory(viaggio.CatMezzo, Catalog, false).ToCharArray()).ToUpper()
            };

            // A TD equal to Disposizione gets the disposizione title, and any other value gets the
            // transfer title.
            adminViaggioModel.Tipo = viaggio.TD.Value == (int)ViaggiTipologia.Disposizione
                ? Catalog.GetValue("DisposizioneTitle")
                : Catalog.GetValue("TransferTitle");
            adminViaggioModel.Trasferito = false;
            adminViaggioModel.TrasferitoPending = false;
            adminViaggioModel.Ricevuto = false;
            adminViaggioModel.IconColor = IconColor;
            adminViaggioModel.AcquirenteCedente = aziendaTitle;
            adminViaggioModel.ShowAcquirenteCedenteIcon = !string.IsNullOrWhiteSpace(aziendaTitle);
            adminViaggioModel.Cliente = ragioneSocialeCliente;
            adminViaggioModel.ClienteSlave = clienteSlave;
            adminViaggioModel.ClienteHasMaster = !string.IsNullOrWhiteSpace(clienteSlave);
            adminViaggioModel.MetodoPagamento = viaggio.ModalitaPagamento;
            return adminViaggioModel;
        }
        
        /// <summary>
        /// Fetches the full trip for the stored company, or 1 when none is stored. Only when a trip
        /// comes back is it saved through ViaggioPersistence and the summary page pushed in
        /// RiepilogoAdmin mode; a null result does nothing.
        /// </summary>
        async Task navigateToRiepilogoviaggio(int idViaggio)
        {
            var userAzienda = (UserPersistence.GetStoredAzienda()?.Id ?? 1);
            var viaggio = await ViaggiAPIService.GetViaggio(idViaggio, userAzienda);
            if (viaggio != null)
            {
                ViaggioPersistence.SaveViaggio(viaggio);
                await Navigator.PushAsync(
                    Build.ViewModel<BookingConfermaViewModel>(() => new BookingConfermaViewModel(
                        RiepilogoViaggioMode.RiepilogoAdmin, "", false)), true);
            }
        }
    }
}
