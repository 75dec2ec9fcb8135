/*
 * Loads trips for the stored aziendaId over the last 180 days, turns each ViaggiModel into an
 * AdminViaggioModel for display, and filters that list locally. Appearing loads Mezzi, Clienti and
 * Aziende once, then calls RefreshData, because buildAdminViaggioModel looks up vehicle, client
 * and collaborator names in those three lists. The raw trips stay in viaggiNonConclusiSource, so
 * cercaViaggi and resetViaggi rebuild the displayed list from it without a new request. Applying
 * any filter criterion turns on ShowResetViaggiButton. The commands open a new home root, the
 * filter page, or a trip summary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using Nostromo;
using Nostromo.Navigation;
using ReactiveUI;

namespace Melbetra.ViewModels;

public class StoricoViaggiAdminPageViewModel : BaseViewModel
{
        /// <summary>
        /// Unfiltered result of the last successful request; each search starts again from it, so
        /// filters from earlier searches never stack.
        /// </summary>
        private IEnumerable<ViaggiModel> viaggiNonConclusiSource;

        private List<AdminViaggioModel> viaggiNonConclusi;

        /// <summary>
        /// Each rebuild assigns a whole new list, which raises the change notification for the
        /// view.
        /// </summary>
        public List<AdminViaggioModel> ViaggiNonConclusi
        {
            get => viaggiNonConclusi;
            set => this.RaiseAndSetIfChanged(ref viaggiNonConclusi, value);
        }

        private bool isRefreshing;

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => this.RaiseAndSetIfChanged(ref isRefreshing, value);
        }

        private bool showResetViaggiButton;

        public bool ShowResetViaggiButton
        {
            get => showResetViaggiButton;
            set => this.RaiseAndSetIfChanged(ref showResetViaggiButton, value);
        }

        /// <summary>
        /// A plain field with no change notification; it is null until the first Appearing sets it.
        /// </summary>
        public List<AziendaModel> Aziende;

        public ICommand NuovoViaggioCommand { get; set; }

        public ICommand RefreshDataCommand { get; set; }

        public ICommand NavigateToRiepilogoViaggioCommand { get; set; }

        public ICommand CercaViaggiCommand { get; set; }

        public ICommand ResetViaggiCommand { get; set; }

        public List<MezziModel> Mezzi { get; private set; }

        public List<ClientiSearchModel> Clienti { get; private set; }

        private string aziendaId;
        /// <summary>
        /// Lets Appearing load data only on the first appearance; later appearances just toggle
        /// IsRefreshing.
        /// </summary>
        private bool firstAppear;

        public StoricoViaggiAdminPageViewModel()
        {
            firstAppear = true;

            NuovoViaggioCommand = ReactiveCommand.CreateFromTask(nuovoViaggio);

            RefreshDataCommand = ReactiveCommand.CreateFromTask(RefreshData);

            // The command parameter is the trip id, passed on to navigateToRiepilogoviaggio.
            NavigateToRiepilogoViaggioCommand = ReactiveCommand.CreateFromTask(async (int itemId) => await navigateToRiepilogoviaggio(itemId));
            
            CercaViaggiCommand = ReactiveCommand.CreateFromTask(cercaViaggi);
            
            ResetViaggiCommand = ReactiveCommand.Create(resetViaggi);
            
            // With no stored azienda the id falls back to "1"; it stays a string and is parsed
            // with int.Parse when a trip is opened.
            aziendaId = UserPersistence.GetStoredAzienda()?.Id.ToString();

            if (String.IsNullOrWhiteSpace(aziendaId))
            {
                aziendaId = "1";
            }
        }

        public override async Task Appearing()
        {
            await base.Appearing();
            IsRefreshing = true;

            if (firstAppear)
            {
                firstAppear = false;

                // Mezzi and Clienti must be set before RefreshData, since buildAdminViaggioModel
                // calls FirstOrDefault on both lists.
                await LoadMezzi();
                await LoadClienti();

                RegistrationResponse response = APIService.GetAziende();
                    
                // If this call fails, Aziende is set to an empty list, so the trip mapping still
                // runs and shows no partner company names.
                if (response.success == true)
                {
                    List<AziendaModel> aziende = JsonConvert.DeserializeObject<List<AziendaModel>>(response.payload.ToString());

                    Aziende = aziende.ToList();
                }
                else
                {
                    Aziende = new List<AziendaModel>();
                }
                    
                // Only this first-time path and RefreshDataCommand fetch trips again.
                await RefreshData();
            }

            IsRefreshing = false;
        }

        private async Task RefreshData()
        {
            IsRefreshing = true;

            try
            {
                // Asks for trips from 180 days before today up to today.
                var viaggiNonConclusi = await ViaggiAPIService.GetViaggiAdmin(aziendaId, DateTime.Today.AddDays(-180), DateTime.Today, true);

                // The source is replaced before mapping, so if the mapping throws, the source is
                // new but the displayed list keeps its old content.
                viaggiNonConclusiSource = viaggiNonConclusi;
                
                // Sorting uses the Date and then Hour values that buildAdminViaggioModel fills
                // from FormatData and FormatOra.
                ViaggiNonConclusi = viaggiNonConclusiSource.Select(vc => buildAdminViaggioModel(vc))
                    .OrderBy(v => v.Date).ThenBy(v => v.Hour).ToList();
            }
            catch (Exception)
            {
            }

            // Runs after the catch too, so the refresh indicator is cleared whether or not the
            // request succeeded.
            IsRefreshing = false;
        }

        public async Task LoadMezzi()
        {
            Mezzi = await MezziAPIService.GetAllMezziByAzienda(aziendaId);
        }

        public async Task LoadClienti()
        {
            Clienti = await ClientiAPIService.GetClientiByIdAzienda(aziendaId);
        }

        private async Task nuovoViaggio()
        {
            // Replaces the navigation root with a HomePageViewModel built with an empty string.
            await Navigator.SetNewRootAsync(Build.ViewModel(() => new HomePageViewModel("")), true);
        }

        private void resetViaggi()
        {
            // Rebuilds from the stored source with no network call, dropping every filter.
            ViaggiNonConclusi = viaggiNonConclusiSource.Select(vc => buildAdminViaggioModel(vc))
                .OrderBy(v => v.Date).ThenBy(v => v.Hour).ToList();

            ShowResetViaggiButton = false;
        }

        private async Task cercaViaggi()
        {
            // The lambda is a callback that the filter page invokes with the chosen filter; it
            // runs against this view model's state.
            await Navigator.PushAsync(Build.ViewModel(() =>
                new FiltriViaggiPageViewModel(Clienti, Mezzi, Aziende, (filter) =>
                    {
                        // Dates are parsed with the first culture, in enumeration order, whose
                        // name ends with the catalog language, else the current culture.
                        CultureInfo culture =
                            CultureInfo.GetCultures(CultureTypes.AllCultures)
                                .FirstOrDefault(c => c.Name.EndsWith(Catalog.GetLanguage()))
                            ?? CultureInfo.CurrentCulture;

                        IsRefreshing = true;

                        // Each set criterion adds another Where, so criteria combine as AND: with
                        // Cliente and Partenza both set, only trips matching both remain.
                        IEnumerable<ViaggiModel> viaggi = viaggiNonConclusiSource;

                        if (filter.Cliente is not null)
                        {
                            viaggi = viaggi.Where(v => v.ID_Cliente.Equals(filter.Cliente.IdCliente));
                            ShowResetViaggiButton = true;
                        }

                        if (filter.Mezzo is not null)
                        {
                            viaggi = viaggi.Where(v => v.ID_Mezzo.Equals(filter.Mezzo.IDMezzo)); 
                            ShowResetViaggiButton = true;
                        }

                        if (filter.Autista is not null)
                        {
                            viaggi = viaggi.Where(v => v.ID_Autista.Equals(filter.Autista.IDAutista)); 
                            ShowResetViaggiButton = true;
                        }

                        if (filter.Azienda is not null)
                        {
                            // Trips without ID_Collaboratore are dropped first, so Equals is only
                            // called on non-null values.
                            viaggi = viaggi.Where(v => v.ID_Collaboratore != null).Where(v => v.ID_Collaboratore.Equals(filter.Azienda.IDAzienda)); 
                            ShowResetViaggiButton = true;
                        }

                        if (!string.IsNullOrWhiteSpace(filter.Partenza))
                        {
                            // Both sides are lowered, so matching ignores case: a Partenza filter
                            // of "rom" keeps a trip starting at "Roma".
                            viaggi = viaggi.Where(v => v.Partenza.ToLower().Contains(filter.Partenza.ToLower())); 
                            ShowResetViaggiButton = true;
                        }

                        if (!string.IsNullOrWhiteSpace(filter.Destinazione))
                        {
                            viaggi = viaggi.Where(v => v.Destinazione.ToLower().Contains(filter.Destinazione.ToLower())); 
                            ShowResetViaggiButton = true;
                        }

                        if (!string.IsNullOrWhiteSpace(filter.Passeggero))
                        {
                            viaggi = viaggi.Where(v => v.Passeggero.ToLower().Contains(filter.Passeggero.ToLower())); 
                            ShowResetViaggiButton = true;
                        }

                        if (!string.IsNullOrWhiteSpace(filter.DateFrom))
                        {
                            // "d" is the culture's short date pattern; text that does not match it
                            // makes ParseExact throw FormatException.
                            DateTime dateFrom = DateTime.ParseExact(filter.DateFrom, "d", culture);
                            viaggi = viaggi.Where(v => v.Data >= dateFrom); 
                            ShowResetViaggiButton = true;
                        }

                        if (!string.IsNullOrWhiteSpace(filter.DateTo))
                        {
                            // The parsed value is midnight, so the bound is the next midnight:
                            // with DateTo on the 5th, a trip at 18:30 on the 5th stays and one on
                            // the 6th is dropped.
                            DateTime dateTo = DateTime.ParseExact(filter.DateTo, "d", culture);
                            // The whole day typed in is included.
                            viaggi = viaggi.Where(v => v.Data < dateTo.AddDays(1));
                            ShowResetViaggiButton = true;
                        }

                        // The Where chain is deferred, so filtering actually runs here, when
                        // Select, OrderBy and ToList enumerate it.
                        ViaggiNonConclusi = viaggi.Select(vc => buildAdminViaggioModel(vc))
                            .OrderBy(v => v.Date).ThenBy(v => v.Hour).ToList();

                        IsRefreshing = false;
                    }
                )
            ), true);
        }

        private AdminViaggioModel buildAdminViaggioModel(ViaggiModel viaggio)
        {
            // This culture formats DateGroupKey with the long date pattern "D".
            CultureInfo culture =
                CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(c =>
                    c.Name.EndsWith(Catalog.GetLanguage())) ?? CultureInfo.CurrentCulture;

            // Used when the trip has no ID_Mezzo or the vehicle is not in Mezzi.
            string nomeMezzo = Catalog.GetValue("InAssegnazione");
            if (viaggio.ID_Mezzo != null)
            {
                MezziModel m = Mezzi.FirstOrDefault(m => m.IDMezzo == viaggio.ID_Mezzo.Value);
                if (m != null)
                    nomeMezzo = (m.Marca) + " " + (m.Targa);
            }

            string clienteName = "";
            string clienteSlaveName = "";
            // A client with a master shows the master's name as Cliente and its own as
            // ClienteSlave; ClienteHasMaster is derived from ClienteSlave.
            ClientiSearchModel c = Clienti.FirstOrDefault(c => c.IdCliente.Equals(viaggio.ID_Cliente));
            if (c != null)
            {
                clienteName = c.RagioneSociale;
                
                if (c.IdClienteMaster != null)
                {
                    clienteName = c.RagioneSocialeMaster;
                    clienteSlaveName = c.RagioneSociale;
                }
            }

            // An empty name when no company matches ID_Collaboratore also turns off
            // ShowAcquirenteCedenteIcon.
            string aziendaCedenteAcquirenteName =
                Aziende.FirstOrDefault(a => a.IDAzienda.Equals(viaggio.ID_Collaboratore))?.Nome ?? "";

            // CatMezzo joins the category label's characters with newlines and uppercases them, so
            // "Van" becomes V, A, N on three lines.
            AdminViaggioModel viaggioEvidenza = new()
            {
                Id = viaggio.IDViaggio,
                StartAddress = viaggio.Partenza,
                ArrivalAddress = viaggio.Destinazione,
                Date = viaggio.FormatData,
                Hour = viaggio.FormatOra,
                Mezzo = nomeMezzo,
                FullName = viaggio.Passeggero,
                PassengersNumber = viaggio.NumeroPersone,
                StatusString = Catalog.GetValue(viaggio.Stato),
                Status = ViaggiStatusHelper.GetStatusViaggioAdmin(viaggio),
                DateGroupKey = viaggio.Data.ToString("D", culture),
                ComparerDate = viaggio.Data,
                Avere = viaggio.DareAvere,
                Azienda = "",
                IdAzienda = viaggio.ID_Azienda.ToString(),
                CatMezzo = String.Join(Environment.NewLine, MezziHelper.GetLabelForCategory(viaggio.CatMezzo, Catalog, false).ToCharArray()).ToUpper()
            };

            // A TD of 2 selects the DisposizioneTitle text; every other value selects
            // TransferTitle.
            viaggioEvidenza.Tipo = viaggio.TD.Value == 2 ? Catalog.GetValue("DisposizioneTitle") : Catalog.GetValue("TransferTitle");

            viaggioEvidenza.Trasferito = viaggio.Trasferito;
            // Pending only for a shared trip not yet received, and then only if it is not
            // transferred or StatoCondiviso is 2; a shared, received trip is never pending.
            viaggioEvidenza.TrasferitoPending = viaggio is { Condiviso: true, Ricevuto: false }
                && (!viaggio.Trasferito || viaggio.StatoCondiviso == 2);
            viaggioEvidenza.Ricevuto = viaggio.Ricevuto;
            viaggioEvidenza.IconColor = IconColor;
            viaggioEvidenza.AcquirenteCedente = aziendaCedenteAcquirenteName;
            viaggioEvidenza.ShowAcquirenteCedenteIcon = !string.IsNullOrWhiteSpace(aziendaCedenteAcquirenteName);
            viaggioEvidenza.Cliente = clienteName;
            viaggioEvidenza.ClienteSlave = clienteSlaveName;
            viaggioEvidenza.ClienteHasMaster = !string.IsNullOrWhiteSpace(clienteSlaveName);
            viaggioEvidenza.MetodoPagamento = viaggio.ModalitaPagamento;

            return viaggioEvidenza;
        }

        private async Task navigateToRiepilogoviaggio(int idViaggio)              
        {
            // The trip is saved to ViaggioPersistence before the summary page is pushed; a null
            // result leaves the user on this page.
            var viaggio = await ViaggiAPIService.GetViaggio(idViaggio, int.Parse(aziendaId));
            if (viaggio != null)
            {
                ViaggioPersistence.SaveViaggio(viaggio);
                await Navigator.PushAsync(Build.ViewModel(() => new BookingConfermaViewModel(RiepilogoViaggioMode.RiepilogoAdmin, "", true)), true);
            }
        }
}
