/*
 * A view model for a trip-filter page: it holds the date, text and entity filters the user picks,
 * and on confirm it pops the page and passes them as a FiltriViaggiModel to the callback given to
 * the constructor. Client, vehicle and company lists come from the caller, while the driver list
 * is fetched for the stored company. Appearing subscribes observers that toggle the per-filter
 * icons and the buttons bar, and Disappearing disposes them, so the two calls must pair. Dates go
 * through calendar layers: opening sets visibility flags, OK copies the picked DateTime into the
 * text filter, and cancel only hides the layers.
 */
using Melbetra.Authentication;
using Melbetra.Models;
using Nostromo;
using Nostromo.Interfaces;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using SelectionMode = Melbetra.Models.SelectionMode;

namespace Melbetra.ViewModels
{
    public class FiltriViaggiPageViewModel : BaseViewModel
    {
        #region -- Public properties --

        /// <summary>
        /// The text form of the start date, and the only form sent to the callback. It stays null,
        /// meaning no date filter, until confirmCalendarPicker fills it, and pulisciFiltri sets it
        /// back to null.
        /// </summary>
        private string dateFromText;
        public string DateFromText
        {
            get => dateFromText;
            set => this.RaiseAndSetIfChanged(ref dateFromText, value);
        }

        private string dateToText;
        public string DateToText
        {
            get => dateToText;
            set => this.RaiseAndSetIfChanged(ref dateToText, value);
        }

        private ClientiSearchModel clienteFilter;
        public ClientiSearchModel ClienteFilter
        {
            get => clienteFilter;
            set => this.RaiseAndSetIfChanged(ref clienteFilter, value);
        }

        private string partenzaFilter;
        public string PartenzaFilter
        {
            get => partenzaFilter;
            set => this.RaiseAndSetIfChanged(ref partenzaFilter, value);
        }

        private string destinazioneFilter;
        public string DestinazioneFilter
        {
            get => destinazioneFilter;
            set => this.RaiseAndSetIfChanged(ref destinazioneFilter, value);
        }

        private AutistiModel autistaFilter;
        public AutistiModel AutistaFilter
        {
            get => autistaFilter;
            set => this.RaiseAndSetIfChanged(ref autistaFilter, value);
        }

        private AziendaModel aziendaFilter;
        public AziendaModel AziendaFilter
        {
            get => aziendaFilter;
            set => this.RaiseAndSetIfChanged(ref aziendaFilter, value);
        }

        private MezziModel mezzoFilter;
        public MezziModel MezzoFilter
        {
            get => mezzoFilter;
            set => this.RaiseAndSetIfChanged(ref mezzoFilter, value);
        }

        private string passeggeroFilter;
        public string PasseggeroFilter
        {
            get => passeggeroFilter;
            set => this.RaiseAndSetIfChanged(ref passeggeroFilter, value);
        }

        /// <summary>
        /// The value bound to the start-date calendar. The setter also rebuilds the two header
        /// strings from it, so CurrentCultureInfo should be set before the first assignment, which
        /// the constructor does.
        /// </summary>
        private DateTime dateFrom;
        public DateTime DateFrom
        {
            get => dateFrom;
            set
            {
                // The header texts below are reassigned on every set, even when
                // RaiseAndSetIfChanged found the value unchanged.
                this.RaiseAndSetIfChanged(ref dateFrom, value);
                // "yyyy" gives the four-digit year. "ddd, dd MMMM" gives the abbreviated day name,
                // the two-digit day and the full month name in the chosen culture.
                DateFromHeaderViewYearText = value.ToString("yyyy", CurrentCultureInfo);
                DateFromHeaderViewDateText = value.ToString("ddd, dd MMMM", CurrentCultureInfo);
            }
        }

        private string dateFromHeaderViewYearText;
        public string DateFromHeaderViewYearText
        {
            get => dateFromHeaderViewYearText;
            set => this.RaiseAndSetIfChanged(ref dateFromHeaderViewYearText, value);
        }

        private string dateFromHeaderViewDateText;
        public string DateFromHeaderViewDateText
        {
            get => dateFromHeaderViewDateText;
            set => this.RaiseAndSetIfChanged(ref dateFromHeaderViewDateText, value);
        }

        private DateTime dateTo;
        public DateTime DateTo
        {
            get => dateTo;
            set 
            { 
                this.RaiseAndSetIfChanged(ref dateTo, value);
                DateToHeaderViewYearText = value.ToString("yyyy", CurrentCultureInfo);
                DateToHeaderViewDateText = value.ToString("ddd, dd MMMM", CurrentCultureInfo);
            }
        }

        private string dateToHeaderViewYearText;
        public string DateToHeaderViewYearText
        {
            get => dateToHeaderViewYearText;
            set => this.RaiseAndSetIfChanged(ref dateToHeaderViewYearText, value);
        }

        private string dateToHeaderViewDateText;
        public string DateToHeaderViewDateText
        {
            get => dateToHeaderViewDateText;
            set => this.RaiseAndSetIfChanged(ref dateToHeaderViewDateText, value);
        }

        /// <summary>
        /// A shared backdrop for both calendars. Each open method turns it on, and both close paths
        /// turn it off together with both calendar layers.
        /// </summary>
        private bool isCalendarBackgroundLayerVisible;
        public bool IsCalendarBackgroundLayerVisible
        {
            get => isCalendarBackgroundLayerVisible;
            set => this.RaiseAndSetIfChanged(ref isCalendarBackgroundLayerVisible, value);
        }

        private bool isDateFromCalendarLayerVisible;
        public bool IsDateFromCalendarLayerVisible
        {
            get => isDateFromCalendarLayerVisible;
            set => this.RaiseAndSetIfChanged(ref isDateFromCalendarLayerVisible, value);
        }

        private bool isDateToCalendarLayerVisible;
        public bool IsDateToCalendarLayerVisible
        {
            get => isDateToCalendarLayerVisible;
            set => this.RaiseAndSetIfChanged(ref isDateToCalendarLayerVisible, value);
        }

        /// <summary>
        /// Each Show*FilterIcon flag is true while its filter is null. It is driven by the
        /// subscriptions made in Appearing, so it is updated only while those subscriptions live.
        /// </summary>
        private bool showMezzoFilterIcon;
        public bool ShowMezzoFilterIcon
        {
            get => showMezzoFilterIcon;
            set => this.RaiseAndSetIfChanged(ref showMezzoFilterIcon, value);
        }

        private bool showAutistaFilterIcon;
        public bool ShowAutistaFilterIcon
        {
            get => showAutistaFilterIcon;
            set => this.RaiseAndSetIfChanged(ref showAutistaFilterIcon, value);
        }

        private bool showAziendaFilterIcon;
        public bool ShowAziendaFilterIcon
        {
            get => showAziendaFilterIcon;
            set => this.RaiseAndSetIfChanged(ref showAziendaFilterIcon, value);
        }

        private bool showClienteFilterIcon;
        public bool ShowClienteFilterIcon
        {
            get => showClienteFilterIcon;
            set => this.RaiseAndSetIfChanged(ref showClienteFilterIcon, value);
        }

        /// <summary>
        /// True when at least one of the nine filters is set, as computed by the combined
        /// subscription in Appearing.
        /// </summary>
        private bool showButtons;
        public bool ShowButtons
        {
            get => showButtons;
            set => this.RaiseAndSetIfChanged(ref showButtons, value);
        }

        /// <summary>
        /// The culture used for every date string on this page, chosen in the constructor.
        /// </summary>
        public CultureInfo CurrentCultureInfo { get; set; }

        public ICommand FiltraViaggiCommand { get; set; }

        public ICommand PulisciFiltriCommand { get; set; }

        public ICommand OnAnnullaButtonClickedCommand { get; set; }

        public ICommand OnOkFromButtonClickedCommand { get; set; }

        public ICommand OnOkToButtonClickedCommand { get; set; }
        #endregion

        #region -- Private properties --

        private List<ClientiSearchModel> clienti;
        private List<MezziModel> mezzi;
        private List<AutistiModel> autisti;
        private List<AziendaModel> aziende;
        /// <summary>
        /// The stored company's id as text, or "1" when no company is stored. It is the key for
        /// loading drivers.
        /// </summary>
        private readonly string aziendaId;
        /// <summary>
        /// Receives the chosen filters after the page is popped. When it is null, filtraViaggi only
        /// closes the page.
        /// </summary>
        private readonly Action<FiltriViaggiModel> onFilter;
        /// <summary>
        /// Makes Appearing load drivers on the first appearance only, although the subscriptions
        /// are rebuilt on every appearance.
        /// </summary>
        private bool firstAppear = true;
        /// <summary>
        /// Subscription handles created in Appearing and released in Disappearing. A new Appearing
        /// overwrites them.
        /// </summary>
        private IDisposable aziendaIconToken;
        private IDisposable mezzoIconToken;
        private IDisposable clienteIconToken;
        private IDisposable autistaIconToken;
        private IDisposable buttonsToken;
        #endregion

        #region -- Constructor --

        /// <summary>
        /// The commands wrap private helpers, and the two OK commands share confirmCalendarPicker,
        /// told apart by its flag. The three lists are kept as given and read when the matching
        /// search page opens.
        /// </summary>
        public FiltriViaggiPageViewModel(List<ClientiSearchModel> clienti, List<MezziModel> mezzi, List<AziendaModel> aziende, Action<FiltriViaggiModel> onFilter)
        {
            FiltraViaggiCommand = ReactiveCommand.CreateFromTask(() => filtraViaggi());
            PulisciFiltriCommand = ReactiveCommand.Create(() => pulisciFiltri());
            OnAnnullaButtonClickedCommand = ReactiveCommand.Create(() => closeCalendarPicker());
            OnOkFromButtonClickedCommand = ReactiveCommand.Create(() => confirmCalendarPicker(true));
            OnOkToButtonClickedCommand = ReactiveCommand.Create(() => confirmCalendarPicker(false));

            this.clienti = clienti;
            this.mezzi = mezzi;
            this.aziende = aziende;
            this.onFilter = onFilter;
            var currentAzienda = UserPersistence.GetStoredAzienda();
            this.aziendaId = currentAzienda?.Id.ToString() ?? "1";
            // Takes the first culture, in the order GetCultures returns, whose name ends with the
            // app's language string, and falls back to the thread's current culture when none
            // matches.
            CurrentCultureInfo =  CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(c => c.Name.EndsWith(Catalog.GetLanguage())) ?? CultureInfo.CurrentCulture;
            // Both calendars start at the current moment, but the text filters stay null, so no
            // date filter applies until a picker is confirmed.
            DateTo = DateFrom = DateTime.Now;
        }

        #endregion

        #region -- Overrides --
        /// <summary>
        /// Awaits the driver load before subscribing, so the first appearance finishes only after
        /// the service call returns.
        /// </summary>
        public override async Task Appearing()
        {
            await base.Appearing();
            if (this.firstAppear)
            {
                this.firstAppear = false;
                await this.loadAutisti();
            }

            // WhenAnyValue emits the current value at once, so each icon flag is correct as soon
            // as the page shows, then follows later changes.
            this.aziendaIconToken = this.WhenAnyValue(vm => vm.AziendaFilter)
            .Subscribe(f =>
            {
                this.ShowAziendaFilterIcon = f == null;
            });

            this.mezzoIconToken = this.WhenAnyValue(vm => vm.MezzoFilter)
            .Subscribe(f =>
            {
                this.ShowMezzoFilterIcon = f == null;
            });
            
            this.clienteIconToken = this.WhenAnyValue(vm => vm.ClienteFilter)
            .Subscribe(f =>
            {
                this.ShowClienteFilterIcon = f == null;
            });

            this.autistaIconToken = this.WhenAnyValue(vm => vm.AutistaFilter)
            .Subscribe(f =>
            {
                this.ShowAutistaFilterIcon = f == null;
            });

            // Joins nine boolean streams with CombineLatest. Each stream emits on subscription, so
            // the result emits right away and on every later change. Text filters count only when
            // they hold non-whitespace text; for example, PartenzaFilter set to "  " gives false,
            // and a single non-null AutistaFilter makes ShowButtons true.
            this.buttonsToken = this.WhenAnyValue(vm => vm.DateFromText, (n) => !string.IsNullOrWhiteSpace(n))
            .CombineLatest(
            this.WhenAnyValue(vm => vm.DateToText, (sn) => !string.IsNullOrWhiteSpace(sn)),
            this.WhenAnyValue(vm => vm.ClienteFilter).Select((m) => m != null),
            this.WhenAnyValue(vm => vm.PartenzaFilter, (em) => !string.IsNullOrWhiteSpace(em)),
            this.WhenAnyValue(vm => vm.DestinazioneFilter, (n) => !string.IsNullOrWhiteSpace(n)),
            this.WhenAnyValue(vm => vm.AutistaFilter).Select((m) => m != null),
            this.WhenAnyValue(vm => vm.AziendaFilter).Select((m) => m != null),
            this.WhenAnyValue(vm => vm.MezzoFilter).Select((m) => m != null),
            this.WhenAnyValue(vm => vm.PasseggeroFilter, (n) => !string.IsNullOrWhiteSpace(n)),
            (datefrom, dateto, cliente, partenza, destinazione, autista, azienda, mezzo, passeggero) =>
            {
                return (datefrom, dateto, cliente, partenza, destinazione, autista, azienda, mezzo, passeggero);
            })
            .Select(x => x.datefrom || x.dateto || x.cliente || x.partenza || x.destinazione || x.autista || x.azienda || x.mezzo || x.passeggero)
            .Subscribe(x =>
            {
                this.ShowButtons = x;
            });
        }

        /// <summary>
        /// Disposes every subscription before the base call and clears each handle, so a second
        /// call finds null and skips the Dispose.
        /// </summary>
        public override async Task Disappearing()
        {

            this.aziendaIconToken?.Dispose();
            this.aziendaIconToken = null;
            this.mezzoIconToken?.Dispose();
            this.mezzoIconToken = null;
            this.clienteIconToken?.Dispose();
            this.clienteIconToken = null;
            this.autistaIconToken?.Dispose();
            this.autistaIconToken = null;
            this.buttonsToken?.Dispose();
            this.buttonsToken = null;
            await base.Disappearing();
        }

        #endregion

        #region -- Private Helpers --
        /// <summary>
        /// Hides every calendar layer without touching the text filters. A date picked in the
        /// calendar but not confirmed stays in DateFrom or DateTo and is not sent.
        /// </summary>
        private void closeCalendarPicker()
        {
            IsCalendarBackgroundLayerVisible = false;
            IsDateFromCalendarLayerVisible = false;
            IsDateToCalendarLayerVisible = false;
        }

        /// <summary>
        /// The flag selects which text filter takes the picked date. Both layers are hidden in
        /// either case.
        /// </summary>
        private void confirmCalendarPicker(bool isDateFrom)
        {
            IsCalendarBackgroundLayerVisible = false;
            IsDateFromCalendarLayerVisible = false;
            IsDateToCalendarLayerVisible = false;

            if (isDateFrom)
            {
                // "d" is the short date pattern of the chosen culture. This string, not the
                // DateTime, is what filtraViaggi forwards.
                DateFromText = DateFrom.ToString("d", CurrentCultureInfo);
            }
            else
            {
                DateToText = DateTo.ToString("d", CurrentCultureInfo);
            }
        }

        /// <summary>
        /// Public so the view can open it directly. It does not hide the end-date layer if that
        /// layer is already showing.
        /// </summary>
        public void OpenDateFromCalendarPicker()
        {
            IsCalendarBackgroundLayerVisible = true;
            IsDateFromCalendarLayerVisible = true;
        }

        public void OpenDateToCalendarPicker()
        {
            IsCalendarBackgroundLayerVisible = true;
            IsDateToCalendarLayerVisible = true;
        }

        /// <summary>
        /// The page is popped before the callback runs, so the receiver acts after this page has
        /// left the navigation stack. Dates are passed as formatted text, and entity filters are
        /// passed as the selected model objects.
        /// </summary>
        private async Task filtraViaggi()
        {
            await Navigator.PopAsync(true);
            this.onFilter?.Invoke(new FiltriViaggiModel { DateFrom = DateFromText, DateTo = DateToText, Autista = AutistaFilter, Azienda = AziendaFilter, Cliente = ClienteFilter, Destinazione = DestinazioneFilter, Mezzo = MezzoFilter, Partenza = PartenzaFilter, Passeggero = PasseggeroFilter });
        }

        /// <summary>
        /// Clears exactly the nine filters that feed ShowButtons, so the buttons hide while the
        /// subscriptions are active. DateFrom and DateTo keep their last picked values.
        /// </summary>
        private void pulisciFiltri()
        {
            DateFromText = null;
            DateToText = null;
            DestinazioneFilter = null;
            PartenzaFilter = null;
            PasseggeroFilter = null;
            AutistaFilter = null;
            AziendaFilter = null;
            ClienteFilter = null;
            MezzoFilter = null;
        }

        /// <summary>
        /// Stores whatever the service returns for the current company id; SearchAutista reads this
        /// list and loads it again when it is still missing.
        /// </summary>
        private async Task loadAutisti()
        {
            this.autisti = await AutistiAPIService.GetAllAutistiByAzienda(this.aziendaId);
        }

        /// <summary>
        /// Opens a modal single-selection list over the client list passed to the constructor, with
        /// the display and id properties given by name. The pick comes back through ConfirmCliente.
        /// </summary>
        public async Task SearchCliente()
        {
            await Navigator.PushModalAsync(Build.ViewModel<SearchListPageViewModel>(() => new SearchListPageViewModel(typeof(ClientiSearchModel), Catalog.GetValue("ClientiSearchTitle"), this.clienti.Cast<object>().ToList(), SelectionMode.Single, this.ConfirmCliente, new List<string> { "Descrizione" }, "IdCliente", "Descrizione", true)), true);
        }

        /// <summary>
        /// Takes the first selected item, or null when the selection is empty, which clears the
        /// filter. An item of another type would make the cast throw.
        /// </summary>
        private void ConfirmCliente(List<object> obj)
        {
            this.ClienteFilter = (ClientiSearchModel)obj.FirstOrDefault();
        }

        public async Task SearchMezzo()
        {
            // Same pattern as SearchCliente, over the vehicle list, with property names taken via
            // nameof.
            await Navigator.PushModalAsync(Build.ViewModel<SearchListPageViewModel>(() => new SearchListPageViewModel(typeof(MezziModel), Catalog.GetValue("MezziSearchTitle"), this.mezzi.Cast<object>().ToList(), SelectionMode.Single, this.ConfirmMezzo, new List<string> { nameof(MezziModel.Intestazione) }, nameof(MezziModel.IDMezzo), nameof(MezziModel.Intestazione), true)), true);
        }

        private void ConfirmMezzo(List<object> obj)
        {
            this.MezzoFilter = (MezziModel)obj.FirstOrDefault();
        }

        public async Task SearchAzienda()
        {
            // Same pattern over the company list. The chosen company only filters trips and does
            // not change aziendaId.
            await Navigator.PushModalAsync(Build.ViewModel<SearchListPageViewModel>(() => new SearchListPageViewModel(typeof(AziendaModel), Catalog.GetValue("AziendeSearchTitle"), this.aziende.Cast<object>().ToList(), SelectionMode.Single, this.ConfirmAzienda, new List<string> { nameof(AziendaModel.Nome) }, nameof(AziendaModel.IDAzienda), nameof(AziendaModel.Nome), true)), true);
        }

        private void ConfirmAzienda(List<object> obj)
        {
            this.AziendaFilter = (AziendaModel)obj.FirstOrDefault();
        }

        /// <summary>
        /// Loads drivers here when the list is still null, for example when Appearing has not yet
        /// run.
        /// </summary>
        public async Task SearchAutista()
        {
            if (this.autisti == null)
            {
                await this.loadAutisti();
            }
            await Navigator.PushModalAsync(Build.ViewModel<SearchListPageViewModel>(() => new SearchListPageViewModel(typeof(AutistiModel), Catalog.GetValue("AutistiSearchTitle"), this.autisti.Cast<object>().ToList(), SelectionMode.Single, this.ConfirmAutista, new List<string> { nameof(AutistiModel.Intestazione) }, nameof(AutistiModel.IDAutista), nameof(AutistiModel.Intestazione), true)), true);
        }

        /// <summary>
        /// Like the other confirm handlers, an empty selection sets the driver filter to null.
        /// </summary>
        private void ConfirmAutista(List<object> obj)
        {
            this.AutistaFilter = (AutistiModel)obj.FirstOrDefault();
        }
        #endregion
    }
}
