using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using Nostromo;
using Nostromo.Navigation;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    /// <summary>
    /// The one-time code step of a sign-in or registration. The user stored by the previous step
    /// (email or phone, company) is the one the code is checked for; on success the signed-in user
    /// replaces it and the sync page decides where to go.
    /// </summary>
    public class OTPPageViewModel : BaseRegistrationViewModel
    {
        private const int OtpLength = 6;

        private string otpCode;
        private bool isLoading;

        public OTPMode Mode { get; }

        public string OtpCode
        {
            get => otpCode;
            set => this.RaiseAndSetIfChanged(ref otpCode, value);
        }

        /// <summary>
        /// True while the code is being checked; the page takes the focus off the PIN meanwhile.
        /// </summary>
        public bool IsLoading
        {
            get => isLoading;
            set => this.RaiseAndSetIfChanged(ref isLoading, value);
        }

        public OTPPageViewModel(OTPMode mode)
        {
            Mode = mode;
            TitleFirstLine = Catalog.GetValue("QRCodeInsertCodice");
            Subtitle = Catalog.GetValue("OTPPageSubtitle");
            OptionLink = Catalog.GetValue("OTPPageResendLink");
            ButtonAvantiText = Catalog.GetValue("ButtonAvantiText");

            // Next is enabled only for a full code.
            NavigateNextCommand = ReactiveCommand.CreateFromTask(BurnOTP, this.WhenAnyValue(vm => vm.OtpCode, code => code?.Trim().Length == OtpLength));
            OptionalLinkCommand = ReactiveCommand.CreateFromTask(ResendOTP);
        }

        private async Task BurnOTP()
        {
            ErrorMessage = string.Empty;
            var stored = UserPersistence.GetStoredUser();
            RegistrationResponse response = new RegistrationResponse() { success = false };
            IsLoading = true;
            try
            {
                using (UserDialogs.Instance.Loading(""))
                {
                    await Task.Delay(500);
                    response = APIService.BurnOTP(stored?.phone, stored?.email, OtpCode.Trim(), IdAzienda(stored));
                }
            }
            finally
            {
                IsLoading = false;
            }

            if (response?.success == true && response.payload != null)
            {
                Registration user;
                try
                {
                    user = JsonConvert.DeserializeObject<Registration>(response.payload.ToString());
                }
                catch (Exception e)
                {
                    ErrorMessage = Catalog.GetValue(e.Message);
                    return;
                }

                // A driver login lets in drivers only; the user is not kept otherwise.
                if (!FitsMode(user))
                {
                    OtpCode = string.Empty;
                    ErrorMessage = Catalog.GetValue("OTPPageWrongUser");
                    return;
                }

                // The returned user carries the access token and otp_validated.
                UserPersistence.SaveUser(user);
                await Navigator.SetNewRootAsync(Build.ViewModel(() => new SyncPageViewModel(true)), true);
            }
            else
            {
                ErrorMessage = Catalog.GetValue(response?.message ?? "Something goes wrong");
            }
        }

        private async Task ResendOTP()
        {
            ErrorMessage = string.Empty;
            var stored = UserPersistence.GetStoredUser();
            RegistrationResponse response;
            using (UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(500);
                response = APIService.ResendOTP(stored?.phone, stored?.email, IdAzienda(stored));
            }

            if (response?.success == true)
            {
                OtpCode = string.Empty;
                UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("OTPPageCodeResent")));
            }
            else
            {
                ErrorMessage = Catalog.GetValue(response?.message ?? "Something goes wrong");
            }
        }

        /// <summary>
        /// The company of the pending sign-in, else the company chosen at the start.
        /// </summary>
        private string IdAzienda(Registration stored) =>
            !string.IsNullOrEmpty(stored?.idazienda) ? stored.idazienda : UserPersistence.GetStoredAzienda()?.Id.ToString();

        private bool FitsMode(Registration user)
        {
            if (Mode == OTPMode.CompanyUserLoginAutista)
                return user.autista != null;
            return true;
        }
    }
}
