/*
 * Collects an email address and, depending on the login mode, calls the register or login endpoint
 * with the company id, saves the returned user and opens the OTP page. The list of countries comes
 * in through the constructor. When the page appears, the selected country is set from the region
 * part of the current culture. Load reads the stored user into User, but the command works from
 * the API response, not from that property. The next command stays disabled until Email holds
 * non-blank text.
 */
using System;
using System.Collections.Generic;
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using ReactiveUI;
using System.Reactive;
using System.Threading.Tasks;
using System.Linq;
using Nostromo;
using Nostromo.Navigation;
using Acr.UserDialogs;

namespace Melbetra.ViewModels
{
    public class EmailLoginViewModel : BaseRegistrationViewModel
    {
        string _idazienda;
        public Registration User { get; set; }
        string email;
        public string Email
        {
            get { return email; }
            set { this.RaiseAndSetIfChanged(ref email, value); }
        }
        private List<Country> _countries;
        public List<Country> Countries
        {
            get => _countries;
            set => this.RaiseAndSetIfChanged(ref _countries, value);
        }
        Country selectedCountry;
        public Country SelectedCountry
        {
            get => selectedCountry;
            set => this.RaiseAndSetIfChanged(ref selectedCountry, value);
        }
        string phoneNumber;
        public string PhoneNumber
        {
            get => phoneNumber;
            set => this.RaiseAndSetIfChanged(ref phoneNumber, value);
        }
        public LoginMode LoginMode { get; set; }

        /// <summary>
        /// The idazienda value defaults to "1" and is passed unchanged to both Register and Login.
        /// The Autista mode gets its own title strings, and every other mode shares the email ones.
        /// </summary>
        public EmailLoginViewModel(LoginMode loginMode, List<Country> countries, string idazienda = "1")
        {
            LoginMode = loginMode;
            Countries = countries;
            _idazienda = idazienda;
            TitleFirstLine = loginMode != LoginMode.Autista ? Catalog.GetValue("EmailLoginTitle") : Catalog.GetValue("AutistaLoginTitle");
            TitleSecondLine = loginMode!=LoginMode.Autista ? Catalog.GetValue("EmailLoginTitleSecondLine") : Catalog.GetValue("AutistaLoginTitleSecondLine");
            Subtitle = Catalog.GetValue("EmailLoginSubtitle");
            ButtonAvantiText = Catalog.GetValue("ButtonAvantiText");

            // WhenAnyValue re-checks Email on every change, so the command can run only while
            // Email has at least one non-whitespace character.
            NavigateNextCommand = ReactiveCommand.CreateFromTask(() => NavigateToOTPCommand(), this.WhenAnyValue(vm => vm.Email, (companyemail) => !string.IsNullOrWhiteSpace(companyemail)));
        }
        public override void Load()
        {
            base.Load();
            
            User = UserPersistence.GetStoredUser();
        }
        public async override Task Appearing()
        {           
            await base.Appearing();

            // An empty code, from a culture with no region, or an unmatched code leaves
            // SelectedCountry null. The comparison ignores case, so "IT" matches "it".
            var countryCode = GetCountryCode();
            //fai la query sulla lista dei paesi
            SelectedCountry = Countries.FirstOrDefault(c => c.code.Equals(countryCode, StringComparison.OrdinalIgnoreCase));
        }
        string GetCountryCode()
        {
            // For example, "it-IT" splits into "it" and "IT", which returns "IT". A neutral
            // culture such as "it" gives a single entry and returns an empty string.
            string culture = System.Globalization.CultureInfo.CurrentCulture.ToString();
            string[] cultureArray = culture.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            string countryCode = cultureArray.Length > 1 ? cultureArray[1] : string.Empty;
            return countryCode;
        }

        private async Task NavigateToOTPCommand()
        {
            ErrorMessage = string.Empty;
            // The response starts as a failure, and the null-conditional checks below also cover a
            // null return from the service.
            RegistrationResponse response = new RegistrationResponse() { success = false };
            using (UserDialogs.Instance.Loading(""))
            {
                // The loading dialog is shown for at least half a second. It closes when the using
                // block ends, before either navigation or the error message.
                await Task.Delay(500);
                //registration or login. They apply to different endpoints
                if (LoginMode == LoginMode.Registrazione)
                    response = APIService.Register(Email, _idazienda);
                else //login uguale per autista e cliente
                    response = APIService.Login(Email, _idazienda);
            }
            // A success with a null payload neither navigates nor sets ErrorMessage.
            if (response?.success == true)
            {
                if (response.payload != null)
                {
                    var user = JsonConvert.DeserializeObject<Registration>(response.payload.ToString());
                    // Autista maps to CompanyUserLoginAutista, Registrazione maps to
                    // UserRegistration, and any other mode maps to CompanyUserLogin.
                    var otpMode = LoginMode == LoginMode.Autista ? OTPMode.CompanyUserLoginAutista : (LoginMode == LoginMode.Registrazione ? OTPMode.UserRegistration : OTPMode.CompanyUserLogin);
                    // The deserialized user is persisted before the OTP page is pushed.
                    UserPersistence.SaveUser(user);
                    await Navigator.PushAsync(Build.ViewModel(() => new OTPPageViewModel(otpMode)));
                }
            }
            else
            {
                // The server message is used as a Catalog key. A null response or message falls
                // back to the "Something goes wrong" key.
                ErrorMessage = Catalog.GetValue(response?.message ?? "Something goes wrong");
            }
        }
        /// <summary>
        /// Checks for the profile that matches the mode: autista for the driver OTP mode, cliente
        /// for every other mode.
        /// </summary>
        bool checkCorrectLogin(Registration user, OTPMode mode)
        {
            if (mode == OTPMode.CompanyUserLoginAutista)
                return user.autista != null;
            else
                return user.cliente != null;
        }

        public bool PasswordIsValid()
        {
            try
            {

                return true;
            }
            catch
            {

                return false;
            }
        }
    }
}
