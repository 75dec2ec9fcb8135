/*
 * Drives the page where the signed-in driver (autista) uploads photos of four documents: KB,
 * patente, iscrizione ruolo and CQC. On first appearance it loads the driver record, gives it a
 * Guid if it has none, and sets an image source and a button caption for each document. All four
 * commands follow one pattern. Each turns on its document's loading flag, asks for a camera or
 * library photo, and uploads it under a name built from a document prefix and the driver Guid. On
 * success it stores the URL in both the bound source and the driver record, then sends the record
 * through UpdateAutista.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Melbetra.Authentication;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Plugin.Media;
using ReactiveUI;
using Xamarin.Forms;
using Nostromo.Interfaces;

namespace Melbetra.ViewModels
{
    public class CaricamentoMediaAutistaPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Each document has a pair of bound strings, an image source and a button caption. Both
        /// are set in Appearing, and the source is set again after a successful upload.
        /// </summary>
        private string fotoKbSource;
        public string FotoKbSource
        {
            get => fotoKbSource;
            set => this.RaiseAndSetIfChanged(ref fotoKbSource, value);
        }

        private string caricamentoMediaPageFotoKbButton;
        public string CaricamentoMediaPageFotoKbButton
        {
            get => caricamentoMediaPageFotoKbButton;
            set => this.RaiseAndSetIfChanged(ref caricamentoMediaPageFotoKbButton, value);
        }

        private string fotoPatenteSource;
        public string FotoPatenteSource
        {
            get => fotoPatenteSource;
            set => this.RaiseAndSetIfChanged(ref fotoPatenteSource, value);
        }

        private string caricamentoMediaPageFotoPatenteButton;
        public string CaricamentoMediaPageFotoPatenteButton
        {
            get => caricamentoMediaPageFotoPatenteButton;
            set => this.RaiseAndSetIfChanged(ref caricamentoMediaPageFotoPatenteButton, value);
        }

        private string fotoIscrizioneSource;
        public string FotoIscrizioneSource
        {
            get => fotoIscrizioneSource;
            set => this.RaiseAndSetIfChanged(ref fotoIscrizioneSource, value);
        }

        private string caricamentoMediaPageFotoIscrizioneButton;
        public string CaricamentoMediaPageFotoIscrizioneButton
        {
            get => caricamentoMediaPageFotoIscrizioneButton;
            set => this.RaiseAndSetIfChanged(ref caricamentoMediaPageFotoIscrizioneButton, value);
        }

        private string fotoCqcSource;
        public string FotoCqcSource
        {
            get => fotoCqcSource;
            set => this.RaiseAndSetIfChanged(ref fotoCqcSource, value);
        }

        private string caricamentoMediaPageFotoCqcButton;
        public string CaricamentoMediaPageFotoCqcButton
        {
            get => caricamentoMediaPageFotoCqcButton;
            set => this.RaiseAndSetIfChanged(ref caricamentoMediaPageFotoCqcButton, value);
        }


        /// <summary>
        /// There is one busy flag per document so each can show its own indicator. The matching
        /// take method sets the flag at the start and clears it at the end.
        /// </summary>
        private bool isFotoKbLoading;
        public bool IsFotoKbLoading
        {
            get => isFotoKbLoading;
            set => this.RaiseAndSetIfChanged(ref isFotoKbLoading, value);
        }

        private bool isFotoPatenteLoading;
        public bool IsFotoPatenteLoading
        {
            get => isFotoPatenteLoading;
            set => this.RaiseAndSetIfChanged(ref isFotoPatenteLoading, value);
        }

        private bool isFotoIscrizioneLoading;
        public bool IsFotoIscrizioneLoading
        {
            get => isFotoIscrizioneLoading;
            set => this.RaiseAndSetIfChanged(ref isFotoIscrizioneLoading, value);
        }

        private bool isFotoCqcLoading;
        public bool IsFotoCqcLoading
        {
            get => isFotoCqcLoading;
            set => this.RaiseAndSetIfChanged(ref isFotoCqcLoading, value);
        }

        /// <summary>
        /// Each command is set once in the constructor. A ReactiveCommand reports that it cannot
        /// execute while its own task is still running, so a bound button stays disabled until its
        /// run ends.
        /// </summary>
        public ICommand TakeFotoKbCommand { get; set; }
        public ICommand TakeFotoPatenteCommand { get; set; }
        public ICommand TakeFotoIscrizioneCommand { get; set; }
        public ICommand TakeFotoCqcCommand { get; set; }

        public const string BASE_PHOTO_URL = "https://storage.example:443/appdata";

        /// <summary>
        /// Null until the first Appearing finishes. All four take methods read its Guid and write
        /// to it, so they rely on that load having run.
        /// </summary>
        AutistiModel autistaSelf =null;
        /// <summary>
        /// Parsed from the stored user's idazienda, which must be a numeric string, and passed to
        /// every UpdateAutista call.
        /// </summary>
        private int aziendaId;
        /// <summary>
        /// Lets Appearing load only once. Later appearances keep the values already on screen,
        /// including those changed by uploads.
        /// </summary>
        bool firstAppear = true;
        public CaricamentoMediaAutistaPageViewModel()
        {
            this.TakeFotoKbCommand = ReactiveCommand.CreateFromTask(() => this.takeFotoKb());
            this.TakeFotoPatenteCommand = ReactiveCommand.CreateFromTask(() => this.takeFotoPatente());
            this.TakeFotoIscrizioneCommand = ReactiveCommand.CreateFromTask(() => this.takeFotoIscrizione());
            this.TakeFotoCqcCommand = ReactiveCommand.CreateFromTask(() => this.takeFotoCqc());
        }

        public override async Task Appearing()
        {
            await base.Appearing();

            if (!firstAppear)
                return;

            firstAppear = false;

            // The loading dialog stays up for the whole fetch and is closed when the using block
            // is disposed, even if an exception leaves the block.
            using (UserDialogs.Instance.Loading(string.Empty))
            {
                aziendaId = int.Parse(UserPersistence.GetStoredUser().idazienda);

                // The driver ID comes from the stored user rather than from a parameter, so the
                // page loads the signed-in driver.
                var id = UserPersistence.GetStoredUser().autista.IDAutista;

                autistaSelf = await AutistiAPIService
                        .GetAutistaById(id.ToString());

                // The Guid is set only locally here. It reaches the server with the first
                // UpdateAutista after a successful upload.
                if (autistaSelf.Guid == null)
                    autistaSelf.Guid = Guid.NewGuid();

                // For each document, a blank stored URL shows a fixed image URL with the "not
                // present" caption; otherwise the stored URL is shown with the "present" caption.
                FotoKbSource = !string.IsNullOrWhiteSpace(autistaSelf.FotoKB) ? @autistaSelf.FotoKB : "https://fake_image_url";
                CaricamentoMediaPageFotoKbButton = string.IsNullOrWhiteSpace(autistaSelf.FotoKB) ? Catalog.GetValue("CaricamentoMediaPageFotoKbNotPresent") : Catalog.GetValue("CaricamentoMediaPageFotoKbPresent");

                FotoPatenteSource = !string.IsNullOrWhiteSpace(autistaSelf.FotoPatente) ? @autistaSelf.FotoPatente : "https://fake_image_url";
                CaricamentoMediaPageFotoPatenteButton = string.IsNullOrWhiteSpace(autistaSelf.FotoPatente) ? Catalog.GetValue("CaricamentoMediaPageFotoPatenteNotPresent") : Catalog.GetValue("CaricamentoMediaPageFotoPatentePresent");

                FotoIscrizioneSource = !string.IsNullOrWhiteSpace(autistaSelf.FotoIscrizioneRuolo) ? @autistaSelf.FotoIscrizioneRuolo : "https://fake_image_url";
                CaricamentoMediaPageFotoIscrizioneButton = string.IsNullOrWhiteSpace(autistaSelf.FotoIscrizioneRuolo) ? Catalog.GetValue("CaricamentoMediaPageFotoIscrizioneNotPresent") : Catalog.GetValue("CaricamentoMediaPageFotoIscrizionePresent");

                FotoCqcSource = !string.IsNullOrWhiteSpace(autistaSelf.FotoCQC) ? @autistaSelf.FotoCQC : "https://fake_image_url";
                CaricamentoMediaPageFotoCqcButton = string.IsNullOrWhiteSpace(autistaSelf.FotoCQC) ? Catalog.GetValue("CaricamentoMediaPageFotoCqcNotPresent") : Catalog.GetValue("CaricamentoMediaPageFotoCqcPresent");
            }
        }

        /// <summary>
        /// Same sequence for all four documents: set the busy flag, pick a photo, upload as
        /// "&lt;prefix&gt;_&lt;guid&gt;.jpg", then store the URL, update the driver and tell the user
        /// only if the upload returned one.
        /// </summary>
        private async Task takeFotoCqc()
        {
            IsFotoCqcLoading = true;

            var photo = await this.takePhoto();

            if (photo != null)
            {
                // For a driver Guid g the file is cqc_g.jpg. The kb_, patente_ and
                // iscrizione_ruolo_ prefixes keep the four documents apart, and re-uploading one
                // document reuses its name.
                var fileUrl = await AzureStorageService.UploadFile(photo.GetStream(), $"cqc_{this.autistaSelf.Guid}.jpg");

                // A blank URL skips the profile update, the image change and the success toast.
                if (!string.IsNullOrWhiteSpace(fileUrl))
                {
                    this.FotoCqcSource = fileUrl;
                    this.autistaSelf.FotoCQC = fileUrl;
                    // The whole driver record is sent, so it also carries the Guid and any other
                    // document URL set earlier in this session.
                    await AutistiAPIService
                        .UpdateAutista(aziendaId, this.autistaSelf);
                    UserDialogs.Instance.Toast(Catalog.GetValue("FotoCaricataToastMessage"));
                }

                // Runs only after a photo was chosen, whatever the upload result, and keeps the
                // loading flag on for three more seconds.
                await Task.Delay(3000);
            }

            // Also reached when the user cancels, so a cancelled pick clears the flag at once.
            IsFotoCqcLoading = false;
        }

        private async Task takeFotoKb()
        {
            IsFotoKbLoading = true;

            var photo = await this.takePhoto();

            if (photo != null)
            {
                // Same steps as takeFotoCqc, using the KB prefix together with the KB source,
                // record field and loading flag.
                var fileUrl = await AzureStorageService.UploadFile(photo.GetStream(), $"kb_{this.autistaSelf.Guid}.jpg");

                if (!string.IsNullOrWhiteSpace(fileUrl))
                {
                    this.FotoKbSource = fileUrl;
                    this.autistaSelf.FotoKB = fileUrl;
                    await AutistiAPIService
                        .UpdateAutista(aziendaId, this.autistaSelf);
                    UserDialogs.Instance.Toast(Catalog.GetValue("FotoCaricataToastMessage"));
                }

                await Task.Delay(3000);
            }

            IsFotoKbLoading = false;
        }

        private async Task takeFotoPatente()
        {
            IsFotoPatenteLoading = true;

            var photo = await this.takePhoto();

            if (photo != null)
            {
                // Same steps, using the patente prefix together with the patente source, record
                // field and loading flag.
                var fileUrl = await AzureStorageService.UploadFile(photo.GetStream(), $"patente_{this.autistaSelf.Guid}.jpg");

                if (!string.IsNullOrWhiteSpace(fileUrl))
                {
                    this.FotoPatenteSource = fileUrl;
                    this.autistaSelf.FotoPatente = fileUrl;
                    await AutistiAPIService
                        .UpdateAutista(aziendaId, this.autistaSelf);
                    UserDialogs.Instance.Toast(Catalog.GetValue("FotoCaricataToastMessage"));
                }

                await Task.Delay(3000);
            }

            IsFotoPatenteLoading = false;
        }

        private async Task takeFotoIscrizione()
        {
            IsFotoIscrizioneLoading = true;

            var photo = await this.takePhoto();

            if (photo != null)
            {
                // Same steps with the iscrizione_ruolo prefix; here the record field written is
                // FotoIscrizioneRuolo.
                var fileUrl = await AzureStorageService.UploadFile(photo.GetStream(), $"iscrizione_ruolo_{this.autistaSelf.Guid}.jpg");

                if (!string.IsNullOrWhiteSpace(fileUrl))
                {
                    this.FotoIscrizioneSource = fileUrl;
                    this.autistaSelf.FotoIscrizioneRuolo = fileUrl;
                    await AutistiAPIService
                        .UpdateAutista(aziendaId, this.autistaSelf);
                    UserDialogs.Instance.Toast(Catalog.GetValue("FotoCaricataToastMessage"));
                }

                await Task.Delay(3000);
            }

            IsFotoIscrizioneLoading = false;
        }

        private async Task<MediaFile> takePhoto()
        {
            var dialogs = UserDialogs.Instance;
            var title = Catalog.GetValue("ChooseCameraOrLibraryTitleText");
            var cancelText = Catalog.GetValue("ChooseCameraOrLibraryCancel");
            var options = new string[] { Catalog.GetValue("CameraOptions"), Catalog.GetValue("LibraryOptions") };
            // Same selection logic as the admin page. The tapped label is matched against Catalog
            // strings looked up again, and any other answer, such as cancel, returns null.
            var action = await dialogs.ActionSheetAsync(title, cancelText, null, null, options);

            MediaFile photo = null;

            try
            {
                if (action.Equals(Catalog.GetValue("CameraOptions")))
                {
                    photo = await CrossMedia.Current.TakePhotoAsync(
                        new StoreCameraMediaOptions
                        {
                            DefaultCamera = CameraDevice.Rear,
                            PhotoSize = PhotoSize.Medium
                        });

                    return photo;
                }

                if (action.Equals(Catalog.GetValue("LibraryOptions")))
                {
                    photo = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium
                    });

                    return photo;
                }
            }
            catch (Exception)
            {
                // An exception thrown by the camera or picker shows the permission alert and
                // yields null, which the take methods treat like a cancel.
                await UserDialogs.Instance.AlertAsync(Catalog.GetValue("PermissionNotAllowedAlertText"));
            }

            return photo;
        }
    }
}
