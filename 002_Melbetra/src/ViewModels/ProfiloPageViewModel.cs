/*
 * Backs the user profile page. The constructor reads the stored user once and works out what the
 * page shows: initials, contact fields, which sections and buttons are visible, and the language,
 * currency and notification-language lists. Each time the page shows, Appearing loads the credit
 * and the profile photo from remote services, then subscribes to currency and
 * notification-language changes; Disappearing disposes those subscriptions. Commands open the
 * payment and billing pages, pick and upload a photo, change the app language and delete the
 * account; deleting ends in Logout, which clears local data and replaces the root page. Much of
 * the behavior splits on whether the user has the "autista" grant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Melbetra.Authentication;
using Melbetra.Helpers;
using Melbetra.Models;
using Newtonsoft.Json;
using Nostromo;
using Nostromo.Navigation;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    public class ProfiloPageViewModel : BaseViewModel
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { this.RaiseAndSetIfChanged(ref name, value); }
        }

        private string initialsName;
        public string InitialsName
        {
            get { return initialsName; }
            set { this.RaiseAndSetIfChanged(ref initialsName, value); }
        }

        /// <summary>
        /// Surname, Email and Phone are plain auto-properties, so setting them raises no change
        /// notification. SaveUser sends their current values.
        /// </summary>
        public string Surname { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        /// <summary>
        /// Set once in the constructor from the "autista" grant. It selects the phone fallback,
        /// which sections are visible, where the photo is stored, and whether notification-language
        /// changes are sent.
        /// </summary>
        public bool IsAutistaMode { get; set; }

        private bool photoVisible;
        public bool PhotoVisible
        {
            get { return photoVisible; }
            set { this.RaiseAndSetIfChanged(ref photoVisible, value); }
        }

        private bool showPayment;
        public bool ShowPayment
        {
            get { return showPayment; }
            set { this.RaiseAndSetIfChanged(ref showPayment, value); }
        }

        private bool showFatturazione;
        public bool ShowFatturazione
        {
            get { return showFatturazione; }
            set { this.RaiseAndSetIfChanged(ref showFatturazione, value); }
        }

        private string imageProfilePath;
        public string ImageProfilePath
        {
            get { return imageProfilePath; }
            set { this.RaiseAndSetIfChanged(ref imageProfilePath, value); }
        }

        /// <summary>
        /// Read once in the constructor and never reassigned. Every method takes its ids and grants
        /// from it.
        /// </summary>
        private readonly Registration CurrentUser;

        public ICommand GoToPagamentiCommand { get; set; }
        public ICommand GoToDatiFatturazioneCommand { get; set; }
        public ICommand TakePhotoCommand { get; set; }
        public ICommand DeleteUserCommand { get; set; }
        public ICommand UpdateLanguageCommand { get; set; }

        private bool hasCredito;
        public bool HasCredito
        {
            get { return hasCredito; }
            set { this.RaiseAndSetIfChanged(ref hasCredito, value); }
        }

        private decimal credito;
        public decimal Credito
        {
            get
            {
                return credito;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref credito, value);
                // Every change to Credito rebuilds the display text. Math.Round on a decimal
                // rounds half to even, so 12.345 gives "€ 12.34" and 12.355 gives "€ 12.36".
                CreditoText = $"€ {Math.Round(Credito, 2)}";
            }
        }

        private string creditoText;
        public string CreditoText
        {
            get { return creditoText; }
            set { this.RaiseAndSetIfChanged(ref creditoText, value); }
        }

        private List<Language> _languages;
        public List<Language> Languages
        {
            get { return _languages; }
            set { this.RaiseAndSetIfChanged(ref _languages, value); }
        }

        private Language selectedLanguage;
        public Language SelectedLanguage
        {
            get { return selectedLanguage; }
            set { this.RaiseAndSetIfChanged(ref selectedLanguage, value); }
        }

        public bool ShowDeleteUserButton { get; set; }

        /// <summary>
        /// Shared by goToPagamenti and goToDatiFatturazione. While either push is awaited, both
        /// ignore further taps, so a double tap cannot stack two pages.
        /// </summary>
        bool commandInExecution = false;

        public ProfiloPageViewModel()
        {
            supportedLanguages = new List<string>() { "it", "en", "fr" };
            // Builds one Language per supported code, in the order "it", "en", "fr".
            Languages = supportedLanguages.Select(code => new Language { code = code }).ToList();
            // The match ignores case, so a catalog language of "IT" selects the "it" entry. If
            // nothing matches, SelectedLanguage stays null.
            SelectedLanguage = Languages.FirstOrDefault(l => l.code.Equals(Catalog.GetLanguage(), StringComparison.OrdinalIgnoreCase));
            CurrentUser = UserPersistence.GetStoredUser();

            IsAutistaMode = CurrentUser.lrm.Grants.Contains("autista");

            // The delete button shows only for users with neither the "autista" nor the "admin"
            // grant.
            ShowDeleteUserButton = !CurrentUser.lrm.Grants.Contains("autista") && !CurrentUser.lrm.Grants.Contains("admin");

            // Billing details show only for a user that is not a company and not in autista mode.
            // Either condition alone hides them.
            ShowFatturazione = true;
            if (CurrentUser.iscompany)
            {
                ShowFatturazione = false;
            }

            if (IsAutistaMode)
            {
                ShowFatturazione = false;
            }

            ShowPayment = !IsAutistaMode;


            Surname = CurrentUser.surname;
            string firstLetterSurname = "";
            // For a name starting with X and a surname starting with Z, InitialsName becomes "X
            // Z". An empty surname gives "X " with a trailing space.
            if (!String.IsNullOrEmpty(Surname))
            {
                firstLetterSurname = Surname.FirstOrDefault().ToString();
            }
            Name = CurrentUser.name;
            string firstLetterName = "";
            if (!String.IsNullOrEmpty(Name))
            {
                firstLetterName = Name.FirstOrDefault().ToString();
            }

            InitialsName = $"{firstLetterName} {firstLetterSurname}";
            // The ?? falls back to company_email only when email is null. An empty string is kept.
            Email = CurrentUser.email ?? CurrentUser.company_email;
            Phone = CurrentUser.phone;
            // In autista mode, a phone that is null, empty or whitespace is replaced by the
            // autista's Cellulare.
            if (string.IsNullOrWhiteSpace(Phone) && IsAutistaMode)
            {
                Phone = CurrentUser.autista.Cellulare;
            }

            // Each command wraps one private method. A ReactiveCommand cannot run again while its
            // own task is still running.
            GoToPagamentiCommand = ReactiveCommand.CreateFromTask(async () => await goToPagamenti());
            GoToDatiFatturazioneCommand = ReactiveCommand.CreateFromTask(async () => await goToDatiFatturazione());
            TakePhotoCommand = ReactiveCommand.CreateFromTask(async () => await takePhoto());
            DeleteUserCommand = ReactiveCommand.CreateFromTask(async () => await deleteUser());
            UpdateLanguageCommand = ReactiveCommand.CreateFromTask(async () => await UpdateLanguage());

            PhotoVisible = false;
            ImageProfilePath = "";

            // A user with a cliente record gets a photo name built from the cliente id, even if an
            // autista record also exists. Only otherwise is the autista id used.
            if (CurrentUser.cliente != null)
            {
                photoProfileName = FormatStringForPhotoName(CurrentUser.cliente.IDCliente, true);
            }
            else if (CurrentUser.autista != null)
            {
                photoProfileName = FormatStringForPhotoName(CurrentUser.autista.IDAutista, false);
            }

            // One entry per ValuteListini member, formatted as "symbol - Name". The currency
            // subscription in Appearing splits on that dash to get the name back.
            Valute = Enum.GetValues(typeof(ValuteListini))
                  .OfType<ValuteListini>()
                  .Select(v => $"{CurrencyHelper.GetCurrencySymbol(v)} - {v}")
                  .ToList();

            var notificationLanguage = ConfigurationPersistence.GetConfigurationValue("NotificationLanguage");
            NotificationLanguages = new List<string> { "Italiano", "English" };
            // The stored two-letter code is mapped to a display name. Any value other than "IT",
            // including null, shows as "English".
            NotificationLanguageSelected = getLanguageFromTwoDigitLanguage(notificationLanguage);
        }

        private string getLanguageFromTwoDigitLanguage(string twoDigitLanguage)
        {
            // The match is case-sensitive, so "it" falls to the default and returns "English".
            switch (twoDigitLanguage)
            {
                case "IT":
                    return "Italiano";
                case "EN":
                default:
                    return "English";
            }
        }

        private string getTwoDigitLanguageFromLanguage(string language)
        {
            // The reverse of the mapping above. Any unknown display name, including null, is sent
            // as "EN".
            switch (language)
            {
                case "Italiano":
                    return "IT";
                case "English":
                default:
                    return "EN";
            }
        }

        /// <summary>
        /// Appearing checks this flag and skips reloading the stored photo while a pick or upload
        /// is running, so the reload cannot replace the new image.
        /// </summary>
        bool isTakingPhoto;
        private readonly string photoProfileName;
        /// <summary>
        /// In autista mode this relies on Appearing having already loaded the autista field.
        /// </summary>
        async Task takePhoto()
        {
            isTakingPhoto = true;

            // The action sheet returns the chosen label. The branches below compare it with the
            // same catalog strings, so cancelling matches neither and no photo is taken.
            string action = await UserDialogs.Instance.ActionSheetAsync(
                Catalog.GetValue("ChooseCameraOrLibraryTitleText"),
                Catalog.GetValue("ChooseCameraOrLibraryCancel"),
                null,
                null,
                new[] { Catalog.GetValue("CameraOptions"), Catalog.GetValue("LibraryOptions") });

            Plugin.Media.Abstractions.MediaFile photo = null;

            try
            {
                if (action.Equals(Catalog.GetValue("CameraOptions")))
                {
                    photo = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Front,
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                    });
                }
                else if (action.Equals(Catalog.GetValue("LibraryOptions")))
                {
                    photo = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                    {
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                    });
                }

                // The loading dialog is disposed when the try block ends, after the upload and any
                // update finish.
                using var loading = UserDialogs.Instance.Loading();
                await Task.Delay(200); //workaround per bug plugin

                if (photo != null)
                {
                    if (IsAutistaMode)
                    {
                        // A Guid is assigned only the first time, so later uploads reuse the same
                        // blob name "foto_autista_{Guid}.jpg". UpdateAutista below saves the Guid
                        // together with the new photo URL.
                        if (!autista.Guid.HasValue)
                        {
                            autista.Guid = Guid.NewGuid();
                        }
                        var uploadResult = await AzureStorageService.UploadFile(photo.GetStream(), $"foto_autista_{autista.Guid}.jpg"
                                                        , null);
                        // An empty or whitespace upload result counts as a failure: the image
                        // path, the record and PhotoVisible stay as they were.
                        if (!string.IsNullOrWhiteSpace(uploadResult))
                        {
                            ImageProfilePath = uploadResult;
                            autista.FotoAutista = uploadResult;
                            await AutistiAPIService.UpdateAutista(CurrentUser.autista.ID_Azienda, autista);
                            PhotoVisible = true;
                        }
                    }
                    else
                    {
                        // Non-autista photos are stored under the name computed in the
                        // constructor. No record is updated; Appearing later checks storage for
                        // that name.
                        var uploadResult = await AzureStorageService.UploadFile(photo.GetStream(), $"{photoProfileName}.jpg"
                                                   , null);
                        if (!string.IsNullOrWhiteSpace(uploadResult))
                        {
                            ImageProfilePath = uploadResult;
                            PhotoVisible = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the picker, the upload or the update ends here with the same
                // alert, and the flag below is still cleared.
                await UserDialogs.Instance.AlertAsync(Catalog.GetValue("PermissionNotAllowedAlertText"));
            }

            isTakingPhoto = false;
        }

        /// <summary>
        /// Subscriptions created in Appearing and disposed in Disappearing. Without the disposal,
        /// every reappearance would add another subscription and repeat each save.
        /// </summary>
        IDisposable token;
        IDisposable tokenLanguage;
        /// <summary>
        /// Loaded in Appearing in autista mode. takePhoto changes it and sends it back with
        /// UpdateAutista.
        /// </summary>
        AutistiModel autista;

        public override async Task Appearing()
        {
            await base.Appearing();

            #region credito
            // A thrown call is turned into a failed response, so a credit error does not stop the
            // photo and subscription steps below.
            CreditResponse response = null;
            try
            {
                response = await APIService.GetCredito(new CreditRequest()
                {
                    idazienda = CurrentUser.cliente.ID_Azienda.ToString(),
                    idcliente = CurrentUser.cliente.IDCliente.ToString()
                });
            }
            catch (Exception ex)
            {
                response = new CreditResponse()
                {
                    success = false,
                    message = ex.Message
                };
            }

            if (response?.success == true)
            {
                var card = JsonConvert.DeserializeObject<CreditModel>(response.payload.ToString());
                // HasCredito is only ever set to true here. A zero or negative amount leaves both
                // HasCredito and Credito unchanged.
                if (card.Importo > 0)
                {
                    HasCredito = true;
                    Credito = card.Importo;
                }
            }
            #endregion

            if (!isTakingPhoto)
            {
                using var loading = UserDialogs.Instance.Loading();
                await Task.Delay(200); //workaround per bug plugin


                // Autista photos come from the FotoAutista field of the remote record. Other
                // users' photos are looked up in storage by the photo name.
                if (IsAutistaMode)
                {
                    autista = await AutistiAPIService.GetAutistaById(CurrentUser.autista.IDAutista.ToString());
                    if (!string.IsNullOrWhiteSpace(autista.FotoAutista))
                    {
                        ImageProfilePath = autista.FotoAutista;
                        PhotoVisible = true;
                    }
                }
                else
                {
                    bool exists = await AzureStorageService.CheckPhotoExists($"{photoProfileName}.jpg");
                    if (exists)
                    {
                        var photoProfilePath = AzureStorageService.GetPhoto($"{photoProfileName}.jpg");
                        if (!string.IsNullOrWhiteSpace(photoProfilePath))
                        {
                            ImageProfilePath = photoProfilePath;
                            PhotoVisible = true;
                        }
                    }
                }
            }


            // The initial selection is the first list entry whose text contains the stored
            // currency's name.
            var valuta = SettingsPersistence.GetCurrency();
            SelectedValuta = Valute.FirstOrDefault(v => v.Contains(valuta.ToString()));
            // WhenAnyValue emits the current value as soon as it subscribes, so the selected
            // currency is saved once on every Appearing and again on each change.
            token = this.WhenAnyValue(vm => vm.SelectedValuta)
                  .Subscribe(currency =>
                  {
                      // For "S - Name", the split gives "S " and " Name". The last part, trimmed,
                      // is turned back into a currency and saved.
                      string[] splittedCurrency = currency.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                      if (!string.IsNullOrWhiteSpace(splittedCurrency.Last()))
                      {
                          var valuta = CurrencyHelper.GetValutaFromString(splittedCurrency.Last().Trim());
                          SettingsPersistence.SaveCurrency(valuta);
                      }
                  });

            // This subscription also fires at once with the current selection, so each Appearing
            // of a non-autista user sends the notification language to the server.
            tokenLanguage = this.WhenAnyValue(vm => vm.NotificationLanguageSelected)
                                .Subscribe(async (language) =>
                                {
                                    if (!IsAutistaMode)
                                    {
                                        var conf = ConfigurationPersistence.GetStoredConfiguration();
                                        var twoDigitLanguageSelected = getTwoDigitLanguageFromLanguage(language);
                                        // The code is written into the stored configuration, sent
                                        // to the API, and only then saved locally.
                                        conf["NotificationLanguage"] = twoDigitLanguageSelected;
                                        await APIService.UpdateNotificationLanguage(CurrentUser.idazienda
                                                                                , CurrentUser.cliente.IDCliente.ToString()
                                                                                , twoDigitLanguageSelected);
                                        ConfigurationPersistence.SaveConfiguration(conf);
                                    }
                                });
        }

        /// <summary>
        /// Disposes and clears both subscriptions so the next Appearing can create new ones.
        /// </summary>
        public override Task Disappearing()
        {
            token?.Dispose();
            token = null;
            tokenLanguage?.Dispose();
            tokenLanguage = null;
            return base.Disappearing();
        }

        async Task UpdateLanguage()
        {
            var confirmado = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("AggiornareLinguaText")
                                                    , null
                                                    , Catalog.GetValue("OkButtonText")
                                                    , Catalog.GetValue("AnnullaButtonText"));
            if (confirmado)
            {
                // The code is stored in upper case, for example "fr" becomes "FR". Setting a new
                // sync page as root then reloads the app under that language.
                SettingsPersistence.SaveLanguageSetting(SelectedLanguage.code.ToUpper());
                await Navigator.SetNewRootAsync(
                    Build.ViewModel(() => new SyncPageViewModel(false)
                    ));
            }
        }

        async Task goToPagamenti()
        {
            if (!commandInExecution)
            {
                commandInExecution = true;
                await Navigator.PushAsync(
                    Build.ViewModel(() => new MetodiDiPagamentoPageViewModel(0, true, false)
                    ));
                commandInExecution = false;
            }
        }

        async Task goToDatiFatturazione()
        {
            if (!commandInExecution)
            {
                commandInExecution = true;
                await Navigator.PushAsync(
                    Build.ViewModel(() => new DatiFatturazionePageViewModel()
                    ));
                commandInExecution = false;
            }
        }

        public void SaveUser()
        {
            // Runs on a background task that the caller does not await. InitialsName is updated
            // from that thread.
            System.Threading.Tasks.Task.Run(async () =>
            {
                // Same initials rule as the constructor: first character of each part, with a
                // space between them.
                InitialsName = $"{(string.IsNullOrEmpty(Name) ? "" : Name.Substring(0, 1))} {(string.IsNullOrEmpty(Surname) ? "" : Surname.Substring(0, 1))}";

                var updateUserResponse = APIService.UpdateUser(Name,
                                                               Surname,
                                                               Email,
                                                               Phone,
                                                               CurrentUser.idazienda);

                // Auth.Validate is called only when the update reports success and returns a
                // payload. Its errors are not thrown, because throwError is false.
                if (updateUserResponse.success && updateUserResponse.payload != null)
                {
                    await Auth.Validate(throwError: false);
                }
            });
        }

        async Task deleteUser()
        {
            var shouldDelete = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("ConfirmDeleteUserMessage"));
            if (shouldDelete)
            {
                // Logout runs only if the API reports the account deleted. A refusal leaves the
                // user signed in.
                var isDeleted = await APIService.DeleteUser(CurrentUser.cliente.IDCliente.ToString(), CurrentUser.cliente.ID_Azienda.ToString());
                if (isDeleted)
                {
                    await Logout();
                }
            }
        }

        async Task Logout()
        {
            // Clears local company, configuration, last home and seen-communications data before
            // logging out of authentication.
            UserPersistence.DeleteAzienda();
            ConfigurationPersistence.DeleteConfiguration();
            ConfigurationPersistence.DeleteLastHomeVisualized();
            SettingsPersistence.DeleteComunicazioniViste();
            var auth = Container.Default.Resolve<Authentication.Authentication>();
            await auth.Logout();

            if (UserPersistence.GetIsStagingAmbient())
            {
                // Asked only when the staging flag is stored. Declining keeps the staging
                // environment for the next login.
                var shouldExitStagingAmbient = await UserDialogs.Instance.ConfirmAsync("Uscire anche dall'ambiente di staging?");
                if (shouldExitStagingAmbient)
                {
                    // The staging flags are cleared before each API client updates its base URL,
                    // so the clients are rebuilt with the non-staging address.
                    Globals.IsStaging = false;
                    Configuration.IsStaging = false;
                    UserPersistence.DeleteIsStagingAmbient();
                    APIService.UpdateBaseUrlClient();
                    RilevazionePresenzeAPIService.UpdateBaseUrlClient();
                    ViaggiAPIService.UpdateBaseUrlClient();
                    AziendeAPIService.UpdateBaseUrlClient();
                    ClientiAPIService.UpdateBaseUrlClient();
                    AutistiAPIService.UpdateBaseUrlClient();
                    MezziAPIService.UpdateBaseUrlClient();
                }
            }
            
            // The stored theme is removed last, then a sync page becomes the new root and no page
            // of the old session stays on the stack.
            ThemePersistence.DeleteStoredTheme();
            await Navigator.SetNewRootAsync(
                Build.ViewModel(() => new SyncPageViewModel(false)
                    ));
        }

        private List<string> supportedLanguages;
        /// <summary>
        /// Filled once in the constructor. SelectedValuta is always one of these strings or null.
        /// </summary>
        public List<string> Valute { get; set; }
        /// <summary>
        /// Only "Italiano" and "English" are offered, matching the two-letter codes "IT" and "EN"
        /// used by the mapping methods.
        /// </summary>
        public List<string> NotificationLanguages { get; set; }

        private string selectedValuta;
        public string SelectedValuta
        {
            get { return selectedValuta; }
            set { this.RaiseAndSetIfChanged(ref selectedValuta, value); }
        }

        private string notificationLanguageSelected;
        public string NotificationLanguageSelected
        {
            get { return notificationLanguageSelected; }
            set { this.RaiseAndSetIfChanged(ref notificationLanguageSelected, value); }
        }
    }
}
