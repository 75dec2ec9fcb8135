/*
 * Drives the voucher page in two modes. In Menu mode it only shows the client's available credit,
 * fetched each time the page appears. In the other modes ButtonCommand takes a typed promo code,
 * or scans a QR code after getting camera permission. It then burns the voucher through
 * APIService.BurnVoucher and, on success, adds its amount as credit with AddCredito. Whatever the
 * outcome, VerifyCode switches the page to its result state and rebinds ButtonCommand to leave the
 * page. From registration the button continues onboarding; otherwise it pops back.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Models;
using Nostromo;
using Nostromo.Navigation;
using ReactiveUI;
using Xamarin.Essentials;
using ZXing.Mobile;
using Newtonsoft.Json;

namespace Melbetra.ViewModels
{
    public class ScanQRInfoViewModel : BaseViewModel
    {
        public string StandardText { get; set; }

        private string image;
        public string Image
        {
            get => image;
            set => this.RaiseAndSetIfChanged(ref image, value);
        }
        private string preBoldText;
        public string PreBoldText
        {
            get => preBoldText;
            set => this.RaiseAndSetIfChanged(ref preBoldText, value);
        }
        private string boldText;
        public string BoldText
        {
            get => boldText;
            set => this.RaiseAndSetIfChanged(ref boldText, value);
        }
        private string postBoldText;
        public string PostBoldText
        {
            get => postBoldText;
            set => this.RaiseAndSetIfChanged(ref postBoldText, value);
        }
        private string descrizione;
        public string Descrizione
        {
            get => descrizione;
            set => this.RaiseAndSetIfChanged(ref descrizione, value);
        }
        private decimal importo;
        public decimal Importo
{
            get => importo;
            set
            {
                this.RaiseAndSetIfChanged(ref importo, value);
                // The setter rebuilds the display text from the new value, rounded to two decimals
                // with decimal's default to-even rounding and with no zero padding. For example,
                // 10.125 gives "€ 10.12" and 5 gives "€ 5". The decimal separator follows the
                // current culture.
                ImportoText = string.Format("€ {0}", Math.Round(value, 2));
            }
        }
        private string importoText;
        public string ImportoText
        {
            get => importoText;
            set => this.RaiseAndSetIfChanged(ref importoText, value);
        }
        private string codicePromo;
        public string CodicePromo
        {
            get => codicePromo;
            set => this.RaiseAndSetIfChanged(ref codicePromo, value);
        }
        public ClientiModel Cliente { get; set; }
        private string buttonText;
        public string ButtonText
        {
            get => buttonText;
            set => this.RaiseAndSetIfChanged(ref buttonText, value);
        }
        private bool isInfoPage;
        public bool IsInfoPage
        {
            get => isInfoPage;
            set => this.RaiseAndSetIfChanged(ref isInfoPage, value);
        }
        private bool fromRegistration;
        public bool FromRegistration
        {
            get => fromRegistration;
            set => this.RaiseAndSetIfChanged(ref fromRegistration, value);
        }
        private bool fromMenu;
        public bool FromMenu
        {
            get => fromMenu;
            set => this.RaiseAndSetIfChanged(ref fromMenu, value);
        }
        private bool showInput;
        public bool ShowInput
        {
            get => showInput;
            set => this.RaiseAndSetIfChanged(ref showInput, value);
        }
        private ICommand buttonCommand;
        public ICommand ButtonCommand
        {
            get => buttonCommand;
            set => this.RaiseAndSetIfChanged(ref buttonCommand, value);
        }
        public ICommand SkipCommand;

        public ScanQRInfoViewModel(VoucherOpenMode openMode) : base()
        {
            // FromRegistration and FromMenu are mutually exclusive; any other VoucherOpenMode
            // leaves both false and behaves like the scan flow, except that the result button pops
            // back.
            FromRegistration = openMode == VoucherOpenMode.Registration;
            FromMenu = openMode == VoucherOpenMode.Menu;
            ShowInput = !FromMenu;
            Cliente = UserPersistence.GetStoredUser().cliente;
            StandardText = Catalog.GetValue("VoucherButtonScanQRText");
            // Menu mode assigns no ButtonText, ButtonCommand or SkipCommand. The page then depends
            // on Appearing to fill BoldText with the credit.
            if (openMode == VoucherOpenMode.Menu)
            {
                Image = "voucher_result.png";
                PreBoldText = "";
                BoldText = "";
                Descrizione = "";
            }
            else
            {
                Image = "scan_qr.png";
                PreBoldText = "";
                BoldText = Catalog.GetValue("VoucherInfoBoldText");
                PostBoldText = Catalog.GetValue("VoucherInfoPostBoldText");
                Descrizione = "";
                ButtonText = StandardText;
                // Setting Importo here also initialises ImportoText through the setter.
                Importo = 0;
                ButtonCommand = ReactiveCommand.CreateFromTask(() => openQRReader());
                SkipCommand = ReactiveCommand.CreateFromTask(() => Skip());
            }
        }

        public override async Task Appearing()
        {
            await base.Appearing();
            // Only Menu mode queries the credit. A null response or success other than true leaves
            // the texts as the constructor set them.
            if (fromMenu)
            {
                CreditResponse response = await APIService.GetCredito(new CreditRequest()
                {
                    idazienda = Cliente.ID_Azienda.ToString(),
                    idcliente = Cliente.IDCliente.ToString()
                });
                if (response?.success == true)
                {
                    // The payload is re-serialised with ToString and parsed into CreditModel, so
                    // its JSON must match that model's shape.
                    Models.CreditModel credit = JsonConvert.DeserializeObject<Models.CreditModel>(response.payload.ToString());
                    BoldText = string.Format("{0} € {1}", Catalog.GetValue("CreditoADisposizione"), credit.Importo);
                    PostBoldText = Catalog.GetValue("VoucherInfoPostBoldText");
                }
            }
        }

        private async Task openQRReader()
        {
            var currentCode = string.Empty;
            // A code typed into CodicePromo takes priority, and the camera is not touched.
            if (!string.IsNullOrEmpty(CodicePromo))
            {
                await VerifyCode(CodicePromo);
            }
            else
            {
                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                // When permission is missing it is requested once. If it is granted, the method
                // calls itself, and the fresh status check then reaches the scanner branch. If it
                // is refused, the command ends with no feedback.
                if (status != PermissionStatus.Granted)
                {
                    // Request permission
                    if (await Permissions.RequestAsync<Permissions.Camera>() == PermissionStatus.Granted)
                    {
                        await openQRReader();
                    }
                }
                else
                {
                    // open qreader
                    var scanner = new MobileBarcodeScanner();

                    // Start scanning
                    try
                    {
                        var result = await scanner.Scan(new MobileBarcodeScanningOptions
                        {
                            DisableAutofocus = false,
                            TryHarder = false,
                            UseNativeScanning = false
                        });
                        // A cancelled scan yields a null result, which becomes an empty string, so
                        // VerifyCode is skipped.
                        currentCode = result?.Text ?? "";
                        if (!string.IsNullOrWhiteSpace(currentCode))
                        {
                            await VerifyCode(currentCode);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Burns the voucher, then credits its amount to the same client. Only when both calls
        /// succeed are the amount and success texts shown. A burn that succeeds followed by a
        /// failed AddCredito shows only the failure text. After either outcome the page moves to
        /// its result image and the button is rebound to a navigation command.
        /// </summary>
        private async Task VerifyCode(string code)
        {
            VoucherResponse response = await APIService.BurnVoucher(new VoucherRequest()
            {
                idazienda = Cliente.ID_Azienda.ToString(),
                idcliente = Cliente.IDCliente.ToString(),
                codice = code
            });
            if (response?.success == true)
            {
                // The voucher payload is parsed the same way as the credit payload, and its
                // Importo becomes the amount sent to AddCredito.
                Models.VoucherModel voucher = JsonConvert.DeserializeObject<Models.VoucherModel>(response.payload.ToString());
                CreditResponse creditResponse = await APIService.AddCredito(new CreditRequest()
                {
                    idazienda = Cliente.ID_Azienda.ToString(),
                    idcliente = Cliente.IDCliente.ToString(),
                    importo = voucher.Importo,
                    note = ""
                });
                if (creditResponse?.success == true)
                {
                    // Importo must be assigned before BoldText, because its setter produces the
                    // ImportoText that is appended on the next lines.
                    Importo = voucher.Importo;
                    PreBoldText = Catalog.GetValue("VoucherPreBoldText");
                    BoldText = Catalog.GetValue("VoucherSuccessBoldText") + ImportoText;
                    PostBoldText = Catalog.GetValue("VoucherSuccessPostBoldText");
                }
                else
                {
                    PostBoldText = Catalog.GetValue("VoucherFailedPostBoldText");
                }
            }
            else
            {
                // Only the two known server messages change BoldText. Any other message, or a null
                // response, keeps the previous BoldText and sets only the failure text.
                if (response?.message.Equals("Error_voucher_not_found") == true)
                    BoldText = Catalog.GetValue("VoucherNotFoundBoldText");
                else if (response?.message.Equals("Error_voucher_already_used") == true)
                    BoldText = Catalog.GetValue("VoucherAlreadyUsedBoldText");
                PostBoldText = Catalog.GetValue("VoucherFailedPostBoldText");
            }
            // Runs for success and failure alike, so any verification attempt ends in the result
            // layout with the input hidden.
            Image = "voucher_result.png";
            Descrizione = Catalog.GetValue("VoucherDescText");
            if (FromRegistration)
            {
                ShowInput = false;
                ButtonText = Catalog.GetValue("VoucherButtonGoHomeText");
                ButtonCommand = ReactiveCommand.CreateFromTask(() => goToNext());
            }
            else
            {
                ShowInput = false;
                ButtonText = Catalog.GetValue("VoucherButtonGoHomeText");
                ButtonCommand = ReactiveCommand.CreateFromTask(() => goToHome());
            }
        }

        private async Task goToHome()
        {
            await Navigator.PopAsync();
        }

        /// <summary>
        /// Validates the session without forcing a login. A company registration resets the root to
        /// the sync page. A null result goes to the company-user request page. A non-company
        /// registration leaves navigation unchanged.
        /// </summary>
        private async Task goToNext()
        {
            var registration = await Auth.Validate(false);
            if (registration != null)
            {
                if (registration.iscompany)
                {
                    await Navigator.SetNewRootAsync(Build.ViewModel(() => new SyncPageViewModel(false, null)));
                }
            }
            else
            {
                await Navigator.SetNewRootAsync(Build.ViewModel(() => new RichiestaUtenteAziendaleViewModel(true)));
            }
        }

        /// <summary>
        /// Skips the voucher step and resets the root to the same page used by goToNext when
        /// validation returns null.
        /// </summary>
        public async Task Skip()
        {
            await Navigator.SetNewRootAsync(Build.ViewModel(() => new RichiestaUtenteAziendaleViewModel(true)));
        }
    }
}
