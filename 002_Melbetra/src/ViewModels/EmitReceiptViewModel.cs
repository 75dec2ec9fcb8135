/*
 * Collects a recipient email and an optional lottery code, then on confirmation either resends an
 * already emitted receipt or emits and sends a new one. The constructor fixes the mode through
 * alreadyEmitted, which picks the button text, the title and the service call. It enables the emit
 * command only while SendEmail holds non-whitespace text. Both confirming and cancelling end by
 * invoking the caller-supplied endViewModelAction.
 */
using System;
using System.Reactive;
using ReactiveUI;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http;
using Acr.UserDialogs;
using Melbetra.Authentication;

namespace Melbetra.ViewModels
{
    public class EmitReceiptViewModel : BaseViewModel
    {
        private Action endViewModelAction;
        private int idViaggio;
        private int idAzienda;
        private bool alreadyEmitted;
        private string sendEmail;
        private string codiceLotteria;

        public string SendEmail
        {
            get { return sendEmail; }
            set { RaiseAndSetIfChanged(ref sendEmail, value); }
        }
        
        public string CodiceLotteria
        {
            get { return codiceLotteria; }
            set { RaiseAndSetIfChanged(ref codiceLotteria, value); }
        }

        public ICommand EmitReceiptCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public string EmitButtonText { get; set; }
        public string TitleText { get; set; }

        public EmitReceiptViewModel(int idAzienda, int idViaggio, string sendEmail, Action endViewModelAction, bool alreadyEmitted = false)
        {
            this.idAzienda = idAzienda;
            this.idViaggio = idViaggio;
            SendEmail = sendEmail;
            this.endViewModelAction = endViewModelAction;
            this.alreadyEmitted = alreadyEmitted;
            EmitButtonText = alreadyEmitted ? Catalog.GetValue("SendEmailReceiptButtonEmitText") : Catalog.GetValue("EmitReceiptSendEmailButtonEmitText");
            TitleText = alreadyEmitted ? Catalog.GetValue("EmitReceiptTitleText") : Catalog.GetValue("EmitReceiptSendEmailTitleText");

            // WhenAnyValue re-evaluates on every SendEmail change, so clearing the field disables
            // the command, and a blank address cannot start emitReceipt.
            EmitReceiptCommand = ReactiveCommand.CreateFromTask(emitReceipt,
                this.WhenAnyValue(vm => vm.SendEmail).Select(email => !string.IsNullOrWhiteSpace(email)));

            CancelCommand = ReactiveCommand.Create(() =>
            {
                endViewModelAction.Invoke();
            });
        }

        /// <summary>
        /// The loading dialog is disposed when the using block exits, before endViewModelAction
        /// runs. The email is lowercased before it is sent, and CodiceLotteria is passed only when
        /// a new receipt is emitted.
        /// </summary>
        private async Task emitReceipt()
        {
            using (UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(250);
                if (alreadyEmitted)
                {
                    await BillyAPIService.SendReceipt(idAzienda, idViaggio, sendEmail.ToLower());
                }
                else
                {
                    await BillyAPIService.EmitAndSendReceipt(idAzienda, idViaggio, sendEmail.ToLower(), CodiceLotteria);
                }
            }

            endViewModelAction?.Invoke();
        }
    }
}
