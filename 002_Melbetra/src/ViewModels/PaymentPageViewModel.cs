/*
 * View model for a page where the user enters card holder, number, expiry and CVV and sends them
 * to a payment API. The constructor resolves the payment service, builds the commands and, when
 * the stored user already has card digits, pre-fills a masked number. Load subscribes to field
 * changes: edits to holder, number or CVV clear a server error, and every Scadenza change
 * re-validates the expiry. NavigateNextCommand runs SendPaymentInfo only while the four fields are
 * filled and ErrorMessage is blank. Appearing fetches Azienda info for the stored user's
 * idazienda.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Melbetra.Interfaces;
using Melbetra.Models;
using RalneTra.Models;

using Newtonsoft.Json;
using Nostromo;
using Nostromo.Navigation;
using ReactiveUI;
using RestSharp;
using Xamarin.Forms;

namespace Melbetra.ViewModels
{
    public class PaymentPageViewModel : BaseRegistrationViewModel
    {
        private string cCNumbers;
        /// <summary>
        /// Holds the last message from the payment server so the Load subscription can tell it
        /// apart from expiry validation messages.
        /// </summary>
        private string serverErrorMessage;
        public IMelbetraPaymentAPI PaymentAPIService { get; set; }
        public string CCNumbers { get => cCNumbers; set => this.RaiseAndSetIfChanged(ref cCNumbers, value); }
        public override async Task Appearing()
        {
            await base.Appearing();

            Registration user = UserPersistence.GetStoredUser();
            var aziendaresponse = await ViaggiAPIService.GetAziendaInfo(user.idazienda.ToString());

            // On failure CurrentAzienda keeps whatever value it already had.
            if (aziendaresponse.success)
            {
                CurrentAzienda = JsonConvert.DeserializeObject<Azienda>(aziendaresponse.payload.ToString());
            }
        }

        public PaymentPageViewModel()
        {

            OptionalLinkCommand = ReactiveCommand.CreateFromTask(GoToAgreement);

            // CombineLatest emits once each of the five sources has a value, and WhenAnyValue
            // emits the current value at once, so the command starts disabled while the fields are
            // null. The last flag is true when ErrorMessage is blank, so a filled form showing
            // "carta scaduta" stays disabled.
            NavigateNextCommand = ReactiveCommand.CreateFromTask(
                () => SendPaymentInfo(), Observable.CombineLatest(
                       this.WhenAnyValue(vm => vm.Intestatario, n => !string.IsNullOrWhiteSpace(n)),
                       this.WhenAnyValue(vm => vm.Numero, sn => !string.IsNullOrWhiteSpace(sn)),
                       this.WhenAnyValue(vm => vm.Ccv, em => !string.IsNullOrWhiteSpace(em)),
                       this.WhenAnyValue(vm => vm.Scadenza, n => !string.IsNullOrWhiteSpace(n)),
                       this.WhenAnyValue(vm => vm.ErrorMessage, n => string.IsNullOrWhiteSpace(n)),
                       (intestatarioPresent,
                        numeroPresent,
                        ccvPresent,
                        scadenzaPresent,
                        errorPresent) => new { intestatarioPresent, numeroPresent, ccvPresent, scadenzaPresent, errorPresent })
                       .Select(x => x.intestatarioPresent && x.numeroPresent && x.ccvPresent && x.scadenzaPresent && x.errorPresent));

            TitleFirstLine = this.Catalog.GetValue("PaymentAddMetodiDiPagamento");

            PaymentAPIService = (IMelbetraPaymentAPI)Container.Default.Resolve(typeof(IMelbetraPaymentAPI));

            // With stored digits "1234", Numero becomes "**** **** **** 1234", which satisfies the
            // required-number check; if left unchanged, this masked text is what SendPaymentInfo
            // sends as numero.
            ccdata = null;
            string cc = UserPersistence.GetStoredUser().ccnumbers;
            if (!string.IsNullOrEmpty(cc))
            {
                CCNumbers = "**** **** **** " + cc;
                Numero = CCNumbers;
            }
            else
            {
                ccdata = new CCData();
            }
        }
        private string intestatario;
        public string Intestatario
        {
            get => intestatario; set => this.RaiseAndSetIfChanged(ref intestatario, value);
        }
        private string numero;
        public string Numero
        {
            get => numero; set => this.RaiseAndSetIfChanged(ref numero, value);
        }

        private string scadenza;
        public string Scadenza
        {
            get => scadenza; set => this.RaiseAndSetIfChanged(ref scadenza, value);
        }

        private string ccv;
        public string Ccv
        {
            get => ccv; set => this.RaiseAndSetIfChanged(ref ccv, value);
        }

        public override void Load()
        {
            base.Load();

            // ErrorMessage is cleared only while it still equals the server message, so an expiry
            // error set by the Scadenza subscription survives edits to these fields.
            this.WhenAnyValue(vm => vm.Intestatario, vm => vm.Numero, vm => vm.Ccv).Subscribe(_ =>
            {
                if (!string.IsNullOrEmpty(serverErrorMessage) && ErrorMessage == serverErrorMessage)
                {
                    ErrorMessage = "";
                    serverErrorMessage = null;
                }
            });
            
            // An empty value leaves ErrorMessage unchanged. Spaces and slashes are stripped, the
            // first two digits give the month and the last two a year in 2000–2099.
            this.WhenAnyValue(vm=>vm.Scadenza).Subscribe(s=>
            {
                try
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        string leaned = s.Replace(" ", "").Replace("/", "");
                        if (leaned.Length == 4)
                        {
                            int month = int.Parse(leaned.Substring(0, 2));
                            int year = int.Parse("20" + leaned.Substring(2, 2));
                            if (month > 12)
                            {
                                ErrorMessage = "Verificare campo Scadenza: mese non corretto";
                            }
                            else if (year < DateTime.Now.Year)
                            {
                                ErrorMessage = "Verificare campo Scadenza: anno non corretto";

                            }
                            else
                            {
                                // The card counts as valid through its stated month: "05/27" gives
                                // 2027-05-01, plus one month is 2027-06-01, so it is expired from
                                // that day on.
                                DateTime dateTime = new DateTime(year, month, 1);
                                dateTime = dateTime.AddMonths(1);
                                if (DateTime.Today >= dateTime)
                                {
                                    ErrorMessage = "Verificare campo Scadenza: carta scaduta";
                                }
                                else
                                {
                                    ErrorMessage = "";
                                }
                            }


                        }
                        else
                        {
                            ErrorMessage = "Data troppo corta. Formato: mm / aa";
                        }
                    }
                }
                catch
                {
                    // Non-digit input makes int.Parse throw, and month "00" passes the >12 test
                    // but makes the DateTime constructor throw; both land here.
                    ErrorMessage = "Data errata.";
                }
                
            }, ex =>
            {
                ErrorMessage = "Data errata.";
            });
        }
        /// <summary>
        /// Null when a stored card exists, an empty CCData otherwise; SendPaymentInfo replaces it
        /// on every send.
        /// </summary>
        public CCData ccdata { get; set; }
        public async Task SendPaymentInfo()
        {
            try
            {
                // Starts as failure so an early exception path never reads a null response.
                PaymentResponse paymentResponse = new PaymentResponse { success = false };
                // The loading dialog is disposed before the response is examined, so alerts and
                // navigation happen without it.
                using (UserDialogs.Instance.Loading())
                {
                    await Task.Delay(500);
                    var user = UserPersistence.GetStoredUser();
                    PaymentRequest paymentRequest = new PaymentRequest();

                    ccdata = new CCData()
                    {
                        intestatario = this.Intestatario,
                        numero = this.Numero,
                        scadenza = this.Scadenza,
                        ccv = this.Ccv
                    };
                    paymentRequest.ccdata = ccdata;
                    paymentRequest.token = user.lrm.access_token;
                    paymentRequest.clienteid = user.cliente.IDCliente.ToString();
                    paymentRequest.aziendaid = user.cliente.ID_Azienda.ToString();
                    paymentRequest.email = user.email;
                    // This overwrites the aziendaid set two lines above, so the value sent comes
                    // from user.idazienda.
                    paymentRequest.aziendaid = user.idazienda;



                    paymentResponse = PaymentAPIService.SendPaymentData(paymentRequest);
                }
                if (paymentResponse.success)
                {
                    // A success with a null payload does nothing further, and the page stays open.
                    if (paymentResponse.payload != null)
                    {
                        // Auth is re-validated before leaving the page.
                        await Auth.Validate(false);

                        await Navigator.PopAsync();
                        return;
                    }
                }
                else
                {
                    // A server message here also disables sending until a card field is edited
                    // and ErrorMessage is cleared.
                    serverErrorMessage = paymentResponse.message;
                    ErrorMessage = paymentResponse.message;
                    
                }


            }
            catch (Exception ex)
            {
                // Any exception from building or sending the request, including one from
                // Auth.Validate or navigation, is shown to the user as an alert.
                await UserDialogs.Instance.AlertAsync(ex.Message);

            }
        }

        /// <summary>
        /// Returns false for a null Ccv (via the caught exception) or fewer than three characters;
        /// longer or non-digit values still pass.
        /// </summary>
        public bool IsCcvValid()
        {
            string numero = this.Ccv;

            try
            {
                if (numero.Length < 3)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }



            return true;
        }
        /// <summary>
        /// Target of OptionalLinkCommand; it only forwards to NavigateToPrivacy.
        /// </summary>
        private async Task GoToAgreement()
        {
            await NavigateToPrivacy();
        }
    }
}
