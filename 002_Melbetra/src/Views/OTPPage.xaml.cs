/*
 * Handles the one-time-code entry page: a received SMS code is written into the view model, and
 * whenever the current view model starts loading, the code entry field loses focus.
 */
namespace Melbetra.Views
{
using System;
using Xamarin.Forms;
using XFPINView;
using Nostromo.Attributes;
using ViewModels;
using System.Diagnostics;
using Models;
using Services;
using Acr.UserDialogs;
using Nostromo;
using Syncfusion.XForms.TextInputLayout;
using System.Reactive.Linq;
using Xamarin.Essentials;
using ReactiveUI;    

    [global::Nostromo.ViewForAttribute(typeof(ViewModels.OTPPageViewModel))]
    public partial class OTPPage : Views.BaseRegistrationPage
    {
        public OTPPage()
        {
            InitializeComponent();
            // Expects ViewModel to already be an OTPPageViewModel when the SmsReceived event
            // arrives.
            this.Subscribe<string>(Events.SmsReceived, code => (ViewModel as OTPPageViewModel).OtpCode = code);

            this.WhenAnyValue(x => x.ViewModel)
              .OfType<OTPPageViewModel>()
              .Select(vm => vm.WhenAnyValue(v => v.IsLoading))
              .Switch()
              .Where(x => x)
              .ObserveOn(RxApp.MainThreadScheduler)
              .Subscribe(_ => otpedit.Unfocus());
        }
        
        protected override void OnAppearing()
        {
        	base.OnAppearing();
        
            CommonServices.ListenToSmsRetriever();
        	otpedit.Focus();
        }
    }
}
