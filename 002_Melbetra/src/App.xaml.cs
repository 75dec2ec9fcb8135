/*
 * Sets up the Xamarin.Forms application. The main constructor registers the licence, loads the
 * XAML resources, rescales the measure resources to the screen height, configures the
 * Nostromo/Autofac container with the app's services and opens a sync page as the root of a
 * NavigationPage. From then on the same instance acts as both page navigator and popup navigator,
 * so view models push, pop and replace pages through the mainPage field, which ReplaceMainPage
 * keeps in step with Application.MainPage. Theme colours and scaled measures live in
 * Application.Current.Resources and are overwritten in place, so pages that bind those keys as
 * dynamic resources pick up the new values.
 */
using Autofac;
using Melbetra.Authentication;
using Melbetra.Handlers;
using Melbetra.Interfaces;
using Melbetra.Models;
using Melbetra.Services;
using Melbetra.ViewModels;
using MvvmHelpers;
using Nostromo;
using Nostromo.Extensions;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra {
	public partial class App : Application, IPageNavigator, IPopupNavigation {

		/// <summary>
		/// Root navigation page that every push, pop and modal call goes through; it stays null
		/// until ReplaceMainPage runs, and the parameterless constructor never calls it.
		/// </summary>
		private NavigationPage mainPage;

		/// <summary>Get the nome dell'app LiMO.</summary>
		public static string AppName {
			get { return "LiMO"; }
		}

		/// <summary>
		/// Definisce la dimensione della larghezza dello schermo del dispositivo.
		/// </summary>
		public static double DisplayScreenWidth;

		/// <summary>
		/// Definisce la dimensione dell'altezza dello schermo del dispositivo.
		/// </summary>
		public static double DisplayScreenHeight;

		/// <summary>
		/// Ottiene o imposta il fattore di scala per la visualizzazione dello schermo.
		/// </summary>
		public static double DisplayScaleFactor;

		/// <inheritdoc cref="IPopupNavigation.PopupStack"/>
		public IReadOnlyList<PopupPage> PopupStack {
			// Always returns an empty list; popups pushed through this class are not tracked here.
			get => Array.Empty<PopupPage>();
		}

		/// <summary>Raised before a popup is pushed to the navigation stack.</summary>
		public event EventHandler<PopupNavigationEventArgs> Pushing;

		/// <summary>Raised after a popup was pushed to the navigation stack.</summary>
		public event EventHandler<PopupNavigationEventArgs> Pushed;

		/// <summary>Raised before a popup is popped from the navigation stack.</summary>
		public event EventHandler<PopupNavigationEventArgs> Popping;

		/// <summary>Raised after a popup was popped from the navigation stack.</summary>
		public event EventHandler<PopupNavigationEventArgs> Popped;

		/// <summary>Google API Key.</summary>
		public static string GoogleApi {
			get { return "YOUR_GOOGLE_API_KEY"; }
		}

		/// <summary>
		/// Token notifica
		/// </summary>
		public string token {get; set;}

		/// <summary>
		/// Piattaforma notifica
		/// </summary>
		public NotificationPlatform notificationPlatform {get; set;}

		/// <summary>Costruttore App.</summary>
		public App() {
			// Loads only the XAML resources and rescales them; no container, navigator or main
			// page is set up on this path.
			InitializeComponent();

			CalculateMeasure();

		}

		/// <summary>
		/// Schermata di navigazione in base ai secondi di stringhe inviati.
		/// </summary>
		/// <param name="landingchoice">Il valore della landingchoice.</param>
		/// <param name="viaggioId">Identificativo viaggio (default: vuoto).</param>
		/// <param name="notificationSrc">Origine notifica (default: vuoto).</param>
		/// <param name="redirectUrl">Redirect url (default: vuoto).</param>
		public void NavigateFromNotification(LandingPages landingchoice, string viaggioId = "", string notificationSrc = "", string redirectUrl = "") {
			// Passes the landing choice, trip id and redirect URL to SetLandingAsync;
			// notificationSrc is not used here.
			SetLandingAsync(landingchoice, viaggioId, redirectUrl);
		}

		/// <summary>Costruttore App.</summary>
		/// <param name="dependencyAssemblies">Dependencies of the entrypoint.</param>
		public App(params Assembly[] dependencyAssemblies) {
			// The licence is registered before InitializeComponent, so it is in place before the
			// XAML is loaded.
			Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense(Globals.SyncfusionKey);

			InitializeComponent();

			// Must follow InitializeComponent, because it reads the measure resources that the
			// XAML has just loaded.
			CalculateMeasure();

			// The SVG icons' colour map (PrimaryColor): the theme's icon colour in place of "color_fill".
			Resources["PrimaryColor"] = new Dictionary<string, string> { { "color_fill", GetColorIcon().ToHex() } };

			// Nostromo is set to use Autofac and to scan this assembly for dependencies and views;
			// each extra assembly passed in is scanned the same way before Init completes the
			// setup.
			NostromoSettings settings = NostromoApp.Setup()
				.UseAutofacContainer()
				.UseGenericPlatformViewActivator()
				.RegisterDependenciesInAssemblyOf<App>()
				.RegisterViewsInAssemblyOf<App>();

			foreach (Assembly dependencyAssembly in dependencyAssemblies) {
				settings = settings
					.RegisterAssemblyDependencies(dependencyAssembly)
					.RegisterAssemblyViews(dependencyAssembly);
			}

			settings.Init();

			// Maps each interface the app uses to its concrete service type; these registrations
			// are made after settings.Init has run.
			NostromoApp.Container.Register<IMelbetraWS, MelbetraWSClient>();
			NostromoApp.Container.Register<IMelbetraViaggiAPI, MelbetraViaggiAPIService>();
			NostromoApp.Container.Register<IViaggioPersistence, ViaggioPersistenceService>();
			NostromoApp.Container.Register<IRilevazionePresenzePersistence, RilevazionePresenzePersistenceService>();
			NostromoApp.Container.Register<IConfigurationPersistence, ConfigurationPersistenceService>();
			NostromoApp.Container.Register<IMelbetraPaymentAPI, MelbetraPaymentAPIService>();
			NostromoApp.Container.Register<IMelbetraPasseggeriAPI, MelbetraPasseggeriAPIService>();
			NostromoApp.Container.Register<IMelbetraRilevazionePresenzeAPI, MelbetraRilevazionePresenzeAPIService>();
			NostromoApp.Container.Register<IAzureStorage, AzureStorageService>();
			NostromoApp.Container.Register<INotificationPersistence, NotificationPersistenceService>();
			NostromoApp.Container.Register<INotificationRegister, NotificationRegisterService>();
			NostromoApp.Container.Register<IAppCatalog, TranslateExtension>();
			NostromoApp.Container.Register<IUserPersistence, UserPersistenceService>();
			NostromoApp.Container.Register<IRalneTra, RalneTraService>();
			NostromoApp.Container.Register<Authentication.Authentication>(true);
			NostromoApp.Container.Register<RestAuthenticator>(true);
			// The App instance itself is registered as the popup navigator, so resolving
			// IPopupNavigation returns this object with its PopupPushAsync and PopupPopAsync.
			NostromoApp.Container.Register<IPopupNavigation>(this);
			NostromoApp.Container.Register<IUserCommandService, UserCommandService>();
			NostromoApp.Container.Register<ISettingsPersistence, SettingsPersistence>();
			NostromoApp.Container.Register<IThemePersistence, ThemePersistenceService>();
			NostromoApp.Container.Register<IThemeService, ThemeAPIService>();
			NostromoApp.Container.Register<IViaggioCarPoolingPersistence, ViaggioCarPoolingPersistenceService>();
			NostromoApp.Container.Register<IMelbetraClientiAPI, MelbetraClientiAPIService>();
			NostromoApp.Container.Register<ICacheService, CacheService>();
			NostromoApp.Container.Register<IMelbetraAutistiAPIService, MelbetraAutistiAPIService>();
			NostromoApp.Container.Register<IMelbetraMezziAPIService, MelbetraMezziAPIService>();
			NostromoApp.Container.Register<IMelbetraBillyAPI, MelbetraBillyAPIService>();
			NostromoApp.Container.Register<IMelbetraAziendeAPI, MelbetraAziendeAPIService>();
			NostromoApp.Container.Register<IAppSettingsHandler, AppSettingsHandler>();

			// The sync page is the first root. Its view model comes from the given factory,
			// Nostromo finds its view, and it navigates through this App before ReplaceMainPage
			// wraps it in the NavigationPage.
			var vm = Nostromo.Build.ViewModel<SyncPageViewModel>(() => new SyncPageViewModel(false, null));
			Page sync = Nostromo.Build.View<Page>(vm);
			sync.BindingContext = vm;

			vm.Navigator = this;
			ReplaceMainPage(sync);
		}

		/// <summary>
		/// Calcolo delle misure.
		/// </summary>
		private void CalculateMeasure() {

			// Keys are matched case-insensitively on the rcm_ prefix and copied with ToList, so
			// the loop can write to the resource dictionary without changing the collection it is
			// enumerating.
			List<string> tipiMisure;

			//recupero delle misure nel RCM
			tipiMisure = Application.Current.Resources.Keys.Where(k => k.ToLower().StartsWith("rcm_")).ToList();

			//sostituisce le misure
			foreach (string misuraKey in tipiMisure) {

				// Each key is scaled once per constructor call; scaling the same resources again
				// would multiply them by the screen factor a second time.
				replaceMeasures(misuraKey);
			}
		}

		/// <summary>
		/// Sostituisce la misura inserita nel RCM.
		/// </summary>
		/// <param name="resKey"></param>
		private void replaceMeasures(string resKey) {

			// The segment after the first underscore selects the type; for a key such as
			// rcm_th_margin it is th.
			string tipoMisura = resKey.Split('_')[1];

			// Every case scales by DisplayScreenHeight / 812, so 812 is the reference height: with
			// a height of 1624, a value of 10 becomes 20. If DisplayScreenHeight is still 0 when
			// this runs, every value becomes 0.
			switch (tipoMisura) {
				case "th":
					// Each side of the Thickness is scaled separately, and a new Thickness
					// replaces the old one.
					Thickness myThickness = (Thickness)Application.Current.Resources[resKey];
					double left = ((myThickness.Left * DisplayScreenHeight) / 812);
					double top = ((myThickness.Top * DisplayScreenHeight) / 812);
					double right = ((myThickness.Right * DisplayScreenHeight) / 812);
					double bottom = ((myThickness.Bottom * DisplayScreenHeight) / 812);
					Thickness th = new Thickness(left, top, right, bottom);
					Application.Current.Resources[resKey] = th;
					break;
				case "int":
					// The resource must hold a boxed short or the unboxing cast throws; the scaled
					// result is written back as a double, so the key's value type changes.
					short myInt = (short)Application.Current.Resources[resKey];
					double myInt_value = ((myInt * DisplayScreenHeight) / 812);
					Application.Current.Resources[resKey] = myInt_value;
					break;
				case "float":
					// The same applies to float: the resource must hold a boxed float, and a
					// double is written back.
					float myFloat = (float)Application.Current.Resources[resKey];
					double myFloat_value = ((myFloat * DisplayScreenHeight) / 812);
					Application.Current.Resources[resKey] = myFloat_value;
					break;
				default:
					// Any other type segment expects the resource to hold a boxed double.
					double myDouble = (double)Application.Current.Resources[resKey];
					double myValDouble = ((myDouble * DisplayScreenHeight) / 812);
					Application.Current.Resources[resKey] = myValDouble;
					break;
			}
		}

		/// <summary>On Sleep</summary>
		protected override void OnSleep() {
			// Handle when your app sleeps
		}

		/// <summary>On Resume</summary>
		protected override void OnResume() {
			// Resume is forwarded to the visible ViewPage, which is either the top page of the
			// stack or, for a MasterDetailPage, its Detail page; other page types receive nothing.
			if (mainPage.CurrentPage is ViewPage) {
				(mainPage.CurrentPage as ViewPage).OnResume();
			}else if (mainPage.CurrentPage is MasterDetailPage) {
				MasterDetailPage currentPage = (mainPage.CurrentPage as MasterDetailPage);
				if (currentPage != null) {
					if (currentPage.Detail is ViewPage) {
						(currentPage.Detail as ViewPage).OnResume();
					}
				}
			}
			// Handle when your app resumes
		}

		/// <summary>
		/// Definisce il tema da utilizzare all'interno dell'app.
		/// </summary>
		/// <param name="theme">La colorazione da applicare all'interno dell'applicazione.</param>
		public void SetTheme(Theme theme) {
			// Each theme string is parsed with Color.FromHex and written over the matching
			// resource key, so pages that use these keys as dynamic resources redraw in the new
			// colours.
			Application.Current.Resources["Primary"] = Color.FromHex(theme.Primary);
			Application.Current.Resources["PrimaryDark"] = Color.FromHex(theme.PrimaryDark);
			Application.Current.Resources["PrimaryDarkScuro"] = Color.FromHex(theme.PrimaryDarkScuro);
			Application.Current.Resources["PrimaryDarkLight"] = Color.FromHex(theme.PrimaryDarkLight);
			Application.Current.Resources["Accent"] = Color.FromHex(theme.Accent);
			Application.Current.Resources["SelezioneMezzoColor"] = Color.FromHex(theme.SelezioneMezzoColor);
			Application.Current.Resources["PrimaryDarkDisabled"] = Color.FromHex(theme.PrimaryDarkDisabled);
			Application.Current.Resources["PrimaryDarkTextDisabled"] = Color.FromHex(theme.PrimaryDarkTextDisabled);
			Application.Current.Resources["PrimaryDarkBlackTextDisabled"] = Color.FromHex(theme.PrimaryDarkBlackTextDisabled);
			Application.Current.Resources["PrimaryWithAlpha006"] = Color.FromHex(theme.PrimaryWithAlpha006);
		}

		/// <summary>Restituisce il colore primario usato per le icone.</summary>
		public Color GetColorIcon() {
			// The cast throws if Primary is not a Color resource; the constructor calls this only
			// after InitializeComponent, so the key is already loaded.
			return (Color)Application.Current.Resources["Primary"];
		}

		/// <inheritdoc cref="IPageNavigator.NavigateToAsync"/>
		public async Task NavigateToAsync(IPageViewModel viewmodel, NavigatorSettings settings) {

			try {
				// An existing navigator is kept; only a view model without one is given this App.
				viewmodel.Navigator = viewmodel.Navigator ?? this;
				Page page = null;
				IParametrizedViewModel parametrizedViewModel = viewmodel as IParametrizedViewModel;
				// When the view model names a view type, the activator maps it to a page type that
				// is created directly. The as cast yields null if that type is not a Page, and
				// Nostromo then builds the view from the view model itself.
				if (parametrizedViewModel?.TypeForView != null) {
					IPlatformViewActivator activator = Container.Default.Resolve<IPlatformViewActivator>();
					page = Activator.CreateInstance(activator.GetViewTypeForModel(parametrizedViewModel?.TypeForView)) as Page;
				}

				if (page == null) {
					page = Nostromo.Build.View<Page>(viewmodel);
				}
				page.BindingContext = viewmodel;
				if (settings.IsModal) {
					// For modal navigation the page is wrapped in a ModalNavigator, which becomes
					// the view model's navigator, so its later navigation calls act inside the
					// modal.
					ModalNavigator modal = new ModalNavigator(page);
					viewmodel.Navigator = modal;
					await mainPage.Navigation.PushModalAsync(modal, true);
				}
				else {
					try {
						// Exceptions from this push are caught here and dropped, so they never
						// reach the outer alert.
						await mainPage.PushAsync(page, settings.UsePlatformAnimation);
					}
					catch (Exception) {
					}
				}
			}
			catch (Exception e) {
				// Any other failure is shown to the user with the full exception text instead of
				// being thrown to the caller.
				await mainPage.DisplayAlert("Error creating page", e.ToString(), "Cancel");
			}
		}

		/// <inheritdoc cref="IPageNavigator.BackAsync" />
		public async Task BackAsync(NavigatorSettings settings) {
			// The cast gives null for a plain NavigatorSettings; PopToRoot then counts as false
			// and a single page is popped.
			NavigationSettings set = settings as NavigationSettings;
			if (settings.IsModal) {
				await mainPage.Navigation.PopModalAsync(true);
			}
			else {
				if (set?.PopToRoot == true) {
					if (set.NewRoot != null) {
						// With a new root, the whole stack is discarded: a page is built for
						// NewRoot, which navigates through this App, and ReplaceMainPage makes it
						// the only page.
						Page page = Nostromo.Build.View<Page>(set.NewRoot);
						page.BindingContext = set.NewRoot;
						set.NewRoot.Navigator = this;
						ReplaceMainPage(page);
					}
					else {
						// Without a new root, every page above the current root is popped.
						await mainPage.PopToRootAsync(settings.UsePlatformAnimation);
					}
				}
				else {

					await mainPage.PopAsync(settings.UsePlatformAnimation);

				}
			}
		}

		/// <summary>Sostituisce la pagina principale con una nuova pagina di navigazione.</summary>
		public void ReplaceMainPage(Page page) {
			if (mainPage != null) {

				mainPage = null;
			}

			// After this call the field and Application.MainPage refer to the same NavigationPage,
			// which the navigation methods rely on.
			mainPage = new NavigationPage(page);

			MainPage = mainPage;
		}

		/// <inheritdoc cref="IPopupNavigation.PopupPushAsync"/>
		public async Task PopupPushAsync(IPageViewModel viewmodel, bool animate = true) {
			// Uses the same view lookup as NavigateToAsync but expects a PopupPage and always
			// pushes it modally inside a ModalNavigator.
			try {
				viewmodel.Navigator = viewmodel.Navigator ?? this;
				PopupPage page = null;
				IParametrizedViewModel parametrizedViewModel = viewmodel as IParametrizedViewModel;
				if (parametrizedViewModel?.TypeForView != null) {
					IPlatformViewActivator activator = Container.Default.Resolve<IPlatformViewActivator>();
					page = Activator.CreateInstance(activator.GetViewTypeForModel(parametrizedViewModel?.TypeForView)) as PopupPage;
				}

				if (page == null) {
					page = Nostromo.Build.View<PopupPage>(viewmodel);
				}
				page.BindingContext = viewmodel;

				ModalNavigator modal = new ModalNavigator(page);
				viewmodel.Navigator = modal;
				await mainPage.Navigation.PushModalAsync(modal, true);
			}
			catch (Exception e) {
				await mainPage.DisplayAlert("Error creating page", e.ToString(), "Cancel");
			}
		}

		/// <inheritdoc cref="IPopupNavigation.PopupPopAsync"/>
		public async Task PopupPopAsync(bool animate = true) {
			// Removes the top modal page, which is the ModalNavigator from PopupPushAsync only
			// when that popup is the latest modal.
			await mainPage.Navigation.PopModalAsync(true);
		}
	}
}
