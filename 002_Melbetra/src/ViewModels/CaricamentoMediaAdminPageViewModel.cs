/*
 * Builds the admin screen's list of vehicles (mezzi) for one azienda and lets each row upload a
 * photo. Appearing resolves the azienda id and then calls LoadMezzi. LoadMezzi fetches MezziModel
 * records into mezziSource and turns each one into a MezziMediaModel row with its own photo
 * command. A row's command asks for a camera or library photo and uploads it to storage. It then
 * writes the returned URL to both the row and the matching source record, and sends that record
 * back through UpdateMezzo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Melbetra.Authentication;
using Melbetra.Models;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Plugin.Media;
using ReactiveUI;
using Xamarin.Forms;

namespace Melbetra.ViewModels
{
    public class CaricamentoMediaAdminPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Raw records from the last LoadMezzi. Rows in Mezzi are matched back to them by IDMezzo,
        /// so an update sends the full record and not just the row's fields.
        /// </summary>
        List<MezziModel> mezziSource;

        private List<MezziMediaModel> mezzi;
        public List<MezziMediaModel> Mezzi
        {
            get => mezzi;
            set => this.RaiseAndSetIfChanged(ref mezzi, value);
        }

        private string idAzienda;

        public CaricamentoMediaAdminPageViewModel()
        {
            this.Mezzi = new List<MezziMediaModel>();
        }

        public async override Task Appearing()
        {
            await base.Appearing();

            // Falls back to "1" when no azienda is stored. It must be set before LoadMezzi, which
            // passes it to the API, and it is reused by every UpdateMezzo call.
            this.idAzienda = this.UserPersistence.GetStoredAzienda()?.Id.ToString() ?? "1";
            await this.LoadMezzi();
        }

        public async Task LoadMezzi()
        {
            mezziSource = await MezziAPIService.GetAllMezziByAzienda(idAzienda);

            // Replaces the whole list with a new one, so bindings see a single Mezzi property
            // change rather than per-item changes.
            this.Mezzi = mezziSource.Select(mezzo => buildMezzoMediaModel(mezzo)).ToList();
        }

        private MezziMediaModel buildMezzoMediaModel(MezziModel mezzo)
        {
            // The Guid is written onto the same record held in mezziSource, so the later upload
            // file name and the UpdateMezzo call carry the same value.
            if (mezzo.Guid == null)
                mezzo.Guid = Guid.NewGuid();

            // A blank stored photo shows a fixed URL and the "not present" button text, while any
            // non-blank value is shown as is with the "present" text. The command captures the
            // vehicle's IDMezzo rather than the row, so the row is looked up again each time the
            // command runs.
            return new MezziMediaModel
            {
                FotoMezzo = !string.IsNullOrWhiteSpace(mezzo.FotoMezzo) ? @mezzo.FotoMezzo : "https://fake_image_url",
                BottomButtonText = string.IsNullOrWhiteSpace(mezzo.FotoMezzo) ? Catalog.GetValue("CaricamentoMediaPageFotoMezzoNotPresent") : Catalog.GetValue("CaricamentoMediaPageFotoMezzoPresent"),
                Descrizione = mezzo.Intestazione,
                IdMezzo = mezzo.IDMezzo,
                Guid = mezzo.Guid,
                TakePhotoCommad = ReactiveCommand.CreateFromTask(() => this.takePhotoMezzo(mezzo.IDMezzo))
            };
        }

        private async Task takePhotoMezzo(int iDMezzo)
        {
            // Both lookups take the first match by ID, so with duplicate IDs only the first row
            // and the first record are touched.
            var mezzo = this.Mezzi.FirstOrDefault(m => m.IdMezzo.Equals(iDMezzo));

            var mezzoSource = mezziSource.FirstOrDefault(m => m.IDMezzo.Equals(iDMezzo));

            if (mezzo != null)
            {
                // Returns null when the user cancels or the media plugin throws, and in that case
                // the method ends without touching the row.
                var photo = await this.takePhoto();

                if (photo != null)
                {
                    this.Mezzi.FirstOrDefault(m => m.IdMezzo.Equals(iDMezzo)).ShowProgressBar = true;

                    // For a row with Guid g the file is foto_mezzo_g.jpg, so a new photo for the
                    // same vehicle reuses the same name.
                    var fileUrl = await AzureStorageService.UploadFile(photo.GetStream(), $"foto_mezzo_{mezzo.Guid}.jpg");

                    // A blank URL leaves both the row image and the stored record unchanged.
                    if (!string.IsNullOrWhiteSpace(fileUrl))
                    {
                        this.Mezzi.FirstOrDefault(m => m.IdMezzo.Equals(iDMezzo)).FotoMezzo = fileUrl;
                        mezzoSource.FotoMezzo = fileUrl;
                        await MezziAPIService.UpdateMezzo(idAzienda, mezzoSource);
                    }

                    // The progress bar is cleared and the toast is shown after any upload call
                    // that returns, whether or not a URL came back.
                    this.Mezzi.FirstOrDefault(m => m.IdMezzo.Equals(iDMezzo)).ShowProgressBar = false;
                    UserDialogs.Instance.Toast(Catalog.GetValue("FotoCaricataToastMessage"));
                }
            }
        }

        private async Task<MediaFile> takePhoto()
        {
            var dialogs = UserDialogs.Instance;
            var title = Catalog.GetValue("ChooseCameraOrLibraryTitleText");
            var cancelText = Catalog.GetValue("ChooseCameraOrLibraryCancel");
            var options = new string[] { Catalog.GetValue("CameraOptions"), Catalog.GetValue("LibraryOptions") };
            // The sheet returns the tapped label, which is compared to freshly looked-up Catalog
            // strings. Any other result, such as the cancel text, falls through and returns null.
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
                // Any exception from taking or picking the photo is reported with the permission
                // alert and turns into a null result.
                await UserDialogs.Instance.AlertAsync(Catalog.GetValue("PermissionNotAllowedAlertText"));
            }

            return photo;
        }
    }
}
