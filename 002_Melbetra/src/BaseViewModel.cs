/*
 * Sets up the shared base of the app's view-models. The constructor resolves each service into a
 * settable property, builds the icon colour map from the running App, and wraps the navigator's
 * pop calls in two commands. Title and CurrentAzienda notify bindings through ReactiveUI. The
 * helpers dial, compose mail, open the terms page, ask a question in a popup and name profile
 * photos, and several of them read the stored company or the current one. Building a view-model
 * also needs Application.Current to be the app's App, because the constructor casts it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Interfaces;
using Melbetra.ViewModels;
using Nostromo;
using Nostromo.Navigation;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melbetra
{
    /// <summary>
    /// Base of the app's view-models. The services come from the Nostromo container when the
    /// view-model is built, so every service must be registered before the first view-model.
    /// </summary>
    public class BaseViewModel : Nostromo.ViewModel, IResumablePageViewModel
    {
        private string title;
        private RalneTra.Models.Azienda currentAzienda;

        public BaseViewModel()
        {
            // Each service is resolved once and kept for the view-model's lifetime. Because the
            // properties have public setters, a caller can swap one after construction.
            Catalog = Container.Default.Resolve<IAppCatalog>();
            UserPersistence = Container.Default.Resolve<IUserPersistence>();
            ViaggioPersistence = Container.Default.Resolve<IViaggioPersistence>();
            ViaggioCarPoolingPersistence = Container.Default.Resolve<IViaggioCarPoolingPersistence>();
            ConfigurationPersistence = Container.Default.Resolve<IConfigurationPersistence>();
            SettingsPersistence = Container.Default.Resolve<ISettingsPersistence>();
            ThemePersistence = Container.Default.Resolve<IThemePersistence>();
            NotificationPersistence = Container.Default.Resolve<INotificationPersistence>();
            RilevazionePresenzePersistence = Container.Default.Resolve<IRilevazionePresenzePersistence>();
            APIService = Container.Default.Resolve<IRalneTra>();
            ViaggiAPIService = Container.Default.Resolve<IMelbetraViaggiAPI>();
            MelbetraWS = Container.Default.Resolve<IMelbetraWS>();
            AziendeAPIService = Container.Default.Resolve<IMelbetraAziendeAPI>();
            AutistiAPIService = Container.Default.Resolve<IMelbetraAutistiAPIService>();
            MezziAPIService = Container.Default.Resolve<IMelbetraMezziAPIService>();
            ClientiAPIService = Container.Default.Resolve<IMelbetraClientiAPI>();
            BillyAPIService = Container.Default.Resolve<IMelbetraBillyAPI>();
            RilevazionePresenzeAPIService = Container.Default.Resolve<IMelbetraRilevazionePresenzeAPI>();
            AzureStorageService = Container.Default.Resolve<IAzureStorage>();
            CacheService = Container.Default.Resolve<ICacheService>();
            UserCommandService = Container.Default.Resolve<IUserCommandService>();
            AppSettingsHandler = Container.Default.Resolve<IAppSettingsHandler>();
            FirebaseTrackerService = Container.Default.Resolve<IFirebaseTracker>();
            KeyboardHelper = Container.Default.Resolve<IKeyboardHelper>();
            Auth = Container.Default.Resolve<Authentication.Authentication>();

            // The SVG icons replace the text "color_fill" with the theme's icon colour.
            IconColor = new Dictionary<string, string>
            {
                { "color_fill", ((App)Application.Current).GetColorIcon().ToHex() },
            };
            // ReactiveCommand reports that it cannot execute while its task is running, so a
            // second tap during a pop does not pop again.
            CloseCommand = ReactiveCommand.CreateFromTask(() => Navigator.PopAsync());
            CloseModalCommand = ReactiveCommand.CreateFromTask(() => Navigator.PopModalAsync());
        }

        public IAppCatalog Catalog { get; set; }
        public IUserPersistence UserPersistence { get; set; }
        public IViaggioPersistence ViaggioPersistence { get; set; }
        public IViaggioCarPoolingPersistence ViaggioCarPoolingPersistence { get; set; }
        public IConfigurationPersistence ConfigurationPersistence { get; set; }
        public ISettingsPersistence SettingsPersistence { get; set; }
        public IThemePersistence ThemePersistence { get; set; }
        public INotificationPersistence NotificationPersistence { get; set; }
        public IRilevazionePresenzePersistence RilevazionePresenzePersistence { get; set; }
        public IRalneTra APIService { get; set; }
        public IMelbetraViaggiAPI ViaggiAPIService { get; set; }
        public IMelbetraWS MelbetraWS { get; set; }
        public IMelbetraAziendeAPI AziendeAPIService { get; set; }
        public IMelbetraAutistiAPIService AutistiAPIService { get; set; }
        public IMelbetraMezziAPIService MezziAPIService { get; set; }
        public IMelbetraClientiAPI ClientiAPIService { get; set; }
        public IMelbetraBillyAPI BillyAPIService { get; set; }
        public IMelbetraRilevazionePresenzeAPI RilevazionePresenzeAPIService { get; set; }
        public IAzureStorage AzureStorageService { get; set; }
        public ICacheService CacheService { get; set; }
        public IUserCommandService UserCommandService { get; set; }
        public IAppSettingsHandler AppSettingsHandler { get; set; }
        public IFirebaseTracker FirebaseTrackerService { get; set; }
        public IKeyboardHelper KeyboardHelper { get; set; }
        public Authentication.Authentication Auth { get; set; }

        /// <summary>
        /// RaiseAndSetIfChanged raises PropertyChanged only when the new value differs, so setting
        /// the same title again refreshes nothing.
        /// </summary>
        public string Title
        {
            get => title;
            set => this.RaiseAndSetIfChanged(ref title, value);
        }

        /// <summary>
        /// SendMailToAzienda reads this for its recipient, so the page must set it before offering
        /// that action.
        /// </summary>
        public RalneTra.Models.Azienda CurrentAzienda
        {
            get => currentAzienda;
            set => this.RaiseAndSetIfChanged(ref currentAzienda, value);
        }

        /// <summary>
        /// The colour is read once in the constructor, so a theme change shows only in view-models
        /// built later, unless the dictionary is replaced.
        /// </summary>
        public Dictionary<string, string> IconColor { get; set; }

        public ICommand CloseCommand { get; set; }

        public ICommand CloseModalCommand { get; set; }

        /// <summary>
        /// This is the IResumablePageViewModel hook. The base returns a completed task, so a
        /// view-model with nothing to do on resume need not override it.
        /// </summary>
        public virtual Task OnResume() => Task.CompletedTask;

        /// <summary>Lets derived view-models write RaiseAndSetIfChanged without "this.".</summary>
        protected T RaiseAndSetIfChanged<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) =>
            IReactiveObjectExtensions.RaiseAndSetIfChanged(this, ref field, value, propertyName);

        /// <summary>Calls the number; with no number there is nobody to call.</summary>
        public void MakeCall(string number)
        {
            // Whitespace counts as no number, so " " opens no dialer.
            if (!string.IsNullOrWhiteSpace(number))
            {
                PhoneDialer.Open(number);
            }
        }

        public void MakeCallToMelbetra()
        {
            // If Globals.MelbetraContactNumber is empty, this dials nothing, through the check in
            // MakeCall.
            MakeCall(Globals.MelbetraContactNumber);
        }

        /// <summary>
        /// The body is always empty, and to is passed as the only recipient.
        /// </summary>
        public Task SendMailTo(string to, string subject) => Email.ComposeAsync(subject, string.Empty, to);

        /// <summary>
        /// The subject is empty too. The recipient is null when CurrentAzienda is null.
        /// </summary>
        public Task SendMailToAzienda() => SendMailTo(CurrentAzienda?.Email, string.Empty);

        /// <summary>Opens the terms and privacy page in the app's language.</summary>
        public Task NavigateToPrivacy()
        {
            // The language is lowered before the compare, so "IT" picks the Italian page, and any
            // other language, such as "de", gets the English one.
            string language = Catalog.GetLanguage().ToLower().Equals("it") ? "it" : "en";
            return Browser.OpenAsync($"https://storage.example/appdata/termini_condizioni/{language}_terms_conditions.html");
        }

        /// <summary>Asks a question in a popup; the chosen answer goes to the callback once the popup has closed.</summary>
        public Task OpenPopupAskPage(string question, List<string> answers, Func<string, Task> callback) =>
            Container.Default.Resolve<IPopupNavigation>().PopupPushAsync(Build.ViewModel(() => new AskPageViewModel(question, answers, callback)));

        /// <summary>The name of a profile photo in storage: the kind of user, its id and its company.</summary>
        public string FormatStringForPhotoName(int id, bool isCliente) =>
            $"{(isCliente ? "cliente" : "autista")}_{UserPersistence.GetStoredAzienda()?.Id}_{id}";
    }
}
