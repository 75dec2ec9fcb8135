using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Melbetra.Models;
using Newtonsoft.Json;
using Nostromo;
using Nostromo.Navigation;
using ReactiveUI;
using Xamarin.Essentials;

namespace Melbetra.ViewModels
{
    /// <summary>
    /// Completes the signed-in user's profile: name, surname, email and phone, all required. The
    /// email or phone the user signed in with comes filled in and cannot be changed. Saving goes
    /// back to the sync page, which opens home or comes back here while the user is pending.
    /// </summary>
    public class UserRegistrationPageViewModel : BaseRegistrationViewModel
    {
        private string name;
        private string surname;
        private string email;
        private string phone;
        private List<Country> countries;
        private Country selectedCountry;
        private bool allowEditEmail = true;
        private bool allowEditPhone = true;
        private Registration user;

        public string Name
        {
            get => name;
            set => this.RaiseAndSetIfChanged(ref name, value);
        }

        public string Surname
        {
            get => surname;
            set => this.RaiseAndSetIfChanged(ref surname, value);
        }

        public string Email
        {
            get => email;
            set => this.RaiseAndSetIfChanged(ref email, value);
        }

        /// <summary>
        /// The number without the country's prefix, which SelectedCountry gives.
        /// </summary>
        public string Phone
        {
            get => phone;
            set => this.RaiseAndSetIfChanged(ref phone, value);
        }

        public List<Country> Countries
        {
            get => countries;
            set => this.RaiseAndSetIfChanged(ref countries, value);
        }

        public Country SelectedCountry
        {
            get => selectedCountry;
            set => this.RaiseAndSetIfChanged(ref selectedCountry, value);
        }

        public bool AllowEditEmail
        {
            get => allowEditEmail;
            set => this.RaiseAndSetIfChanged(ref allowEditEmail, value);
        }

        public bool AllowEditPhone
        {
            get => allowEditPhone;
            set => this.RaiseAndSetIfChanged(ref allowEditPhone, value);
        }

        /// <summary>
        /// When true the page offers a close icon that signs the user out.
        /// </summary>
        public bool AllowLogout { get; }

        public ICommand LogoutCommand { get; set; }

        /// <summary>
        /// The keyboard's Done on the email field: it saves, as the button does.
        /// </summary>
        public ICommand NavigateToHomeCommand { get; set; }

        public UserRegistrationPageViewModel(bool allowLogout)
        {
            AllowLogout = allowLogout;
            Title = Catalog.GetValue("ProfiloMenuTitle");

            // Save is enabled only with every field filled in and a country for the phone.
            var canSave = this.WhenAnyValue(vm => vm.Name, vm => vm.Surname, vm => vm.Email, vm => vm.Phone, vm => vm.SelectedCountry,
                (n, s, e, p, c) => !string.IsNullOrWhiteSpace(n) && !string.IsNullOrWhiteSpace(s) && !string.IsNullOrWhiteSpace(e) && !string.IsNullOrWhiteSpace(p) && c != null);
            NavigateNextCommand = ReactiveCommand.CreateFromTask(SaveUser, canSave);
            NavigateToHomeCommand = NavigateNextCommand;
            LogoutCommand = ReactiveCommand.CreateFromTask(Logout);
        }

        public override void Load()
        {
            base.Load();

            user = UserPersistence.GetStoredUser();
            Name = user?.name;
            Surname = user?.surname;
            Email = user?.email;
            AllowEditEmail = string.IsNullOrEmpty(user?.email);
            AllowEditPhone = string.IsNullOrEmpty(user?.phone);
        }

        public override async Task Appearing()
        {
            await base.Appearing();

            if (Countries == null)
            {
                using (var stream = await FileSystem.OpenAppPackageFileAsync("countries.json"))
                using (var reader = new StreamReader(stream))
                {
                    var contents = await reader.ReadToEndAsync();
                    Countries = JsonConvert.DeserializeObject<List<Country>>(contents);
                }
                SetPhone(user?.phone);
            }
        }

        /// <summary>
        /// Splits a stored number into its country, by the longest matching prefix, and the rest.
        /// Without a prefix the country comes from the settings or the device.
        /// </summary>
        private void SetPhone(string number)
        {
            var country = string.IsNullOrEmpty(number) ? null : Countries
                .Where(c => !string.IsNullOrEmpty(c.dial_code) && number.StartsWith(c.dial_code))
                .OrderByDescending(c => c.dial_code.Length)
                .FirstOrDefault();
            if (country != null)
            {
                number = number.Substring(country.dial_code.Length);
            }
            else
            {
                var countryCode = SettingsPersistence.GetCountrySetting()?.code ?? GetCountryCode();
                country = Countries.FirstOrDefault(c => c.code.Equals(countryCode, StringComparison.OrdinalIgnoreCase));
            }
            SelectedCountry = country;
            Phone = number?.Trim();
        }

        /// <summary>
        /// The region part of the culture, e.g. "it-IT" gives "IT"; a bare "it" gives an empty
        /// string.
        /// </summary>
        private string GetCountryCode()
        {
            var parts = System.Globalization.CultureInfo.CurrentCulture.ToString().Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 1 ? parts[1] : string.Empty;
        }

        public bool EmailIsValid()
        {
            return !string.IsNullOrWhiteSpace(Email) && Regex.IsMatch(Email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        private async Task SaveUser()
        {
            ErrorMessage = string.Empty;
            if (!EmailIsValid())
            {
                ErrorMessage = Catalog.GetValue("UserRegistrationErrorTextEmail");
                return;
            }

            // A number that came with the user is sent back as it is; a new one with its prefix.
            var fullPhone = !AllowEditPhone ? user.phone : SelectedCountry.dial_code + Phone.Replace(" ", "");
            var idazienda = !string.IsNullOrEmpty(user?.idazienda) ? user.idazienda : UserPersistence.GetStoredAzienda()?.Id.ToString();
            RegistrationResponse response;
            using (UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(500);
                response = APIService.UpdateUser(Name.Trim(), Surname.Trim(), Email.Trim(), fullPhone, idazienda);
            }

            if (response?.success == true)
            {
                var updated = response.payload != null ? JsonConvert.DeserializeObject<Registration>(response.payload.ToString()) : null;
                if (updated == null)
                {
                    updated = UserPersistence.GetStoredUser();
                    updated.name = Name.Trim();
                    updated.surname = Surname.Trim();
                    updated.email = Email.Trim();
                    updated.phone = fullPhone;
                }
                UserPersistence.SaveUser(updated);
                await Navigator.SetNewRootAsync(Build.ViewModel(() => new SyncPageViewModel()), true);
            }
            else
            {
                ErrorMessage = Catalog.GetValue(response?.message ?? "Something goes wrong");
            }
        }

        /// <summary>
        /// Signs out as the home page does: the local company, configuration and settings go,
        /// then the session, and the sync page starts again.
        /// </summary>
        private async Task Logout()
        {
            UserPersistence.DeleteAzienda();
            ConfigurationPersistence.DeleteConfiguration();
            ConfigurationPersistence.DeleteLastHomeVisualized();
            SettingsPersistence.DeleteComunicazioniViste();
            SettingsPersistence.DeleteCurrency();
            await Auth.Logout();
            ThemePersistence.DeleteStoredTheme();
            await Navigator.SetNewRootAsync(Build.ViewModel(() => new SyncPageViewModel(false)), true);
        }
    }
}
