/*
 * Runs the home screen for users holding the autista grant, the admin grant or neither (cliente).
 * The constructor picks the role from the stored user's grants and the persisted last home, then
 * builds that role's menu and commands. Appearing loads data in a fixed order: feature tiles, the
 * azienda list, trip lists or client configuration, azienda details, notification registration and
 * a location fix, with firstAppear limiting the one-time steps to the first appearance. Trip data
 * from the trips API is mapped into display rows, and the admin lists also raise warning toasts.
 * Menu taps go through GoToMenuItemVm, and Logout clears persisted state before replacing the root
 * page.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using DynamicData.Binding;
using Melbetra.Authentication;
using Melbetra.Helpers;
using Melbetra.Interfaces;
using Melbetra.Models;
using RalneTra.Models;
using Newtonsoft.Json;
using Nostromo;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melbetra.ViewModels
{
    /// <summary>
    /// Each bindable property below keeps its value in a private field and notifies the view
    /// through RaiseAndSetIfChanged, which raises the change only when the new value differs from
    /// the stored one.
    /// </summary>
    public class HomePageViewModel : BaseViewModel
    {
        private bool menuIsPresented;
        private string transferImage;
        private string disposizioneImage;
        private string thirdLineTitle;
        private string userNameSurname;
        private string ragioneSociale;
        private bool viaggiConclusiSelected;
        private List<StoricoViaggioModel> viaggiConclusi;
        private List<StoricoViaggioModel> viaggiNonConclusi;
        private List<AdminViaggioModel> viaggiNonConclusiAdmin;
        private List<AdminViaggioModel> viaggiDaAccettareAdmin;
        private List<AziendaModel> aziende;
        private bool isAutista;
        private bool isAdmin;
        private bool isCliente;
        private bool isRefreshing;
        private bool isAdminViaggiRefreshing;
        private string rilevazionePresenzeButtonText;
        private string rilevazionePresenzeIconSource;
        private bool noteFineGiornataVisible;
        private string noteFineGiornata;
        private List<Feature> features;
        private bool hasFeatures;
        private List<HomePageMenuItem> menuItems;
        private string aziendaLogoPath;
        private string aziendaName;
        private bool showAziendaLogo;
        private bool showAziendaName;
        private bool flyingBlueBannerVisible;
        /// <summary>
        /// Both switch flags are set only by the menu builders, and only for a user who holds both
        /// the autista and admin grants; they tell the view which home the switch entry leads to.
        /// </summary>
        private bool canSwitchToAdmin = false;
        private bool canSwitchToAutista = false;
        /// <summary>
        /// True makes the admin home show only trips awaiting acceptance; RefreshViaggiAdmin turns
        /// it on whenever such trips exist, and the toggle command flips it by hand.
        /// </summary>
        private bool viaggiDaAccettareSelected = false;
        private bool showPromoButton;
        private bool showHelper = false;
        /// <summary>
        /// Driver record fetched in Appearing while the photo reminder is still pending; the
        /// reminder reads its five document photo fields.
        /// </summary>
        private AutistiModel autistaSelf;
        /// <summary>
        /// Snapshot of the stored user, read in the constructor and re-read by RefreshCliente after
        /// session validation; role checks, display names and API ids all come from it.
        /// </summary>
        private Registration CurrentUser;
        /// <summary>
        /// One-shot message from the constructor argument, shown as a toast on a non-autista
        /// appearance and then emptied so later appearances don't repeat it.
        /// </summary>
        private string successToastText;
        private string selectedValuta;
        /// <summary>
        /// Backing field of IsCurrencyChoosed; writing the field directly skips the change
        /// notification that the property setter raises.
        /// </summary>
        public bool isCurrencyChoosed = false;
        /// <summary>
        /// Terms page opened from the menu; the constructor picks the Italian or English page from
        /// the catalog language.
        /// </summary>
        private string terminiCondizioniUrl;
        /// <summary>
        /// Holds the subscription created in Appearing that saves each currency picked in the
        /// picker.
        /// </summary>
        private IDisposable token;

        /// <summary>
        /// True until the first Appearing reaches its one-time branch; the azienda list, azienda
        /// details, analytics event and notification registration happen only while it is true.
        /// </summary>
        private bool firstAppear = true;
        /// <summary>
        /// Set while a location fix is in progress; the first-appearance request and
        /// RilevamentoPosizione skip their own request when it is already set, so two fixes don't
        /// run at once.
        /// </summary>
        private bool preventPermissionRequest = false;

        public bool MenuIsPresented
        {
            get => menuIsPresented;
            set => this.RaiseAndSetIfChanged(ref menuIsPresented, value);
        }

        public string TransferImage
        {
            get => transferImage;
            set => this.RaiseAndSetIfChanged(ref transferImage, value);
        }

        public string DisposizioneImage
        {
            get => disposizioneImage;
            set => this.RaiseAndSetIfChanged(ref disposizioneImage, value);
        }

        public string ThirdLineTitle
        {
            get => thirdLineTitle;
            set => this.RaiseAndSetIfChanged(ref thirdLineTitle, value);
        }

        public string UserNameSurname
        {
            get => userNameSurname;
            set => this.RaiseAndSetIfChanged(ref userNameSurname, value);
        }

        public string RagioneSociale
        {
            get => ragioneSociale;
            set => this.RaiseAndSetIfChanged(ref ragioneSociale, value);
        }

        public bool ViaggiConclusiSelected
        {
            get => viaggiConclusiSelected;
            set => this.RaiseAndSetIfChanged(ref viaggiConclusiSelected, value);
        }

        public List<StoricoViaggioModel> ViaggiConclusi
        {
            get => viaggiConclusi;
            set => this.RaiseAndSetIfChanged(ref viaggiConclusi, value);
        }

        public List<StoricoViaggioModel> ViaggiNonConclusi
        {
            get => viaggiNonConclusi;
            set => this.RaiseAndSetIfChanged(ref viaggiNonConclusi, value);
        }

        public List<AdminViaggioModel> ViaggiNonConclusiAdmin
        {
            get => viaggiNonConclusiAdmin;
            set => this.RaiseAndSetIfChanged(ref viaggiNonConclusiAdmin, value);
        }

        public List<AdminViaggioModel> ViaggiDaAccettareAdmin
        {
            get => viaggiDaAccettareAdmin;
            set => this.RaiseAndSetIfChanged(ref viaggiDaAccettareAdmin, value);
        }

        public List<AziendaModel> Aziende
        {
            get => aziende;
            set => this.RaiseAndSetIfChanged(ref aziende, value);
        }

        /// <summary>
        /// After the constructor at most one of IsAutista and IsAdmin is true, and IsCliente is
        /// true only when neither grant is present; switchAutistaAdminMode flips the first two
        /// together and keeps that rule.
        /// </summary>
        public bool IsAutista
        {
            get => isAutista;
            set => this.RaiseAndSetIfChanged(ref isAutista, value);
        }

        public bool IsAdmin
        {
            get => isAdmin;
            set => this.RaiseAndSetIfChanged(ref isAdmin, value);
        }

        public bool IsCliente
        {
            get => isCliente;
            set => this.RaiseAndSetIfChanged(ref isCliente, value);
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => this.RaiseAndSetIfChanged(ref isRefreshing, value);
        }

        public bool IsAdminViaggiRefreshing
        {
            get => isAdminViaggiRefreshing;
            set => this.RaiseAndSetIfChanged(ref isAdminViaggiRefreshing, value);
        }

        public string RilevazionePresenzeButtonText
        {
            get => rilevazionePresenzeButtonText;
            set => this.RaiseAndSetIfChanged(ref rilevazionePresenzeButtonText, value);
        }

        public string RilevazionePresenzeIconSource
        {
            get => rilevazionePresenzeIconSource;
            set => this.RaiseAndSetIfChanged(ref rilevazionePresenzeIconSource, value);
        }

        public bool NoteFineGiornataVisible
        {
            get => noteFineGiornataVisible;
            set => this.RaiseAndSetIfChanged(ref noteFineGiornataVisible, value);
        }

        public string NoteFineGiornata
        {
            get => noteFineGiornata;
            set => this.RaiseAndSetIfChanged(ref noteFineGiornata, value);
        }

        /// <summary>
        /// Built in Appearing from the two fixed tiles plus the azienda's features; HasFeatures is
        /// derived from its count right after.
        /// </summary>
        public List<Feature> Features
        {
            get => features;
            set => this.RaiseAndSetIfChanged(ref features, value);
        }

        public bool HasFeatures
        {
            get => hasFeatures;
            set => this.RaiseAndSetIfChanged(ref hasFeatures, value);
        }

        /// <summary>
        /// Replaced on role switch and by RefreshCliente; the builders that produce it also set
        /// CanSwitchToAdmin and CanSwitchToAutista as a side effect.
        /// </summary>
        public List<HomePageMenuItem> MenuItems
        {
            get => menuItems;
            set => this.RaiseAndSetIfChanged(ref menuItems, value);
        }

        public string AziendaLogoPath
        {
            get => aziendaLogoPath;
            set => this.RaiseAndSetIfChanged(ref aziendaLogoPath, value);
        }

        public string AziendaName
        {
            get => aziendaName;
            set => this.RaiseAndSetIfChanged(ref aziendaName, value);
        }

        public bool ShowAziendaLogo
        {
            get => showAziendaLogo;
            set => this.RaiseAndSetIfChanged(ref showAziendaLogo, value);
        }

        public bool ShowAziendaName
        {
            get => showAziendaName;
            set => this.RaiseAndSetIfChanged(ref showAziendaName, value);
        }

        public bool FlyingBlueBannerVisible
        {
            get => flyingBlueBannerVisible;
            set => this.RaiseAndSetIfChanged(ref flyingBlueBannerVisible, value);
        }

        public bool CanSwitchToAdmin
        {
            get => canSwitchToAdmin;
            set => this.RaiseAndSetIfChanged(ref canSwitchToAdmin, value);
        }

        public bool CanSwitchToAutista
        {
            get => canSwitchToAutista;
            set => this.RaiseAndSetIfChanged(ref canSwitchToAutista, value);
        }

        public bool ViaggiDaAccettareSelected
        {
            get => viaggiDaAccettareSelected;
            set => this.RaiseAndSetIfChanged(ref viaggiDaAccettareSelected, value);
        }

        public bool ShowPromoButton
        {
            get => showPromoButton;
            set => this.RaiseAndSetIfChanged(ref showPromoButton, value);
        }

        public bool ShowHelper
        {
            get => showHelper;
            set => this.RaiseAndSetIfChanged(ref showHelper, value);
        }

        public AutistiModel AutistaSelf
        {
            get => autistaSelf;
            set => this.RaiseAndSetIfChanged(ref autistaSelf, value);
        }

        /// <summary>
        /// All the commands below are assigned in the constructor and bound by the view.
        /// </summary>
        public ICommand OpenCloseMenuCommand { get; set; }
        public ICommand LogoutCommand { get; set; }
        public ICommand BookTransferCommand { get; set; }
        public ICommand BookDisposizioneCommand { get; set; }
        public ICommand BookNSCCommand { get; set; }
        public ICommand BookCarPoolingCommand { get; set; }
        public ICommand BookTourCommand { get; set; }
        public ICommand SelectViaggiConclusiCommand { get; set; }
        public ICommand SelectViaggiNonConclusiCommand { get; set; }
        public ICommand RilevazionePresenzeCommand { get; set; }
        public ICommand CancelFineGiornata { get; set; }
        public ICommand RefreshViaggi { get; set; }
        public ICommand RefreshClienteCommand { get; set; }
        public ICommand RefreshAdminViaggiCommand { get; set; }
        public ICommand TapFabCommand { get; set; }
        public ICommand TapLogoAdminCommand { get; set; }
        public ICommand NavigateToRiepilogoViaggioCommand { get; set; }
        public ICommand NuovoViaggioAdminCommand { get; set; }
        public ICommand SwitchAutistaAdminCommand { get; set; }
        public ICommand GoToMarketplaceCommand { get; set; }
        public ICommand ViaggiTuttiDaAccettareCommand { get; set; }
        /// <summary>
        /// Copied from Globals once at construction; later changes to the global flag, such as in
        /// Logout, are not reflected here.
        /// </summary>
        public bool IsStaging { get; set; }
        public bool ShowLogoPowered { get; set; } = false;

        public string SelectedValuta
        {
            get => selectedValuta;
            set => this.RaiseAndSetIfChanged(ref selectedValuta, value);
        }
        /// <summary>
        /// Picker entries, filled by the constructor only when no currency has been chosen yet and
        /// null otherwise; Appearing reads it only under that same condition.
        /// </summary>
        public List<string> Valute { get; set; }
        public bool IsCurrencyChoosed
        {
            get => isCurrencyChoosed;
            set => this.RaiseAndSetIfChanged(ref isCurrencyChoosed, value);
        }

        public ICommand CloseCurrencyPickerCommand { get; set; }
        /// <summary>
        /// successToastText, when not blank, is shown once as a toast the first time the home
        /// appears for a non-autista role.
        /// </summary>
        public HomePageViewModel(string successToastText = "")
        {
            OpenCloseMenuCommand = ReactiveCommand.Create(() => MenuIsPresented = !MenuIsPresented);
            LogoutCommand = ReactiveCommand.CreateFromTask(Logout);
            BookTransferCommand = ReactiveCommand.CreateFromTask(() => NavigateToBooking(BookingMode.Transfer));
            BookDisposizioneCommand = ReactiveCommand.CreateFromTask(() => NavigateToBooking(BookingMode.Disposizione));
            BookTourCommand = ReactiveCommand.CreateFromTask(NavigateToTour);
            BookNSCCommand = ReactiveCommand.CreateFromTask(() => NavigateToBooking(BookingMode.CarRental));
            BookCarPoolingCommand = ReactiveCommand.CreateFromTask(NavigateToCarPooling);
            RefreshViaggi = ReactiveCommand.CreateFromTask(RefreshAllViaggi);
            RefreshClienteCommand = ReactiveCommand.CreateFromTask(RefreshCliente);
            // Admin pull-to-refresh wraps the reload in a loader; RefreshViaggiAdmin clears the
            // refresh indicator itself.
            RefreshAdminViaggiCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                using (UserDialogs.Instance.Loading(""))
                {
                    await RefreshViaggiAdmin(true);
                }
            });
            TapFabCommand = ReactiveCommand.CreateFromTask(openInfoQR);
            TapLogoAdminCommand = ReactiveCommand.CreateFromTask(TapLogoAdmin);
            // The tapped row passes its trip id as the command parameter.
            NavigateToRiepilogoViaggioCommand = ReactiveCommand.CreateFromTask<int>((itemId) => navigateToRiepilogoviaggio(itemId));
            NuovoViaggioAdminCommand = ReactiveCommand.CreateFromTask(nuovoViaggioAdmin);
            SwitchAutistaAdminCommand = ReactiveCommand.CreateFromTask(switchAutistaAdminMode);
            GoToMarketplaceCommand = ReactiveCommand.CreateFromTask(goToMarketplace);
            ViaggiTuttiDaAccettareCommand = ReactiveCommand.Create(switchViaggiTuttiDaAccettare);

            // The stored user must exist: its name, grants and company records are read below
            // without null checks.
            CurrentUser = UserPersistence.GetStoredUser();

            UserNameSurname = CurrentUser.name + " " + CurrentUser.surname;

            IsStaging = Globals.IsStaging;

            FlyingBlueBannerVisible = false;

            // IsAdmin excludes autista, so a user holding both grants starts as autista unless the
            // persisted last home changes it below.
            IsAutista = CurrentUser.lrm.Grants.Contains("autista");
            IsAdmin = CurrentUser.lrm.Grants.Contains("admin") && !IsAutista;
            IsCliente = !IsAutista && !IsAdmin;

            ShowHelper = false;

            // For users holding both grants, the last home they viewed decides the starting role.
            // On the very first run (Default) the default chosen above, autista, is stored so later
            // launches have a value to read.
            if (CurrentUser.lrm.Grants.Contains("autista") && CurrentUser.lrm.Grants.Contains("admin"))
            {
                // HomeAdmin and HomeAutista override the default role; a stored value other than
                // these three leaves the role as computed.
                var lastHomeVisualized = ConfigurationPersistence.GetLastHomeVisualized();
                if (lastHomeVisualized == HomeType.HomeAdmin)
                {
                    IsAutista = false;
                    IsAdmin = true;
                }
                else if (lastHomeVisualized == HomeType.HomeAutista)
                {
                    IsAutista = true;
                    IsAdmin = false;
                }
                else if (lastHomeVisualized == HomeType.Default)
                {
                    ConfigurationPersistence.SaveLastHomeVisualized(IsAdmin ? HomeType.HomeAdmin : HomeType.HomeAutista);
                }
            }

            // The helper follows the final role: shown for admin, hidden for autista and cliente.
            ShowHelper = IsAdmin;

            IsAdminViaggiRefreshing = false;


            // For company users the displayed company name comes from the first master entry when
            // one exists, otherwise from the autista record for drivers, otherwise from the
            // cliente record.
            if (CurrentUser.iscompany)
            {
                string ragSocClienteOAutista = string.Empty;
                if (CurrentUser.userInfo?.Master?.Any() == true)
                {
                    ragSocClienteOAutista = CurrentUser.userInfo.Master.First().RagioneSociale;
                }
                else if (IsAutista)
                {
                    ragSocClienteOAutista = CurrentUser.autista.RagioneSociale;
                }
                else
                {
                    ragSocClienteOAutista = CurrentUser.cliente.RagioneSociale;
                }
                // A company name identical to "name surname" is not shown again; any other name is
                // stored with a trailing line break, and non-company users keep RagioneSociale
                // null here.
                if (!ragSocClienteOAutista.Equals(UserNameSurname))
                {
                    RagioneSociale = ragSocClienteOAutista + Environment.NewLine;
                }
            }

            // Both tab commands refresh the attendance button text from the stored rilevazione
            // before switching: none stored reads as the start-of-day text, one stored as the
            // end-of-day text.
            SelectViaggiConclusiCommand = ReactiveCommand.Create(() =>
            {
                RilevamentiPresenzeModel rilevazione = RilevazionePresenzePersistence.GetStoredRilevazione();
                RilevazionePresenzeButtonText = rilevazione == null ? Catalog.GetValue("InizioGiornataButtonText") : Catalog.GetValue("FineGiornataButtonText");

                ViaggiConclusiSelected = true;
            });

            SelectViaggiNonConclusiCommand = ReactiveCommand.Create(() =>
            {
                RilevamentiPresenzeModel rilevazione = RilevazionePresenzePersistence.GetStoredRilevazione();
                RilevazionePresenzeButtonText = rilevazione == null ? Catalog.GetValue("InizioGiornataButtonText") : Catalog.GetValue("FineGiornataButtonText");

                ViaggiConclusiSelected = false;
            });

            // The home opens on the tab of trips not yet concluded.
            ViaggiConclusiSelected = false;

            if (IsAutista)
            {
                ThirdLineTitle = Catalog.GetValue("HomePageThirdLineTitleAutista");
            }
            else
            {
                ThirdLineTitle = Catalog.GetValue("HomePageThirdLineTitle");
            }

            // The menu mirrors the final role; building it also sets the switch flags for users
            // with both grants.
            MenuItems = IsAutista ? buildMenuForAutista() : IsAdmin ? buildMenuForAdmin() : buildMenuForCliente();

            RilevazionePresenzeCommand = ReactiveCommand.CreateFromTask(inizioFineGiornata);

            CancelFineGiornata = ReactiveCommand.Create(() => NoteFineGiornataVisible = false);

            TransferImage = "arrows_icon.svg";
            DisposizioneImage = "hourglass_icon.svg";

            this.successToastText = successToastText;            

            // Both admin lists start empty, so the filters and toast checks in RefreshViaggiAdmin
            // have a list to read even when the first fetch fails.
            ViaggiNonConclusiAdmin = new List<AdminViaggioModel>();

            ViaggiDaAccettareAdmin = new List<AdminViaggioModel>();

            ShowPromoButton = false;

            // Admins start filling the marketplace cache in the background as soon as the view
            // model is built.
            if (IsAdmin)
            {
                UpdateMarketplaceCache();
            }

            ShowLogoPowered = false;

            IsCurrencyChoosed = SettingsPersistence.CheckCurrencyChoosed();

            if (!IsCurrencyChoosed)
            {
                // Each entry is the currency symbol, a dash and the enum name; the Appearing
                // subscription splits on the dash to get the name back, so the two must keep this
                // layout.
                Valute = Enum.GetValues(typeof(ValuteListini)).OfType<ValuteListini>().Select(v => $"{CurrencyHelper.GetCurrencySymbol(v)} - {v}").ToList();
            }

            // Closing the picker sets only the in-memory flag.
            CloseCurrencyPickerCommand = ReactiveCommand.Create(() => IsCurrencyChoosed = true);

            terminiCondizioniUrl = "https://storage.example/appdata/termini_condizioni/en_terms_conditions.html";

            // ToLower makes the language match case-insensitive, so "IT" also selects the Italian
            // page; any other language keeps the English one.
            if (Catalog.GetLanguage().ToLower().Equals("it"))
            {
                terminiCondizioniUrl = "https://storage.example/appdata/termini_condizioni/it_terms_conditions.html";
            }

        }

        #region Appearing

        /// <summary>
        /// Runs on every appearance: features, autista trips, the location fix, client or admin
        /// refresh and the logo choice repeat each time, while the firstAppear branch runs once.
        /// The loader covers the data loading and is closed in finally before the currency picker
        /// and photo reminder run, since those can open their own dialogs.
        /// </summary>
        public override async Task Appearing()
        {
            await base.Appearing();

            IDisposable loader = null;

            try
            {
                loader = UserDialogs.Instance.Loading("");

                await Task.Delay(500);

                // Features has to be rebuilt before initFeaturesCommand attaches commands to it
                // and before HasFeatures counts it.
                initFeaturesAsync();

                // Feature types outside the five handled cases keep whatever command they already
                // carry.
                initFeaturesCommand();

                HasFeatures = Features.Count > 0;

                if (firstAppear)
                {
                    // The azienda list is loaded before appearingAutista because
                    // buildStoricoViaggioModel looks azienda names up in it; a failed call leaves
                    // Aziende null and those names empty.
                    RegistrationResponse httpResponseMessage = APIService.GetAziende();

                    if (httpResponseMessage.success)
                    {
                        List<AziendaModel> response = JsonConvert.DeserializeObject<List<AziendaModel>>(httpResponseMessage.payload.ToString());

                        Aziende = response.ToList();
                    }
                }

                // Autista trips reload on every appearance; the other roles only get the pending
                // toast here.
                if (IsAutista)
                {
                    await appearingAutista(loader);
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(successToastText))
                    {
                        UserDialogs.Instance.Toast(new ToastConfig(successToastText));

                        successToastText = string.Empty;
                    }
                }

                if (firstAppear)
                {
                    firstAppear = false;

                    FirebaseTrackerService.SendEvent("HomePage");

                    // The stored azienda's details become CurrentAzienda, which
                    // RefreshViaggiAdmin, the logo choice, the photo reminder, ContactUs,
                    // nuovoViaggioAdmin and the driver map all read; if the call fails
                    // CurrentAzienda keeps its previous value.
                    if(UserPersistence.GetStoredAzienda() != null)
                    {
                        var current = UserPersistence.GetStoredAzienda();
                        var aziendaRes = await ViaggiAPIService.GetAziendaInfo(current.Id.ToString());
                        if (aziendaRes.success)
                        {
                            CurrentAzienda = JsonConvert.DeserializeObject<RalneTra.Models.Azienda>(aziendaRes.payload.ToString());
                        }
                    }

                    // First-run work by role: clients refresh their configuration, autista users
                    // register for notifications, and admins load trips before registering.
                    if (!IsAutista && !IsAdmin)
                    {
                        await RefreshCliente();
                    }
                    else if (IsAutista)
                    {
                        await RegisterDeviceForNotification();
                    }
                    else if (IsAdmin)
                    {
                        await RefreshViaggiAdmin(false);

                        await RegisterDeviceForNotification();
                    }

                    // Location permission is requested before the fix below is attempted.
                    await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                    if (!preventPermissionRequest)
                    {
                        try
                        {
                            preventPermissionRequest = true;

                            var request = new GeolocationRequest
                            {
                                Timeout = TimeSpan.FromSeconds(1)
                            };
                            Xamarin.Essentials.Location loc = await Geolocation.GetLocationAsync(request);

                            // The fix is cached in Globals so RilevamentoPosizione can reuse it
                            // instead of asking again.
                            Globals.UserLastLocation = loc;

                            preventPermissionRequest = false;
                        }
                        catch (FeatureNotEnabledException) { preventPermissionRequest = false; }
                    }
                }
                else
                {
                    // Later appearances request a new fix without checking the guard, then refresh
                    // client data (a no-op unless the user is a cliente) and, for admins, trips.
                    try
                    {
                        preventPermissionRequest = true;

                        var request = new GeolocationRequest
                        {
                            Timeout = TimeSpan.FromSeconds(1)
                        };
                        Xamarin.Essentials.Location loc = await Geolocation.GetLocationAsync(request);

                        Globals.UserLastLocation = loc;

                        preventPermissionRequest = false;
                    }
                    catch (FeatureNotEnabledException) { preventPermissionRequest = false; }

                    await RefreshCliente();

                    if (IsAdmin)
                    {
                        await RefreshViaggiAdmin(false);
                    }
                }

                // The free logo is shown when the azienda isn't premium (or isn't loaded) and the
                // user's grants contain admin or can't be read; otherwise the stored azienda's own
                // logo is used, or its company name when the logo is blank or a placeholder.
                if (CurrentAzienda?.Premium != true && CurrentUser?.lrm?.Grants?.Contains("admin") != false)
                {
                    AziendaLogoPath = "logo_limo_free.png";
                    ShowAziendaLogo = true;
                }
                else
                {
                    var currentAzienda = UserPersistence.GetStoredAzienda();
                    // The placeholder check ignores case: a logo path containing "Placeholder" or
                    // "PLACEHOLDER" also counts as no logo.
                    var hasLogo = !string.IsNullOrWhiteSpace(currentAzienda.Logo) && !currentAzienda.Logo.ToLower().Contains("placeholder");

                    ShowAziendaName = !hasLogo;
                    ShowAziendaLogo = hasLogo;

                    if (hasLogo)
                    {
                        AziendaLogoPath = currentAzienda.Logo;
                    }
                    else
                    {
                        AziendaName = currentAzienda.RagioneSociale;
                    }
                }

                // The driver record is fetched only while the photo reminder is still pending; it
                // is assigned to the field, so the view gets no change notification for it.
                if (!ConfigurationPersistence.IsPhotoReminderVisualized() && IsAutista)
                {
                    int idAzienda = int.Parse(UserPersistence.GetStoredUser().idazienda);
                    int idAutista = UserPersistence.GetStoredUser().autista.IDAutista;

                    autistaSelf = await AutistiAPIService.GetAutistaById(idAutista.ToString());
                }

            }
            catch (Exception)
            {
                loader?.Dispose();
            }
            finally
            { 
                loader?.Dispose(); 
            }

            // Preselects the picker entry whose text contains the stored currency's name.
            // WhenAnyValue emits the current value as soon as it is subscribed, so the preselected
            // value is saved at once, and every later pick is saved through the same handler.
            if (!IsCurrencyChoosed)
            {
                var valuta = SettingsPersistence.GetCurrency();

                SelectedValuta = Valute.FirstOrDefault(v => v.Contains(valuta.ToString()));

                token = this.WhenAnyValue(vm => vm.SelectedValuta).Subscribe((currency) =>
                {
                    // An entry shaped "sym - CODE" splits into "sym " and " CODE"; the last part,
                    // trimmed to "CODE", is turned back into the enum value and saved.
                    string[] split = currency.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);

                    if (!string.IsNullOrWhiteSpace(split.Last()))
                    {
                        var v = CurrencyHelper.GetValutaFromString(split.Last().Trim());
                        SettingsPersistence.SaveCurrency(v);
                    }                    
                });
            }

            //Controllo visualizzazione reminder per fotografie nel caso non siano state caricate
            if (!ConfigurationPersistence.IsPhotoReminderVisualized() && CurrentAzienda != null && (!IsAutista || autistaSelf != null))
            {
                // Vehicles are fetched whenever this check is reached, but only admins look at
                // them: an admin is reminded when any vehicle lacks a photo, an autista when any
                // of the five personal photo fields is blank, and a cliente never.
                var mezzi = await MezziAPIService.GetAllMezziByAzienda(CurrentAzienda.IDAzienda.ToString());
                var text = IsAutista ? Catalog.GetValue("ReminderPhotoAutista") : IsAdmin ? Catalog.GetValue("ReminderPhotoAdmin") : "";
                //Controllo non ci siano fotografie nei dati
                if ((IsAutista && (string.IsNullOrWhiteSpace(autistaSelf.FotoAutista) || string.IsNullOrWhiteSpace(autistaSelf.FotoCQC) || string.IsNullOrWhiteSpace(autistaSelf.FotoIscrizioneRuolo)
                || string.IsNullOrWhiteSpace(autistaSelf.FotoKB) || string.IsNullOrWhiteSpace(autistaSelf.FotoPatente))) || (IsAdmin && mezzi.Any(m => string.IsNullOrWhiteSpace(m.FotoMezzo))))
                {
                    //Visualizzare non più l'alert al prossimo avvio
                    await UserDialogs.Instance.AlertAsync(text);
                    // When nothing is missing the flag stays unset, so the check runs again on the
                    // next appearance.
                    ConfigurationPersistence.SetPhotoReminderVisualized(true);
                }
            }
        }

        /// <summary>
        /// Loads the autista's concluded trips newest first and open trips oldest first, updates
        /// the attendance button, then records the current position. A failed trip fetch closes the
        /// loader early but still continues to the button and position steps.
        /// </summary>
        private async Task appearingAutista(IDisposable loader)
        {
            try
            {
                var viaggiConclusiAutista = await ViaggiAPIService.GetViaggiConclusiAutista(CurrentUser.autista.IDAutista);

                ViaggiConclusi = viaggiConclusiAutista.OrderByDescending(viaggio => viaggio.Data).Select(vc => buildStoricoViaggioModel(vc)).ToList();

                var viaggiNonConclusiAutista = await ViaggiAPIService.GetViaggiNonConclusiAutista(CurrentUser.autista.IDAutista);

                ViaggiNonConclusi = viaggiNonConclusiAutista.OrderBy(viaggio => viaggio.Data).Select(vc => buildStoricoViaggioModel(vc)).ToList();
            }
            catch (Exception)
            {
                loader?.Dispose();
                loader = null;
            }

            // The button properties are bound to the view, so they are updated on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                RilevamentiPresenzeModel rilevazione = RilevazionePresenzePersistence.GetStoredRilevazione();
                RilevazionePresenzeButtonText = rilevazione == null ? Catalog.GetValue("InizioGiornataButtonText") : Catalog.GetValue("FineGiornataButtonText");
                RilevazionePresenzeIconSource = rilevazione == null ? "play.png" : "stop.png";
            });

            // The position sample is sent on every autista appearance, not only the first.
            await RilevamentoPosizione(loader);
        }

        /// <summary>
        /// Opens the voucher information page in Home mode; the Credito menu entry opens the same
        /// page in Menu mode.
        /// </summary>
        private async Task openInfoQR()
        {
            //Faccio aprire la pagina informativa
            await Navigator.PushAsync(Build.ViewModel<ScanQRInfoViewModel>(() => new ScanQRInfoViewModel(VoucherOpenMode.Home)), true);
        }

        /// <summary>
        /// Tapping the logo reloads admin trips under a loader; for the other roles the tap does
        /// nothing.
        /// </summary>
        private async Task TapLogoAdmin()
        {
            if (IsAdmin)
            {
                using (UserDialogs.Instance.Loading(""))
                {
                    await Task.Delay(500);

                    await RefreshViaggiAdmin(false);

                }
            }
        }

        /// <summary>
        /// The Transfer and Disposizione tiles always come first, followed by the azienda's own
        /// features from the app settings.
        /// </summary>
        private void initFeaturesAsync()
        {
            Features = new List<Feature>
            {
                new Feature("Transfer",
                    Catalog.GetValue("TransferTitle"),
                    Catalog.GetValue("TransferDescription"),
                    "transferlimo.svg",
                    true),
                new Feature("Disposizione",
                    Catalog.GetValue("DisposizioneTitle"),
                    Catalog.GetValue("DisposizioneDescription"),
                    "dispolimo.svg",
                    true)
            };

            Features = Features.Concat(AppSettingsHandler.GetAziendaFeatures()).ToList();
        }

        /// <summary>
        /// Matches each feature's Type string to a booking command; for example a feature of type
        /// "CarRental" gets BookNSCCommand.
        /// </summary>
        private void initFeaturesCommand()
        {
            foreach (var feature in Features)
            {
                switch (feature.Type)
                {
                    case "Tour":
                        feature.Command = BookTourCommand;
                        break;
                    case "Transfer":
                        feature.Command = BookTransferCommand;
                        break;
                    case "Disposizione":
                        feature.Command = BookDisposizioneCommand;
                        break;
                    case "CarRental":
                        feature.Command = BookNSCCommand;
                        break;
                    case "CarPooling":
                        feature.Command = BookCarPoolingCommand;
                        break;
                }
            }
        }

        /// <summary>
        /// Autista pull-to-refresh with the same ordering as appearingAutista; the refresh
        /// indicator is turned off after the loader closes.
        /// </summary>
        private async Task RefreshAllViaggi()
        {
            using (UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(500);

                var viaggiConclusiAutista = await ViaggiAPIService.GetViaggiConclusiAutista(CurrentUser.autista.IDAutista);

                ViaggiConclusi = viaggiConclusiAutista.OrderByDescending(viaggio => viaggio.Data).Select(vc => buildStoricoViaggioModel(vc)).ToList();

                var viaggiNonConclusiAutista = await ViaggiAPIService.GetViaggiNonConclusiAutista(CurrentUser.autista.IDAutista);

                ViaggiNonConclusi = viaggiNonConclusiAutista.OrderBy(viaggio => viaggio.Data).Select(vc => buildStoricoViaggioModel(vc)).ToList();
            }

            IsRefreshing = false;
        }

        /// <summary>
        /// The loader and pause appear on every resume, but RefreshCliente does work only for
        /// cliente users.
        /// </summary>
        public override async Task OnResume()
        {
            await base.OnResume();

            using (UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(500);

                await RefreshCliente();
            }
        }

        #endregion

        #region Refresh
        /// <summary>
        /// Client-only refresh: saves the server configuration, then the personalized
        /// configuration, validates the session, re-reads the stored user and rebuilds the header
        /// text and menu. For autista and admin users nothing happens.
        /// </summary>
        private async Task RefreshCliente()
        {
            if (!IsAutista && !IsAdmin)
            {
                var dic = await MelbetraWS.GetConfigurazioneCliente(CurrentUser.cliente.IDCliente, CurrentUser.idazienda);

                ConfigurationPersistence.SaveConfiguration(dic);

                List<Configurazione_Personalizzata_Cliente> configurazionePersonalizzata = new List<Configurazione_Personalizzata_Cliente>();
                // A failed call or an unparsable payload leaves an empty list, which is still
                // saved, so NavigateToBooking then finds no blocked service.
                var temp = APIService.GetConfig(CurrentUser.cliente.IDCliente.ToString(), CurrentUser.cliente.ID_Azienda.ToString());
                if (temp.success)
                {
                    var result = temp.payload.ToString();
                    if (!(string.IsNullOrEmpty(result)))
                    {
                        //La deserializzazione ritorna o tutti i valori della configurazione personalizzata
                        //o quelli di default del tipo di configurazione (nome del campo e lista dei valori 
                        //selezionabili)
                        try
                        {
                            configurazionePersonalizzata = JsonConvert.DeserializeObject<List<Configurazione_Personalizzata_Cliente>>(result);
                        }
                        catch (Exception)
                        {
                            configurazionePersonalizzata = new List<Configurazione_Personalizzata_Cliente>();
                        }
                    }
                }
                ConfigurationPersistence.SaveConfigurazionePersonalizzata(configurazionePersonalizzata);

                await Auth.Validate(false);

                // The user is read again after validation so the name, company and menu below use
                // what is stored after that step.
                CurrentUser = UserPersistence.GetStoredUser();

                UserNameSurname = CurrentUser.name + " " + CurrentUser.surname;

                var ragioneSociale = string.Empty;

                if (CurrentUser.iscompany)
                {
                    if (CurrentUser.userInfo?.Master?.Any() == true)
                    {
                        ragioneSociale = CurrentUser.userInfo.Master.First().RagioneSociale;
                    }
                    else
                    {
                        ragioneSociale = CurrentUser.cliente.RagioneSociale;
                    }
                }
                else
                {
                    ragioneSociale = "";
                }

                // Unlike the constructor, a non-company user also gets a value here: "" never
                // equals "name surname", which always contains the space, so RagioneSociale
                // becomes a lone line break.
                if (!ragioneSociale.Equals(UserNameSurname))
                {
                    RagioneSociale = ragioneSociale + Environment.NewLine;
                }

                // Company clients get a menu without the UtenteAzienda entry.
                MenuItems = buildMenuForCliente();
            }
        }

        /// <summary>
        /// Fetches the azienda's open trips, maps them into rows and derives the to-accept subset,
        /// then raises warning toasts. Fetch failures are swallowed: the previous lists stay and
        /// the toast checks still run on them. CurrentAzienda must hold an id for the fetch to
        /// succeed.
        /// </summary>
        private async Task RefreshViaggiAdmin(bool isPullToRefresh = false)
        {
           
                // Clears the pull-to-refresh indicator before the fetch starts.
                IsAdminViaggiRefreshing = false;

                try
                {
                    var viaggiAdmin = await ViaggiAPIService.GetViaggiAdminHome(CurrentAzienda.IDAzienda.Value.ToString());

                    ViaggiNonConclusiAdmin = viaggiAdmin.Select(vc => buildAdminViaggioModel(vc)).OrderBy(v => v.Date).OrderBy(v => v.Hour).ToList();

                    // Any trip with status DaAccettare enters the to-accept list; when one exists
                    // the filter is switched on, replacing the user's earlier toggle.
                    ViaggiDaAccettareAdmin = ViaggiNonConclusiAdmin.Where(v => v.Status.Equals(ViaggiStatus.DaAccettare)).ToList();

                    ViaggiDaAccettareSelected = ViaggiDaAccettareAdmin?.Any() == true;
                }

                catch (Exception)
                {

                }

                // Raises the warning toast when at least one trip is shared and not yet received
                // (TrasferitoPending) and its start is less than four hours ahead.
                if (ViaggiNonConclusiAdmin?.Any(v => v.TrasferitoPending == true && v.ComparerDate.Subtract(DateTime.Now).TotalHours >= 0 && v.ComparerDate.Subtract(DateTime.Now).TotalHours < 4) == true)
                {
                    // Example: a pending trip at 15:00 checked at 12:30 is 2.5 hours ahead and
                    // triggers this toast; checked at 10:30 it is 4.5 hours ahead and does not; a
                    // trip already started gives a negative span and is left out.
                    UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("WarningViaggiInScadenzaToastMessage"))
                    { BackgroundColor = System.Drawing.Color.Yellow, MessageTextColor = System.Drawing.Color.Black });
                }

                // Days counts whole days only: a trip 30 hours in the past (1 day, 6 hours) counts
                // as not closed, one 23 hours in the past does not.
                var viaggiScaduti = ViaggiNonConclusiAdmin?.Where(v => DateTime.Now.Subtract(v.ComparerDate).Days > 0).ToList();
                if (viaggiScaduti?.Any() == true )
                {
                    UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("WarningViaggiNonChiusiToastMessage"))
                    { BackgroundColor = System.Drawing.Color.Yellow, MessageTextColor = System.Drawing.Color.Black });
                }

        }

        #endregion

        /// <summary>
        /// Registers this device for push notifications: iOS uses the service's own registration,
        /// Android sends the service token to the server as Gcm; other platforms do nothing.
        /// </summary>
        private async Task RegisterDeviceForNotification()
        {
            var notificationService = Container.Default.Resolve<INotificationService>();
            var r = Container.Default.Resolve(typeof(INotificationRegister));
            var notificationRegister = (INotificationRegister)r;

            if (DeviceInfo.Platform.Equals(DevicePlatform.iOS))
            {
                notificationService.Register();
            }
            else if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
            {
                var equipmentId = notificationService.GetToken();

                // The stored installation id is passed when present; otherwise the overload
                // without it is used.
                string installId = NotificationPersistence.GetInstallationId();
                
                if (!string.IsNullOrWhiteSpace(installId))
                    await notificationRegister.RegisterDeviceOnServer(equipmentId, NotificationPlatform.Gcm, installId);
                else await notificationRegister.RegisterDeviceOnServer(equipmentId, NotificationPlatform.Gcm);
            }
        }

        /// <summary>
        /// Sends one position sample for attendance: reuses Globals.UserLastLocation when present,
        /// otherwise asks for a fix with a one-second timeout and caches it. Nothing is sent while
        /// another request holds the guard or when no fix is obtained. Location turned off or
        /// denied closes the loader and opens the Oops page, whose button runs BackToHome.
        /// </summary>
        private async Task RilevamentoPosizione(IDisposable loader)
        {
            Xamarin.Essentials.Location location = null;

            try
            {
                if (!preventPermissionRequest)
                {
                    GeolocationItem item;
                    bool response;

                    try
                    {
                        preventPermissionRequest = true;

                        if (Globals.UserLastLocation != null)
                        {
                            // Only latitude and longitude are copied from the cached fix; its
                            // other fields are not carried over.
                            location = new Xamarin.Essentials.Location(Globals.UserLastLocation.Latitude, Globals.UserLastLocation.Longitude);
                        }
                        else
                        {
                            var request = new GeolocationRequest
                            {
                                Timeout = TimeSpan.FromSeconds(1)
                            };
                            Xamarin.Essentials.Location loc = await Geolocation.GetLocationAsync(request);

                            Globals.UserLastLocation = loc;

                            if (Globals.UserLastLocation != null)
                            {
                                location = new Xamarin.Essentials.Location(Globals.UserLastLocation.Latitude, Globals.UserLastLocation.Longitude);
                            }
                        }

                        if (location != null)
                        {
                            item = new GeolocationItem
                            {
                                Lat = location.Latitude.ToString(),
                                Lng = location.Longitude.ToString(),
                                Alt = location.Altitude.ToString(),
                                Vel = location.Speed.ToString(),
                                UTC = location.Timestamp.UtcDateTime
                            };

                            // With no stored azienda the id falls back to 1.
                            var idaziendaStored = UserPersistence.GetStoredAzienda()?.Id ?? 1;

                            response = await RilevazionePresenzeAPIService.InsertRilevamento(item, idaziendaStored);

                            // A rejected insert closes the loader first, then shows the error
                            // alert.
                            if (!response)
                            {
                                loader?.Dispose();
                                loader = null;

                                await UserDialogs.Instance.AlertAsync(Catalog.GetValue("RilevamentoError"));
                            }
                        }

                        preventPermissionRequest = false;
                    }
                    catch (FeatureNotEnabledException)
                    {

                        loader?.Dispose();
                        loader = null;

                        string title = Catalog.GetValue("AutistiGPSError");

                        string subtitle = Catalog.GetValue("AutistiGPSErrorSubtitle");

                        preventPermissionRequest = false;

                        // The Oops page gets BackToHome as its button action, which asks for
                        // permission again.
                        await Navigator.PushAsync(Build.ViewModel<OopsPageViewModel>(() => new OopsPageViewModel(title, subtitle, Catalog.GetValue("ButtonReturnToHomeText"), BackToHome)), true);
                    }
                    catch (PermissionException)
                    {

                        loader?.Dispose();
                        loader = null;

                        string title = Catalog.GetValue("AutistiGPSError");

                        string subtitle = Catalog.GetValue("AutistiGPSErrorSubtitle");

                        preventPermissionRequest = false;

                        await Navigator.PushAsync(Build.ViewModel<OopsPageViewModel>(() => new OopsPageViewModel(title, subtitle, Catalog.GetValue("ButtonReturnToHomeText"), BackToHome)), true);
                    }
                }
            }
            catch (Exception)
            {
                // Any other failure only closes the loader; the guard is not reset on this path.
                loader?.Dispose();
                loader = null;
            }
        }

        /// <summary>
        /// Button handler for the GPS Oops page: requests location permission again, asks the user
        /// to open settings when it is denied, then pops back to the home. Being async void, its
        /// errors don't return to the caller.
        /// </summary>
        public async  void BackToHome()
        {
            var status = await Xamarin.Essentials.Permissions.RequestAsync<Permissions.LocationWhenInUse>();

            if (status == PermissionStatus.Denied)
            {
                await UserDialogs.Instance.AlertAsync(Catalog.GetValue("AutistiOpenSettingsPlease"));
            }

            await Navigator.PopAsync(true);
        }

        /// <summary>
        /// Maps a trip into a row for the autista lists: an empty Mezzo shows the InAssegnazione
        /// text, the status text is the catalog value keyed by Stato, and the azienda name comes
        /// from the Aziende list, "" when the list is null or has no match.
        /// </summary>
        private StoricoViaggioModel buildStoricoViaggioModel(ViaggiModel viaggio)
        {
            var svm = new StoricoViaggioModel
            {
                Id = viaggio.IDViaggio,
                StartAddress = viaggio.Partenza,
                ArrivalAddress = viaggio.Destinazione,
                Date = viaggio.FormatData,
                Hour = viaggio.FormatOra,
                Mezzo = string.IsNullOrEmpty(viaggio.Mezzo) ? Catalog.GetValue("InAssegnazione") : viaggio.Mezzo,
                FullName = viaggio.Passeggero,
                PassengersNumber = viaggio.NumeroPersone,
                StatusString = Catalog.GetValue(viaggio.Stato),
                Status = ViaggiStatusHelper.GetStatusViaggio(viaggio),
                Avere = viaggio.DareAvere,
                Azienda = aziende?.FirstOrDefault(a => a.IDAzienda == viaggio.ID_Azienda)?.Nome ?? "",
                IdAzienda = viaggio.ID_Azienda.ToString(),
                IconColor = IconColor,
            };

            return svm;
        }

        /// <summary>
        /// Maps a trip into an admin row. The culture is the first one whose name ends with the
        /// catalog language, or the current culture when none matches; it formats the grouping key.
        /// </summary>
        private AdminViaggioModel buildAdminViaggioModel(ViaggiClient viaggio)
        {
            //Culture info for date group key
            var culture = CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(c => c.Name.EndsWith(Catalog.GetLanguage())) ?? CultureInfo.CurrentCulture;
            // Any exception while building the full row returns a reduced row with only id,
            // addresses, date, hour, mezzo and passenger, so the list still gets an entry for that
            // trip; a null TD, for example, throws on .Value and lands here.
            try
            {
                // DateGroupKey uses the long date pattern "D", so every trip on the same calendar
                // day shares one key. CatMezzo puts a line break between the characters of the
                // category label and uppercases it, e.g. "Van" becomes "V", "A", "N" on three
                // lines. A TD of 2 gives the Disposizione title, any other value Transfer.
                AdminViaggioModel viaggioModel = new AdminViaggioModel
                {
                    Id = viaggio.IDViaggio,
                    StartAddress = viaggio.Partenza,
                    ArrivalAddress = viaggio.Destinazione,
                    Date = viaggio.FormatData,
                    Hour = viaggio.FormatOra,
                    Mezzo = string.IsNullOrWhiteSpace(viaggio.Mezzo) ? Catalog.GetValue("InAssegnazione") : viaggio.Mezzo,
                    FullName = viaggio.Passeggero,
                    PassengersNumber = viaggio.NumeroPersone,
                    StatusString = Catalog.GetValue(viaggio.Stato),
                    Status = ViaggiStatusHelper.GetStatusViaggioAdmin(viaggio),
                    DateGroupKey = viaggio.Data.ToString("D", culture),
                    ComparerDate = viaggio.Data,
                    Avere = viaggio.DareAvere,
                    Azienda = viaggio.NomeAzienda,
                    IdAzienda = viaggio.ID_Azienda.ToString(),
                    CatMezzo = String.Join(Environment.NewLine, MezziHelper.GetLabelForCategory(viaggio.CatMezzo, Catalog, false).ToCharArray()).ToUpper(),
                    Tipo = viaggio.TD.Value == 2 ? Catalog.GetValue("DisposizioneTitle") : Catalog.GetValue("TransferTitle"),
                    Trasferito = viaggio.Trasferito && !(viaggio.StatoCondiviso?.Equals(2) == true),
                    TrasferitoPending = viaggio.Condiviso && !viaggio.Ricevuto && (viaggio.Trasferito ? viaggio.StatoCondiviso?.Equals(2) == true : true),
                    Ricevuto = viaggio.Ricevuto,
                    IconColor = IconColor,
                    AcquirenteCedente = viaggio.NomeAziendaCollaboratore,
                    ShowAcquirenteCedenteIcon = !string.IsNullOrWhiteSpace(viaggio.NomeAziendaCollaboratore),
                    ShowWarningIcon = !string.IsNullOrWhiteSpace(viaggio.Spieg_extra),
                    Cliente = viaggio.ClienteRagioneSociale,
                    ClienteSlave = viaggio.ClienteRagioneSocialeMaster,
                    ClienteHasMaster = !string.IsNullOrWhiteSpace(viaggio.ClienteRagioneSocialeMaster),
                    MetodoPagamento = viaggio.ModalitaPagamento
                };

                // Trasferito and TrasferitoPending depend on StatoCondiviso: with Condiviso true,
                // Ricevuto false and Trasferito true, StatoCondiviso 2 gives Trasferito false and
                // TrasferitoPending true, while StatoCondiviso 1 gives Trasferito true and
                // TrasferitoPending false.
                return viaggioModel;
            }
            catch (Exception)
            {
                return new AdminViaggioModel
                {
                    Id = viaggio.IDViaggio,
                    StartAddress = viaggio.Partenza,
                    ArrivalAddress = viaggio.Destinazione,
                    Date = viaggio.FormatData,
                    Hour = viaggio.FormatOra,
                    Mezzo = viaggio.Mezzo,
                    FullName = viaggio.Passeggero
                };
            }
        }

        /// <summary>
        /// Clears the stored azienda, configuration, last home, seen communications and currency
        /// before the authentication logout, so the next login starts without them.
        /// </summary>
        private async Task Logout()
        {
            UserPersistence.DeleteAzienda();

            ConfigurationPersistence.DeleteConfiguration();

            ConfigurationPersistence.DeleteLastHomeVisualized();

            SettingsPersistence.DeleteComunicazioniViste();

            SettingsPersistence.DeleteCurrency();

            await Container.Default.Resolve<global::Melbetra.Authentication.Authentication>().Logout();

            // Only in the staging environment is the user asked whether to leave it too; declining
            // keeps staging for the next login.
            if (UserPersistence.GetIsStagingAmbient())
            {
                var result = await UserDialogs.Instance.ConfirmAsync("Uscire anche dall'ambiente di staging?");

                if (result)
                {
                    Globals.IsStaging = false;
                    Configuration.IsStaging = false;

                    UserPersistence.DeleteIsStagingAmbient();

                    // Each API client rebuilds its base URL after the staging flags are cleared,
                    // so later calls go to the non-staging address.
                    APIService.UpdateBaseUrlClient();
                    RilevazionePresenzeAPIService.UpdateBaseUrlClient();
                    ViaggiAPIService.UpdateBaseUrlClient();
                    ClientiAPIService.UpdateBaseUrlClient();
                    AziendeAPIService.UpdateBaseUrlClient();
                    AutistiAPIService.UpdateBaseUrlClient();
                    MezziAPIService.UpdateBaseUrlClient();
                }
            }

            ThemePersistence.DeleteStoredTheme();

            // Replacing the root leaves no way back to this home through the back stack.
            await Navigator.SetNewRootAsync(Build.ViewModel<SyncPageViewModel>(() => new SyncPageViewModel(false)), true);
        }

        /// <summary>
        /// Opens the trip summary in autista mode after saving the fetched trip; when the trip
        /// isn't found nothing happens.
        /// </summary>
        public async Task GoToRiepilogoviaggio(int idViaggio)
        {
            var idaziendaStored = UserPersistence.GetStoredAzienda()?.Id ?? 1;

            ViaggiModel viaggio = null;
            viaggio = await ViaggiAPIService.GetViaggio(idViaggio, idaziendaStored);
            if (viaggio != null)
            {
                ViaggioPersistence.SaveViaggio(viaggio);

                await Navigator.PushAsync(Build.ViewModel<BookingConfermaViewModel>(() => new BookingConfermaViewModel(RiepilogoViaggioMode.RiepilogoAutista)), true);
            }
        }

        /// <summary>
        /// Attendance toggle. With no stored rilevazione, a confirmation starts the day on the
        /// server and stores the result locally. With one stored, the first tap only shows the
        /// notes panel and a second tap confirms the end of day with those notes. The button text
        /// and icon are recomputed from the final state.
        /// </summary>
        private async Task inizioFineGiornata()
        {
            RilevamentiPresenzeModel rilevazione = RilevazionePresenzePersistence.GetStoredRilevazione();

            if (rilevazione == null)
            {
                var result = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("InizioGiornataConfirmText"));

                if (result)
                {
                    RilevamentiPresenzeModel temp = await RilevazionePresenzeAPIService.InsertRilevazioneInizioGiornata(CurrentUser.autista.IDAutista);

                    if (temp != null)
                    {
                        // The button switches to end-of-day only when both the server insert and
                        // the local save succeed.
                        if (RilevazionePresenzePersistence.InsertRilevazione(temp))
                        {
                            rilevazione = temp;
                        }
                    }
                }
            }
            else
            {
                if (NoteFineGiornataVisible)
                {
                    var result = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("FineGiornataConfirmText"));

                    if (result)
                    {
                        var response = await RilevazionePresenzeAPIService.InsertRilevazioneFineGiornata(CurrentUser.autista.IDAutista, rilevazione.IDRilevazione,
                            rilevazione.DataInizio, NoteFineGiornata);

                        if (response)
                        {
                            if (RilevazionePresenzePersistence.DeleteRilevazione())
                            {
                                rilevazione = null;
                            }
                        }

                        // The panel closes and the notes clear after a confirmed end even if the
                        // server refused it; the rilevazione then stays stored and the button
                        // keeps the end-of-day text.
                        NoteFineGiornataVisible = false;

                        NoteFineGiornata = string.Empty;
                    }
                }
                else
                {
                    // First tap in end-of-day state: the panel opens and the next tap asks for
                    // confirmation.
                    NoteFineGiornataVisible = true;
                }
            }

            RilevazionePresenzeButtonText = rilevazione == null ? Catalog.GetValue("InizioGiornataButtonText") : Catalog.GetValue("FineGiornataButtonText");
            RilevazionePresenzeIconSource = rilevazione == null ? "play.png" : "stop.png";
        }

        /// <summary>
        /// Closes the menu, then acts on the chosen section; most entries clear any stored trip
        /// before pushing their page.
        /// </summary>
        public async Task GoToMenuItemVm(Models.MenuItem section)
        {
            MenuIsPresented = false;

            switch (section)
            {
                case Models.MenuItem.CreaViaggio:
                    // For non-admin users the CreaViaggio entry does nothing here.
                    if (IsAdmin)
                    {
                        await nuovoViaggioAdmin();
                    }
                    break;
                case Models.MenuItem.Pagamento:
                    {
                        ViaggioPersistence.DeleteStoredViaggio();

                        //Cambiato comportamento -> Inviare sempre su pagina "ModalitàDiPagamento"
                        await Navigator.PushAsync(Build.ViewModel<MetodiDiPagamentoPageViewModel>(() => new MetodiDiPagamentoPageViewModel(0, true)), true);
                    }
                    break;
                case Models.MenuItem.Fatturazione:
                    {
                        ViaggioPersistence.DeleteStoredViaggio();

                        await Navigator.PushAsync(Build.ViewModel<DatiFatturazionePageViewModel>(() => new DatiFatturazionePageViewModel()), true);
                    }
                    break;
                // Admins get the admin trip history, everyone else the standard one.
                case Models.MenuItem.StoricoViaggi:
                    if (IsAdmin)
                    {
                        await Navigator.PushAsync(Build.ViewModel<StoricoViaggiAdminPageViewModel>(() => new StoricoViaggiAdminPageViewModel()), true);
                    }
                    else
                    {
                        await Navigator.PushAsync(Build.ViewModel<StoricoViaggiPageViewModel>(() => new StoricoViaggiPageViewModel()), true);
                    }
                    break;
                case Models.MenuItem.Marketplace:
                    await goToMarketplace();
                    break;
                case Models.MenuItem.Profilo:
                    {
                        ViaggioPersistence.DeleteStoredViaggio();

                        await Navigator.PushAsync(Build.ViewModel<ProfiloPageViewModel>(() => new ProfiloPageViewModel()), true);
                    }
                    break;
                case Models.MenuItem.Rifornimenti:
                    {
                        ViaggioPersistence.DeleteStoredViaggio();

                        await Navigator.PushAsync(Build.ViewModel<RifornimentiListPageViewModel>(() => new RifornimentiListPageViewModel()), true);
                    }
                    break;
                case Models.MenuItem.StoricoViaggiMezzo:
                    {
                        ViaggioPersistence.DeleteStoredViaggio();

                        await Navigator.PushAsync(Build.ViewModel<StoricoViaggiMezzoPageViewModel>(() => new StoricoViaggiMezzoPageViewModel()), true);
                    }
                    break;
                case Models.MenuItem.UtenteAzienda:
                    {
                        ViaggioPersistence.DeleteStoredViaggio();

                        await Navigator.PushAsync(Build.ViewModel<RichiestaUtenteAziendaleViewModel>(() => new RichiestaUtenteAziendaleViewModel(false)), true);
                    }
                    break;
                case Models.MenuItem.Contattaci:
                    {
                        ViaggioPersistence.DeleteStoredViaggio();

                        await ContactUs();
                    };
                    break;
                case Models.MenuItem.Credito:
                    {
                        //Faccio aprire la pagina informativa
                        await Navigator.PushAsync(Build.ViewModel<ScanQRInfoViewModel>(() => new ScanQRInfoViewModel(VoucherOpenMode.Menu)), true);
                    }
                    break;
                case Models.MenuItem.SwitchAutistaAdmin:
                    await switchAutistaAdminMode();
                    break;
                case Models.MenuItem.ViaggiPending:
                    await Navigator.PushAsync(Build.ViewModel<AdminViaggiPendingViewModel>(() => new AdminViaggiPendingViewModel()), true);
                    break;
                case Models.MenuItem.MappaDriver:
                    // The driver map page loads an address built from the trips API base and the
                    // current azienda id.
                    var mapUrl = $"{Globals.MelbetraViaggiAPIUrl}/Drivers?idazienda={CurrentAzienda.IDAzienda}";
                    await Navigator.PushAsync(Build.ViewModel<DriverMapPageViewModel>(() => new DriverMapPageViewModel(mapUrl)), true);
                    break;
                case Models.MenuItem.Partnerships:
                    await Navigator.PushAsync(Build.ViewModel<PartnershipsListPageViewModel>(() => new PartnershipsListPageViewModel(false)), true);
                    break;
                case Models.MenuItem.HomePage:
                    MenuIsPresented = false;
                    break;
                case Models.MenuItem.ProfiloAzienda:
                    await Navigator.PushAsync(Build.ViewModel<ProfiloAziendaPageViewModel>(() => new ProfiloAziendaPageViewModel()), true);
                    break;
                case Models.MenuItem.ServiziScambiati:
                    await Navigator.PushAsync(Build.ViewModel<ServiziScambiatiPageViewModel>(() => new ServiziScambiatiPageViewModel()), true);
                    break;
                case Models.MenuItem.TerminiCondizioni:
                    // Opens the terms page chosen by language in the constructor in the system's
                    // preferred browser.
                    await Browser.OpenAsync(terminiCondizioniUrl, BrowserLaunchMode.SystemPreferred);
                    break;
                case Models.MenuItem.Media:
                    // Admins open the admin media page, everyone else the autista one.
                    if (IsAdmin)
                    {
                        await Navigator.PushAsync(Build.ViewModel<CaricamentoMediaAdminPageViewModel>(() => new CaricamentoMediaAdminPageViewModel()), true);
                    }
                    else
                    {
                        await Navigator.PushAsync(Build.ViewModel<CaricamentoMediaAutistaPageViewModel>(() => new CaricamentoMediaAutistaPageViewModel()), true);
                    }
                    break;
                default:
                    break;
            }
        }

        private async Task goToMarketplace()
        {
            await Navigator.PushAsync(Build.ViewModel<MarketplaceListPageViewModel>(() => new MarketplaceListPageViewModel()), true);
        }

        /// <summary>
        /// Offers mail, phone or cancel: mail writes to the azienda, phone dials the azienda's
        /// mobile number or, when that is blank, its landline; cancel does nothing.
        /// </summary>
        private async Task ContactUs()
        {
            await OpenPopupAskPage(Catalog.GetValue("ContactUsText"),
                new List<string> { Catalog.GetValue("ContactUsMail"), Catalog.GetValue("ContactUsPhone"), Catalog.GetValue("AnnullaText") },
                async (res) =>
            {
                if (res.Equals(Catalog.GetValue("ContactUsMail")))
                {
                    await SendMailToAzienda();
                }
                else if (res.Equals(Catalog.GetValue("ContactUsPhone")))
                {
                    string number = CurrentAzienda.Cellulare;
                    if (string.IsNullOrWhiteSpace(number))
                    {
                        number = CurrentAzienda.Telefono;
                    }
                    MakeCall(number);
                }
            });
        }

        /// <summary>
        /// Flips both role flags, saves the new home for the next launch, rebuilds the menu and
        /// loads the new role's data under one loader. The menu entry leading here is added only
        /// for users holding both grants.
        /// </summary>
        private async Task switchAutistaAdminMode()
        {
            using (var loader = UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(500);
                IsAutista = !IsAutista;
                IsAdmin = !IsAdmin;
                MenuItems.Clear();
                ConfigurationPersistence.SaveLastHomeVisualized(IsAdmin ? HomeType.HomeAdmin : HomeType.HomeAutista);

                MenuItems = IsAutista ? buildMenuForAutista() : buildMenuForAdmin();

                if (IsAdmin)
                {
                    ShowHelper = true;
                    await RefreshViaggiAdmin();
                }
                else if (IsAutista)
                {
                    ShowHelper = false;
                    await appearingAutista(loader);
                }
            }
        }

        private void switchViaggiTuttiDaAccettare()
        {
            // Switches the admin list between only the trips awaiting acceptance and all open
            // trips.
            ViaggiDaAccettareSelected = !ViaggiDaAccettareSelected;
        }

        #region RouteNavigation

        private async Task NavigateToTour()
        {
            await Navigator.PushAsync(Build.ViewModel<TourViewModel>(() => new TourViewModel()), true);
        }

        /// <summary>
        /// Clears any stored trip before opening car pooling.
        /// </summary>
        private async Task NavigateToCarPooling()
        {
            ViaggioPersistence.DeleteStoredViaggio();

            await Navigator.PushAsync(Build.ViewModel<CarPoolingViewModel>(() => new CarPoolingViewModel()), true);
        }

        /// <summary>
        /// Refreshes client configuration first so the block check reads current data, then clears
        /// any stored trip. Transfer and Disposizione log a tap event and can be blocked by
        /// configuration; CarRental opens the booking page with no check.
        /// </summary>
        private async Task NavigateToBooking(BookingMode bookingMode)
        {
            await RefreshCliente();
            ViaggioPersistence.DeleteStoredViaggio();
            var configurazione = ConfigurationPersistence.GetConfigurazionePersonalizzata();

            //Controllo se é necessario bloccare tipo di servizio selezionato
            if (bookingMode == BookingMode.Disposizione)
            {
                FirebaseTrackerService.SendEvent("Disposizione - Tap");

                // Example: an entry with Nome "Tipo Servizio", Bloccato true and Valore
                // "Disposizione" blocks this mode and shows the popup instead of the booking page.
                var bloccaDisposizione = configurazione.Where(c => c.Nome.Equals("Tipo Servizio") && c.Bloccato == true && c.Valore.Equals("Disposizione")).ToList();

                if (bloccaDisposizione.Count > 0)
                {
                    // The popup offers a contact button that places a call, or OK to close it.
                    await OpenPopupAskPage(Catalog.GetValue("ServiceNotAllowed"), new List<string> { Catalog.GetValue("ButtonContattaciText"), Catalog.GetValue("OkButtonText") }, async (res) =>
                    {
                        if (res.Equals(Catalog.GetValue("ButtonContattaciText")))
                        {
                            MakeCallToMelbetra();
                        }
                    });
                }
                else
                {
                    await Navigator.PushAsync(Build.ViewModel<BookingWherePageViewModel>(() => new BookingWherePageViewModel(bookingMode, false)), true);
                }
            }
            else if (bookingMode == BookingMode.Transfer)
            {
                FirebaseTrackerService.SendEvent("Transfer - Tap");

                var bloccaTransfer = configurazione.Where(c => c.Nome.Equals("Tipo Servizio") && c.Bloccato == true && c.Valore.Equals("Transfer")).ToList();

                if (bloccaTransfer.Count > 0)
                {
                    await OpenPopupAskPage(Catalog.GetValue("ServiceNotAllowed"), new List<string> { Catalog.GetValue("ButtonContattaciText"), Catalog.GetValue("OkButtonText") }, async (res) =>
                    {
                        if (res.Equals(Catalog.GetValue("ButtonContattaciText")))
                        {
                            MakeCallToMelbetra();
                        }
                    });
                }
                else
                {
                    await Navigator.PushAsync(Build.ViewModel<BookingWherePageViewModel>(() => new BookingWherePageViewModel(bookingMode, false)), true);
                }
            }
            else if (bookingMode == BookingMode.CarRental)
            {
                await Navigator.PushAsync(Build.ViewModel<BookingWherePageViewModel>(() => new BookingWherePageViewModel(bookingMode, false)), true);
            }
        }

        /// <summary>
        /// Admin version of the summary: loader, short pause, then the trip is saved and opened in
        /// admin mode; when the trip isn't found the loader just closes.
        /// </summary>
        private async Task navigateToRiepilogoviaggio(int idViaggio)
        {
            using (UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(250);

                var idaziendaStored = UserPersistence.GetStoredAzienda()?.Id ?? 1;

                var viaggio = await ViaggiAPIService.GetViaggio(idViaggio, idaziendaStored);
                if (viaggio != null)
                {
                    ViaggioPersistence.SaveViaggio(viaggio);

                    await Navigator.PushAsync(Build.ViewModel<BookingConfermaViewModel>(() => new BookingConfermaViewModel(RiepilogoViaggioMode.RiepilogoAdmin, "", true)), true);
                }
            }
        }

        #endregion

        #region Azione Admin

        /// <summary>
        /// Certified == true excludes null, so an azienda without the flag sees the not-certified
        /// page instead of client selection.
        /// </summary>
        private async Task nuovoViaggioAdmin()
        {
            if (CurrentAzienda.Certified == true)
            {
                await Navigator.PushAsync(Build.ViewModel<BookingSelezioneClientePageViewModel>(() => new BookingSelezioneClientePageViewModel()), true);
            }
            else
            {
                await Navigator.PushAsync(Build.ViewModel<OopsPageViewModel>(() => new OopsPageViewModel(Catalog.GetValue("NotCertifiedTitle"),
                Catalog.GetValue("NotCertifiedSubTitle"))), true);
            }
        }

        #endregion

        #region Menu Header Content

        /// <summary>
        /// Six fixed entries for autista users, plus the switch entry when the user also holds the
        /// admin grant.
        /// </summary>
        private List<HomePageMenuItem> buildMenuForAutista()
        {
            var menu = new List<HomePageMenuItem>
            {
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("ProfiloMenuTitle"), Section = Models.MenuItem.Profilo
                },
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("StoricoViaggiMezzoMenuTitle"), Section = Models.MenuItem.StoricoViaggiMezzo
                },
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("RifornimentiMenuTitle"), Section = Models.MenuItem.Rifornimenti
                },
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("CaricamentoMediaMenuTitleAutista"), Section = Models.MenuItem.Media
                },
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("ButtonContattaciText"), Section = Models.MenuItem.Contattaci
                },
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("TerminiECondizioniTitle"), Section = Models.MenuItem.TerminiCondizioni
                }
            };

            // That grant also makes admin the switch target and clears the opposite flag.
            if (CurrentUser.lrm.Grants.Contains("admin"))
            {
                CanSwitchToAdmin = true;
                CanSwitchToAutista = false;
                menu.Add(new HomePageMenuItem { Title = Catalog.GetValue("SwitchToAdminHome"), Section = Models.MenuItem.SwitchAutistaAdmin });
            }

            return menu;
        }

        /// <summary>
        /// Nine fixed entries for admins, plus the switch entry when the user also holds the
        /// autista grant.
        /// </summary>
        private List<HomePageMenuItem> buildMenuForAdmin()
        {
            var menu = new List<HomePageMenuItem>
            {
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("CreaViaggioMenuTitle"), Section = Models.MenuItem.CreaViaggio
                },
                new HomePageMenuItem {
                    Title = Catalog.GetValue("HomeMenuTitle"), Section = Models.MenuItem.HomePage
                },
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("ProfiloAziendaMenuTitle"), Section = Models.MenuItem.ProfiloAzienda
                },
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("CaricamentoMediaMenuTitleAdmin"), Section = Models.MenuItem.Media
                },
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("ViaggiPendingMenuTitle"), Section = Models.MenuItem.ViaggiPending
                },
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("StoricoViaggiMenuTitle"), Section = Models.MenuItem.StoricoViaggi
                },
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("ViaggiCondivisiMenuTitle"), Section = Models.MenuItem.Marketplace
                },
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("ServiziScambiatiMenuTitle"), Section = Models.MenuItem.ServiziScambiati
                },
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("MappaDriverMenuTitle"), Section = Models.MenuItem.MappaDriver
                }
            };

            // That grant makes autista the switch target and clears the opposite flag.
            if (CurrentUser.lrm.Grants.Contains("autista"))
            {
                CanSwitchToAutista = true;
                CanSwitchToAdmin = false;
                menu.Add(new HomePageMenuItem { Title = Catalog.GetValue("SwitchToAutistaHome"), Section = Models.MenuItem.SwitchAutistaAdmin });
            }

            return menu;
        }

        /// <summary>
        /// Company clients get eight entries; other clients get nine, the extra one being the
        /// request for a company user.
        /// </summary>
        private List<HomePageMenuItem> buildMenuForCliente()
        {
            if (CurrentUser.iscompany)
            {
                return new List<HomePageMenuItem>
                {
                    new HomePageMenuItem {
                        Title = Catalog.GetValue("CreaViaggioMenuTitle"), Section = Models.MenuItem.CreaViaggio
                    },
                    new HomePageMenuItem {
                        Title = Catalog.GetValue("StoricoViaggiMenuTitle"), Section = Models.MenuItem.StoricoViaggi
                    },
                    new HomePageMenuItem {
                        Title = Catalog.GetValue("PagamentoMenuTitle"), Section = Models.MenuItem.Pagamento
                    },
                    new HomePageMenuItem {
                        Title = Catalog.GetValue("FatturazioneMenuTitle"), Section = Models.MenuItem.Fatturazione
                    },
                    new HomePageMenuItem {
                        Title = Catalog.GetValue("ProfiloMenuTitle"), Section = Models.MenuItem.Profilo
                    },
                    new HomePageMenuItem
                    {
                        Title = Catalog.GetValue("ButtonContattaciText"), Section = Models.MenuItem.Contattaci
                    },
                    new HomePageMenuItem{
                        Title = Catalog.GetValue("CreditoMenuTitle"), Section = Models.MenuItem.Credito
                    },
                    new HomePageMenuItem
                    {
                        Title = Catalog.GetValue("TerminiECondizioniTitle"), Section = Models.MenuItem.TerminiCondizioni
                    }
                };
            }

            return new List<HomePageMenuItem>
            {
                new HomePageMenuItem {
                    Title = Catalog.GetValue("CreaViaggioMenuTitle"), Section = Models.MenuItem.CreaViaggio
                },
                new HomePageMenuItem {
                    Title = Catalog.GetValue("StoricoViaggiMenuTitle"), Section = Models.MenuItem.StoricoViaggi
                },
                new HomePageMenuItem {
                    Title = Catalog.GetValue("PagamentoMenuTitle"), Section = Models.MenuItem.Pagamento
                },
                new HomePageMenuItem {
                    Title = Catalog.GetValue("FatturazioneMenuTitle"), Section = Models.MenuItem.Fatturazione
                },
                new HomePageMenuItem {
                    Title = Catalog.GetValue("ProfiloMenuTitle"), Section = Models.MenuItem.Profilo
                },
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("UtenteAziendaMenuTitle"), Section = Models.MenuItem.UtenteAzienda
                },
                new HomePageMenuItem
                {
                    Title = Catalog.GetValue("ButtonContattaciText"), Section = Models.MenuItem.Contattaci
                },
                new HomePageMenuItem{
                    Title = Catalog.GetValue("CreditoMenuTitle"), Section = Models.MenuItem.Credito
                },
                new HomePageMenuItem{
                    Title = Catalog.GetValue("TerminiECondizioniTitle"), Section = Models.MenuItem.TerminiCondizioni
                }
            };
        }

        #endregion

        /// <summary>
        /// Fills the marketplace cache on a background task that is not awaited: the constructor
        /// returns before the cache is filled, and failures inside the task don't reach the caller.
        /// With no stored azienda the id falls back to 1.
        /// </summary>
        private void UpdateMarketplaceCache()
        {
            var idaziendaStored = UserPersistence.GetStoredAzienda()?.Id ?? 1;

            GetViaggiPerGiornoModel dtm = new GetViaggiPerGiornoModel
            {
                IDAzienda = idaziendaStored
            };
            Task.Run(async () =>
            {
                IEnumerable<ViaggiCondivisiCellModel> cells = await ViaggiAPIService.GetViaggiCondivisiCells(dtm);

                CacheService.SaveViaggiMarketplace(cells);
            });
        }
    }
}
