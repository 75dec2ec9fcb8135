/*
 * Signs a user in or registers a new user with a country and phone number, chosen by the loginmode
 * flag given at construction. The constructor sets the page texts and an extra link that opens the
 * email flow in the same mode. Appearing clears the number and preselects the country whose code
 * matches the region of the current culture. On Next, the code checks connectivity, calls the
 * login or registration API, stores the returned user and opens the OTP page in the matching mode.
 * Failures are shown through ErrorMessage, looked up in Catalog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Melbetra.Interfaces;
using Melbetra.Models;
using Nostromo;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using ReactiveUI;
using Nostromo.Services;
using Xamarin.Forms;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Plugin.Connectivity;

namespace Melbetra.ViewModels
{
    public class NumberRegistrationPageViewModel : BaseRegistrationViewModel
    {
        /// <summary>
        /// Company id sent with every API call and passed to the email pages; it defaults to "1".
        /// </summary>
        private string _idazienda;
        private List<Country> _countries;
        private Country selectedCountry;
        private string phoneNumber;

        public Registration User { get; set; }
        public bool IsLogin { get; set; }
        public List<Country> Countries
        {
            get => _countries;
            set => this.RaiseAndSetIfChanged(ref _countries, value);
        }
        public Country SelectedCountry
        {
            get => selectedCountry;
            set => this.RaiseAndSetIfChanged(ref selectedCountry, value);
        }
        public string PhoneNumber
        {
            get => phoneNumber;
            set => this.RaiseAndSetIfChanged(ref phoneNumber, value);
        }

        public NumberRegistrationPageViewModel(List<Country> countries, bool loginmode, string idazienda = "1")
        {
            this.TitleFirstLine = Catalog.GetValue("NumberRegistrationFirstLineTitle");
            this.TitleSecondLine = Catalog.GetValue("NumberRegistrationSecondLineTitle");
            this.ButtonAvantiText = Catalog.GetValue("ButtonAvantiText");
            this._idazienda = idazienda;
            this.Subtitle = Catalog.GetValue("NumberRegistrationSubtitle");
            if (loginmode)
            {
                OptionLink = Catalog.GetValue("NumberLoginOptionLink");
                OptionalLinkCommand = ReactiveCommand.CreateFromTask(() => NavigateToLoginWithEmail());
            }
            else
            {
                this.OptionLink = Catalog.GetValue("NumberRegistrationOptionLink");
                OptionalLinkCommand = ReactiveCommand.CreateFromTask(() => NavigateToRegisterWithEmail());
            }

            this.IsLogin = loginmode;

            // Next is enabled only while the phone number has a non-blank character and a country is selected.
            this.NavigateNextCommand = ReactiveCommand.CreateFromTask(NavigateToOTPPageCommand, this.WhenAnyValue(vm => vm.PhoneNumber, vm => vm.SelectedCountry, (phonenumber, country) => !string.IsNullOrWhiteSpace(phonenumber) && country != null));

            // Appearing searches this list, so it must be set before the page appears.
            Countries = countries;
        }

        private async Task NavigateToLoginWithEmail()
        {
            await Navigator.PushAsync(Build.ViewModel(() => new EmailLoginViewModel(LoginMode.Login, Countries, _idazienda)));
        }

        private async Task NavigateToRegisterWithEmail()
        {
            await Navigator.PushAsync(Build.ViewModel(() => new EmailLoginViewModel(LoginMode.Registrazione, Countries, _idazienda)));
        }

        public override async Task Appearing()
        {
            await base.Appearing();
            // Cleared on every appearance, so returning to this page shows an empty number.
            this.PhoneNumber = "";
            string countryCode = GetCountryCode();
            // Codes are compared without regard to case, and no match leaves SelectedCountry null,
            // which keeps Next disabled.
            SelectedCountry = Countries.FirstOrDefault(c => c.code.Equals(countryCode, StringComparison.OrdinalIgnoreCase));
        }

        private string GetCountryCode()
        {
            // For example, "it-IT" splits into "it" and "IT" and returns "IT", while a culture
            // name without a region such as "it" gives an empty code.
            var culture = System.Globalization.CultureInfo.CurrentCulture.ToString();
            var spliited = culture.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            return spliited.Length > 1 ? spliited[1] : string.Empty;
        }

        private async Task NavigateToOTPPageCommand()
        {
            ErrorMessage = String.Empty;
            // Starts as a failure with an empty message; the offline branch returns before it is
            // read.
            RegistrationResponse res = new RegistrationResponse() { success = false, message = "" };
            // The loading dialog is closed when this block ends, before the result is handled, so
            // it is gone before navigating or showing an error.
            using (UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(500);

                // When offline, the Oops page is shown and the method returns without calling the
                // API or setting ErrorMessage.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    var title = Catalog.GetValue("OfflineTitle");
                    var subtitle = Catalog.GetValue("OfflineSubtitle");
                    await Navigator.PushAsync(Build.ViewModel(() => new OopsPageViewModel(title, subtitle)));
                    return;
                }

                if (IsLogin)
                {
                    // Spaces are removed before sending, so "333 123 4567" becomes "3331234567";
                    // the country code and dial code come from the selected country.
                    res = APIService.Login(SelectedCountry.code, SelectedCountry.dial_code, PhoneNumber.Replace(" ", ""), _idazienda);

                }
                else
                {
                    res = APIService.RegisterNewNumber(SelectedCountry.code, SelectedCountry.dial_code, PhoneNumber.Replace(" ", ""), _idazienda);

                }
            }
            if (res.success)
            {
                // A success with a null payload neither navigates nor sets an error.
                if (res.payload != null)
                {
                    try
                    {
                        // The payload is turned into a string and parsed as a Registration, which
                        // is stored before the OTP page is pushed.
                        var userRes = JsonConvert.DeserializeObject<Registration>(res.payload.ToString());

                        UserPersistence.SaveUser(userRes);
                        OTPMode mode;
                        if (IsLogin)
                        {
                            mode = OTPMode.UserLogin;
                        }
                        else
                        {
                            mode = OTPMode.UserRegistration;
                            // The chosen country is saved only when registering, not when logging
                            // in.
                            SettingsPersistence.SaveCountrySetting(SelectedCountry);
                        }
                        await Navigator.PushAsync(Build.ViewModel(() => new OTPPageViewModel(mode)));
                        
                    }
                    catch (Exception e)
                    {
                        // The exception message is used as a Catalog key.
                        this.ErrorMessage = Catalog.GetValue(e.Message);
                    }
                }
            }
            else
            {
                // If the message is null, the fallback text is used as the Catalog key instead.
                this.ErrorMessage = Catalog.GetValue(res?.message ?? "Something goes wrong");
            }
        }
    }
}
