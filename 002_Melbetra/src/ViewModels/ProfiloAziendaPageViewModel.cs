/*
 * Backs the company profile page. On each appearance it fetches the company record and its add-on
 * configuration, copies the record into bindable fields, and loads the credential fields only when
 * the add-on flag Billy is set. Edit mode enables the logo command, and leaving edit mode through
 * the edit command restores the fields from CurrentAzienda. Saving rebuilds a company object from
 * the fields and sends it, then sends the credentials when a username is set. The logo and
 * video-pitch flows upload media and set isTakingPhoto, which stops Appearing from resetting the
 * logo during those flows.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using System.Threading.Tasks;

using System.Windows.Input;

using Acr.UserDialogs;

using Melbetra.Authentication;

using Melbetra.Helpers;

using Melbetra.Models;

using Melbetra.Views;

using RalneTra.Models;

using MvvmHelpers;

using Newtonsoft.Json;

using Nostromo;

using Nostromo.Interfaces;

using Plugin.Media;

using Plugin.Media.Abstractions;

using ReactiveUI;

using Xamarin.Essentials;

using Xamarin.Forms;



namespace Melbetra.ViewModels

{

    public class ProfiloAziendaPageViewModel : BaseViewModel

    {

        #region Private Members

        private string ragioneSociale;

        private string codiceAzienda;

        private string telefono;

        private string cellulare;

        private string email;

        private string piva;

        private string codiceFiscale;

        private string citta;

        private string indirizzo;

        private string numeroCivico;

        private string cap;

        private string nazione;

        private string web;

        private string nomeCommerciale;

        private string adeUsername;

        private string adePassword;

        private string adePin;

        private bool photoVisible;

        private string logoAziendaPath;

        private bool editMode;

        private bool showAdeFields;

        private string videoPitchSource;

        private bool videoPitchPresent;

        private string videoPitchButtonText;

        private bool commandInExecution;

        /// <summary>
        /// Set to true at the start of a photo or video flow and cleared when it ends. While it is
        /// true, Appearing leaves LogoAziendaPath and PhotoVisible alone.
        /// </summary>
        private bool isTakingPhoto;

        private string photoLogoName;

        /// <summary>
        /// Loaded in Appearing only when the add-on flag is set, and otherwise stays null. It is
        /// also handed to the subscription page.
        /// </summary>
        private AdeCredentials adeCredentials = null;

        /// <summary>
        /// Refetched on every Appearing. A null value is treated as add-on off everywhere it is
        /// read.
        /// </summary>
        private ConfigurazioneAddons addons = null;

        /// <summary>
        /// Holds one entry of Valute, in the "symbol - name" form.
        /// </summary>
        private string selectedValuta;

        /// <summary>
        /// Holds the SelectedValuta subscription made in Appearing.
        /// </summary>
        private IDisposable token = null;

        #endregion



        #region Public Members

        public string RagioneSociale

        {

            get => ragioneSociale;

            set => this.RaiseAndSetIfChanged(ref ragioneSociale, value);

        }



        public string CodiceAzienda

        {

            get => codiceAzienda;

            set => this.RaiseAndSetIfChanged(ref codiceAzienda, value);

        }



        public string Telefono

        {

            get => telefono;

            set => this.RaiseAndSetIfChanged(ref telefono, value);

        }



        public string Cellulare

        {

            get => cellulare;

            set => this.RaiseAndSetIfChanged(ref cellulare, value);

        }



        public string Email

        {

            get => email;

            set => this.RaiseAndSetIfChanged(ref email, value);

        }



        public string Piva

        {

            get => piva;

            set => this.RaiseAndSetIfChanged(ref piva, value);

        }



        public string CodiceFiscale

        {

            get => codiceFiscale;

            set => this.RaiseAndSetIfChanged(ref codiceFiscale, value);

        }



        public string Citta

        {

            get => citta;

            set => this.RaiseAndSetIfChanged(ref citta, value);

        }



        public string Indirizzo

        {

            get => indirizzo;

            set => this.RaiseAndSetIfChanged(ref indirizzo, value);

        }



        public string NumeroCivico

        {

            get => numeroCivico;

            set => this.RaiseAndSetIfChanged(ref numeroCivico, value);

        }



        public string CAP

        {

            get => cap;

            set => this.RaiseAndSetIfChanged(ref cap, value);

        }



        public string Nazione

        {

            get => nazione;

            set => this.RaiseAndSetIfChanged(ref nazione, value);

        }



        public string Web

        {

            get => web;

            set => this.RaiseAndSetIfChanged(ref web, value);

        }



        public string NomeCommerciale

        {

            get => nomeCommerciale;

            set => this.RaiseAndSetIfChanged(ref nomeCommerciale, value);

        }



        public string AdeUsername

        {

            get => adeUsername;

            set => this.RaiseAndSetIfChanged(ref adeUsername, value);

        }



        public string AdePassword

        {

            get => adePassword;

            set => this.RaiseAndSetIfChanged(ref adePassword, value);

        }



        public string AdePin

        {

            get => adePin;

            set => this.RaiseAndSetIfChanged(ref adePin, value);

        }



        public bool PhotoVisible

        {

            get => photoVisible;

            set => this.RaiseAndSetIfChanged(ref photoVisible, value);

        }



        public string LogoAziendaPath

        {

            get => logoAziendaPath;

            set => this.RaiseAndSetIfChanged(ref logoAziendaPath, value);

        }



        public bool EditMode

        {

            get => editMode;

            set => this.RaiseAndSetIfChanged(ref editMode, value);

        }



        public bool ShowAdeFields

        {

            get => showAdeFields;

            set => this.RaiseAndSetIfChanged(ref showAdeFields, value);

        }



        public string VideoPitchSource

        {

            get => videoPitchSource;

            set => this.RaiseAndSetIfChanged(ref videoPitchSource, value);

        }



        public bool VideoPitchPresent

        {

            get => videoPitchPresent;

            set => this.RaiseAndSetIfChanged(ref videoPitchPresent, value);

        }

        public string VideoPitchButtonText

        {

            get => videoPitchButtonText;

            set => this.RaiseAndSetIfChanged(ref videoPitchButtonText, value);

        }

        public ICommand TakePhotoCommand { get; set; }

        public ICommand SaveAziendaCommand { get; set; }

        public ICommand EditAziendaCommand { get; set; }

        public ICommand GestioneAbbonamentoCommand { get; set; }

        public ICommand GestioneNotificheCommand { get; set; }
        public ICommand TakeVideoPitchCommand { get; set; }
        public ICommand ShowVideoPitchCommand { get; set; }

        public Melbetra.Models.Registration CurrentUser { get; }



        public string SelectedValuta

        {

            get => selectedValuta;

            set => this.RaiseAndSetIfChanged(ref selectedValuta, value);

        }



        /// <summary>
        /// Filled once in the constructor, with one entry per ValuteListini value.
        /// </summary>
        public List<string> Valute { get; set; }

 

        #endregion



        #region Constructor

        public ProfiloAziendaPageViewModel()

        {

            CurrentUser = UserPersistence.GetStoredUser();

            // The photo command can only execute while EditMode is true, because its canExecute
            // observable follows EditMode.
            TakePhotoCommand = ReactiveCommand.CreateFromTask(() => takePhoto(), this.WhenAnyValue(vm => vm.EditMode));



            SaveAziendaCommand = ReactiveCommand.CreateFromTask(() => SaveAzienda());



            GestioneAbbonamentoCommand = ReactiveCommand.CreateFromTask(() => NavigateToGestioneAbbonamento());



            GestioneNotificheCommand = ReactiveCommand.CreateFromTask(() => NavigateToGestioneNotifiche());



            // Toggles edit mode. When leaving edit mode (EditMode true before the flip), the
            // fields are reloaded from CurrentAzienda, and from adeCredentials if the add-on is
            // on, so unsaved edits are dropped. Entering edit mode changes no field. SaveAzienda
            // clears EditMode directly and skips this reload.
            EditAziendaCommand = ReactiveCommand.Create(() =>

            {

                if (EditMode)

                {

                    FillAziendaFields();



                    if (addons?.Billy ?? false)

                    {

                        FillAdeFields();

                    }

                }

                EditMode = !EditMode;

            });



            // The logo starts hidden with an empty path. Appearing shows it only when the stored
            // company has a logo.
            PhotoVisible = false;



            LogoAziendaPath = "";



            EditMode = false;



            ShowAdeFields = false;



            // If the helper returns "€" for a value named EUR, the entry is "€ - EUR". Appearing's
            // lookup and the currency subscription both rely on this "symbol - name" shape.
            Valute = Enum.GetValues(typeof(ValuteListini)).OfType<ValuteListini>().Select(v => $"{CurrencyHelper.GetCurrencySymbol(v)} - {v.ToString()}").ToList();



            TakeVideoPitchCommand = ReactiveCommand.CreateFromTask(async () => await takeVideoPitch());



            // Opens VideoPitchSource, which comes from the company record or from the most recent
            // upload.
            ShowVideoPitchCommand = ReactiveCommand.CreateFromTask(async () => await Browser.OpenAsync(VideoPitchSource));

        }

        #endregion



        public override async Task Appearing()

        {

            await base.Appearing();



            // Uses the stored company's Id to fetch fresh details. If the fetch fails,
            // CurrentAzienda keeps its previous value and the fields below are filled from that.
            var limoUser = UserPersistence.GetStoredAzienda();



            var aziendaResponse = await ViaggiAPIService.GetAziendaInfo(limoUser.Id.ToString());



            // The payload is turned back into JSON text and parsed as Azienda.
            if (aziendaResponse.success)

                CurrentAzienda = JsonConvert.DeserializeObject<Azienda>(aziendaResponse.payload.ToString());



            FillAziendaFields();



            // Evaluated after FillAziendaFields, which sets VideoPitchPresent from the record's
            // VideoPitch.
            VideoPitchButtonText = VideoPitchPresent ? Catalog.GetValue("AggiornaVideoPitchButtonText") : Catalog.GetValue("CaricaVideoPitchButtonText");



            // The returned configuration decides whether the credential fields are shown and
            // filled.
            addons = await AziendeAPIService.GetConfigurazioneAddons(CurrentAzienda.IDAzienda.Value);



            if (addons?.Billy ?? false)

            {

                ShowAdeFields = true;

                // Keyed by the stored company's Id. A null response becomes an empty
                // AdeCredentials, so FillAdeFields and the subscription page still receive an
                // object.
                adeCredentials = await AziendeAPIService.GetAdeCredentials(limoUser.Id) ?? new AdeCredentials();

                FillAdeFields();

            }



            // Skipped during a media flow, so a logo just set by takePhoto is not replaced by the
            // stored value read at the top of this method.
            if (!isTakingPhoto)

            {

                if (!string.IsNullOrWhiteSpace(limoUser.Logo))

                {

                    LogoAziendaPath = limoUser.Logo;

                    PhotoVisible = true;

                }

            }



            var valuta = SettingsPersistence.GetCurrency();



            // Picks the first entry whose text contains the saved enum name. For example, a saved
            // EUR selects "€ - EUR". With no match, SelectedValuta stays null.
            SelectedValuta = Valute.FirstOrDefault(v => v.Contains(valuta.ToString()));



            // WhenAnyValue emits the current value at once and then on each change. For example,
            // "€ - EUR" splits on "-" into "€ " and " EUR". The last part, trimmed to "EUR", is
            // parsed and saved as the currency setting.
            token = this.WhenAnyValue(vm => vm.SelectedValuta).Subscribe(currency =>

            {

                var splittedCurrency = currency.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);



                if (!string.IsNullOrWhiteSpace(splittedCurrency.Last()))

                {

                    var val = CurrencyHelper.GetValutaFromString(splittedCurrency.Last().Trim());

                    SettingsPersistence.SaveCurrency(val);

                }

            });

        }



        /// <summary>
        /// Requires adeCredentials to be non-null. Appearing sets it only when the add-on is on,
        /// and every caller checks that same flag first.
        /// </summary>
        private void FillAdeFields()

        {

            AdeUsername = adeCredentials.AeUser;

            AdePassword = adeCredentials.AePassword;

            AdePin = adeCredentials.AePin;

        }



        /// <summary>
        /// Overwrites every profile field with CurrentAzienda's values, discarding anything typed.
        /// It also derives VideoPitchPresent, so a blank VideoPitch counts as absent.
        /// </summary>
        private void FillAziendaFields()

        {

            RagioneSociale = CurrentAzienda.Nome;

            CodiceAzienda = CurrentAzienda.Codice;

            Telefono = CurrentAzienda.Telefono;

            Cellulare = CurrentAzienda.Cellulare;

            Email = CurrentAzienda.Email;

            Piva = CurrentAzienda.PIva;

            CodiceFiscale = CurrentAzienda.CFiscale;

            Citta = CurrentAzienda.Citta;

            Indirizzo = CurrentAzienda.Indirizzo;

            NumeroCivico = CurrentAzienda.Civico;

            Nazione = CurrentAzienda.Nazione;

            Web = CurrentAzienda.Web;

            NomeCommerciale = CurrentAzienda.NomeCommerciale;

            VideoPitchSource = CurrentAzienda.VideoPitch;

            VideoPitchPresent = !string.IsNullOrWhiteSpace(VideoPitchSource);

        }



        /// <summary>
        /// Lets the user pick camera or library and gets a medium-size photo, then uploads it as
        /// the company logo. The upload only reports success, so the company is then searched again
        /// by Codice, and the first hit is stored and supplies the new logo URL. Cancelling the
        /// sheet leaves photo null, so only the loader runs.
        /// </summary>
        async Task takePhoto()

        {

            isTakingPhoto = true;

            var choice = await UserDialogs.Instance.ActionSheetAsync(Catalog.GetValue("ChooseCameraOrLibraryTitleText"),

                                                                     Catalog.GetValue("ChooseCameraOrLibraryCancel"),

                                                                     null,

                                                                     null,

                                                                     Catalog.GetValue("CameraOptions"),

                                                                     Catalog.GetValue("LibraryOptions"));



            MediaFile photo = null;



            // Any exception while taking or picking is reported with the permission alert. The
            // flow then stops after clearing isTakingPhoto, before the loader is shown.
            try
            {
                if (choice.Equals(Catalog.GetValue("CameraOptions")))

                {

                    photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions

                    {

                        DefaultCamera = CameraDevice.Rear,

                        PhotoSize = PhotoSize.Medium                    

                    });

                }

                else if (choice.Equals(Catalog.GetValue("LibraryOptions")))

                {

                    photo = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions() { PhotoSize = PhotoSize.Medium });

                }
            }
            catch (Exception)
            {
                isTakingPhoto = false;
                await UserDialogs.Instance.AlertAsync(Catalog.GetValue("PermissionNotAllowedAlertText"));
                return;
            }



            using (UserDialogs.Instance.Loading())

            {

                await Task.Delay(200);

                if (photo != null)

                {

                    if (await AziendeAPIService.UploadAziendaLogo(photo, CurrentAzienda.IDAzienda.Value, UserPersistence.GetStoredUser().access_token))

                    {

                        // The search result replaces the stored company, so later Appearing calls
                        // read the new Logo from storage.
                        var aziende = await APIService.SearchAziendaLimo(CurrentAzienda.Codice, new System.Threading.CancellationToken(false));

                        var branch = aziende?.FirstOrDefault();

                        if (branch != null)

                        {

                            UserPersistence.SaveAzienda(branch);



                            // A blank Logo on the refreshed record leaves the current picture as
                            // it is.
                            if (!string.IsNullOrWhiteSpace(branch.Logo))

                            {

                                LogoAziendaPath = branch.Logo;

                                PhotoVisible = true;

                            }

                        }

                    }

                }

            }



            // Also reached when no photo was chosen or any upload or search step failed. In those
            // cases nothing on screen changes.
            isTakingPhoto = false;

        }





        /// <summary>
        /// Works like takePhoto but for a video. The file is uploaded to storage under a name built
        /// from the company id, and the returned URL is written into the company record. Unlike
        /// takePhoto, the try block also covers the upload and the record update, so a failure
        /// there also shows the permission alert.
        /// </summary>
        async Task takeVideoPitch()

        {

            isTakingPhoto = true;

            var choice = await UserDialogs.Instance.ActionSheetAsync(Catalog.GetValue("ChooseCameraOrLibraryVideoTitleText"),

                                                                     Catalog.GetValue("ChooseCameraOrLibraryCancel"),

                                                                     null,

                                                                     null,

                                                                     Catalog.GetValue("CameraOptions"),

                                                                     Catalog.GetValue("LibraryOptions"));



            MediaFile video = null;



            try

            {

                if (choice.Equals(Catalog.GetValue("CameraOptions")))

                {

                    video = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions

                    {

                        DefaultCamera = CameraDevice.Rear,

                        PhotoSize = PhotoSize.Medium

                    });

                }

                else if (choice.Equals(Catalog.GetValue("LibraryOptions")))

                {



                    video = await CrossMedia.Current.PickVideoAsync();

                }



                using (UserDialogs.Instance.Loading())

                {

                    await Task.Delay(200);

                    if (video != null)

                    {

                        // The extension is the text after the last dot. For example,
                        // ".../clip.mov" gives "mov", so company 42's file becomes
                        // video_pitch_42.mov.
                        var ext = video.Path.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();

                        if (!string.IsNullOrWhiteSpace(ext))

                        {

                            var fileName = $"video_pitch_{CurrentAzienda.IDAzienda.Value}";

                            fileName += $".{ext}";



                            var mimeType = getMimeTypeFromExtension(ext);



                            var videoPath = await AzureStorageService.UploadFile(video.GetStream(), fileName, mimeType);



                            // A blank URL means the upload gave no result. The record and the
                            // on-screen source are then left unchanged.
                            if (!string.IsNullOrWhiteSpace(videoPath))

                            {

                                VideoPitchSource = videoPath;

                                CurrentAzienda.VideoPitch = videoPath;

                                // The record sent is built from the on-screen fields, so any
                                // unsaved edits made in edit mode are saved together with the new
                                // video URL.
                                var azienda = new Azienda

                                {

                                    IDAzienda = CurrentAzienda.IDAzienda,

                                    Nome = RagioneSociale,

                                    Codice = CodiceAzienda,

                                    Telefono = Telefono,

                                    Cellulare = Cellulare,

                                    Email = Email,

                                    PIva = Piva,

                                    CFiscale = CodiceFiscale,

                                    Citta = Citta,

                                    Indirizzo = Indirizzo,

                                    Civico = NumeroCivico,

                                    Nazione = Nazione,

                                    Web = Web,

                                    NomeCommerciale = NomeCommerciale,

                                    VideoPitch = VideoPitchSource

                                };



                                // The update's result is not checked. VideoPitchSource and
                                // CurrentAzienda already hold the new URL either way.
                                await AziendeAPIService.UpdateAziendaInfo(azienda, CurrentAzienda.IDAzienda.Value);



                                VideoPitchPresent = !string.IsNullOrWhiteSpace(VideoPitchSource);

                            }

                        }

                    }

                }



                // Reset here on success and in the catch below on failure, so Appearing reloads the
                // logo again.
                isTakingPhoto = false;

            }

            catch (Exception)

            {

                isTakingPhoto = false;
                await UserDialogs.Instance.AlertAsync(Catalog.GetValue("PermissionNotAllowedAlertText"));

            }

        }



        /// <summary>
        /// The match is case-sensitive. Only lowercase "mov" gets its own type, and every other
        /// extension, including "mp4", "MOV" and unknown ones, maps to "video/mp4".
        /// </summary>
        string getMimeTypeFromExtension(string extension)

        {

            switch (extension)

            {

                case "mov":

                    return "video/vnd.sealedmedia.softseal.mov";

                case "mp4":

                default:

                    return "video/mp4";



            }

        }



        /// <summary>
        /// Saves the profile and then, only when a username is entered, the e-invoicing
        /// credentials. With an empty username, a successful profile update shows the success
        /// message and leaves edit mode.
        /// </summary>
        public async Task SaveAzienda()

        {

            // Each branch disposes the loader before its alert so the alert is shown without it.
            // The using statement calls Dispose once more when the block ends.
            using (var loader = UserDialogs.Instance.Loading())

            {

                await Task.Delay(200);

                // The record is rebuilt from the bound fields and keeps only the id from
                // CurrentAzienda. VideoPitch is not set here.
                var azienda = new Azienda

                {

                    IDAzienda = CurrentAzienda.IDAzienda,

                    Nome = RagioneSociale,

                    Codice = CodiceAzienda,

                    Telefono = Telefono,

                    Cellulare = Cellulare,

                    Email = Email,

                    PIva = Piva,

                    CFiscale = CodiceFiscale,

                    Citta = Citta,

                    Indirizzo = Indirizzo,

                    Civico = NumeroCivico,

                    Nazione = Nazione,

                    Web = Web,

                    NomeCommerciale = NomeCommerciale

                };



                if (await AziendeAPIService.UpdateAziendaInfo(azienda, CurrentAzienda.IDAzienda.Value))

                {

                    // Credentials are sent only after the profile update succeeds. If that
                    // credential update then fails, the failure alert shows and edit mode stays
                    // on, although the profile is already saved.
                    if (!string.IsNullOrWhiteSpace(AdeUsername))

                    {

                        var credentials = new AdeCredentials

                        {

                            IdAzienda = CurrentAzienda.IDAzienda.Value,

                            AeUser = AdeUsername,

                            AePassword = AdePassword,

                            AePin = AdePin

                        };



                        if (await AziendeAPIService.UpdateAdeCredentials(credentials, CurrentAzienda.IDAzienda.Value))

                        {

                            loader?.Dispose();



                            await UserDialogs.Instance.AlertAsync(Catalog.GetValue("UpdateAziendaSuccess"));



                            EditMode = false;

                        }

                        else

                        {

                            loader.Dispose();

                            await UserDialogs.Instance.AlertAsync(Catalog.GetValue("UpdateAziendaFailed"));

                        }

                    }
                    else
                    {
                        loader.Dispose();
                        await UserDialogs.Instance.AlertAsync(Catalog.GetValue("UpdateAziendaSuccess"));
                        EditMode = false;
                    }

                }

                else

                {

                    loader.Dispose();

                    await UserDialogs.Instance.AlertAsync(Catalog.GetValue("UpdateAziendaFailed"));

                }

            }

        }



        public async Task NavigateToGestioneAbbonamento()

        {



            // Passes the current company, add-ons and credentials as they are now. When the add-on
            // was off at the last Appearing, adeCredentials can still be null here.
            await Navigator.PushAsync((IPageViewModel)Build.ViewModel<GestioneAbbonamentoAziendaPageViewModel>(() => new GestioneAbbonamentoAziendaPageViewModel(CurrentAzienda, addons, adeCredentials)));

        }



        private async Task NavigateToGestioneNotifiche()

        {



            // Only the company id is passed. IDAzienda must have a value, because .Value throws on
            // an empty nullable.
            await Navigator.PushAsync((IPageViewModel)Build.ViewModel<GestioneNotificheAziendaPageViewModel>(() => new GestioneNotificheAziendaPageViewModel(CurrentAzienda.IDAzienda.Value)));

        }

    }

}
