using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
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
    /// A new passenger for the customer's list: name, surname and phone are required, the email is
    /// optional but must be valid, the note is free. Saved for the same customer and company as the
    /// list, then the list is shown again.
    /// </summary>
    public class PasseggeroDetailPageViewModel : BaseRegistrationViewModel
    {
        /// <summary>
        /// When true, customer and company ids come from the stored trip, as in the list.
        /// </summary>
        private readonly bool isAdmin;

        private string name;
        private string surname;
        private string phoneNumber;
        private string email;
        private string note;
        private List<Country> countries;
        private Country selectedCountry;
        private bool editMode = true;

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

        /// <summary>
        /// The number without the country's prefix, which SelectedCountry gives.
        /// </summary>
        public string PhoneNumber
        {
            get => phoneNumber;
            set => this.RaiseAndSetIfChanged(ref phoneNumber, value);
        }

        public string Email
        {
            get => email;
            set => this.RaiseAndSetIfChanged(ref email, value);
        }

        public string Note
        {
            get => note;
            set => this.RaiseAndSetIfChanged(ref note, value);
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

        public bool EditMode
        {
            get => editMode;
            set => this.RaiseAndSetIfChanged(ref editMode, value);
        }

        public IMelbetraPasseggeriAPI PasseggeriAPI { get; set; }

        public PasseggeroDetailPageViewModel(List<Country> countries, bool isAdmin)
        {
            this.isAdmin = isAdmin;
            Countries = countries;
            PasseggeriAPI = (IMelbetraPasseggeriAPI)Container.Default.Resolve(typeof(IMelbetraPasseggeriAPI));
            ButtonAvantiText = Catalog.GetValue("ButtonSalvaText");

            var countryCode = SettingsPersistence.GetCountrySetting()?.code ?? GetCountryCode();
            SelectedCountry = Countries?.FirstOrDefault(c => c.code.Equals(countryCode, StringComparison.OrdinalIgnoreCase));

            // Save is enabled only with a name, a surname, a phone number and its country.
            NavigateNextCommand = ReactiveCommand.CreateFromTask(SavePasseggero,
                this.WhenAnyValue(vm => vm.Name, vm => vm.Surname, vm => vm.PhoneNumber, vm => vm.SelectedCountry,
                    (n, s, p, c) => !string.IsNullOrWhiteSpace(n) && !string.IsNullOrWhiteSpace(s) && !string.IsNullOrWhiteSpace(p) && c != null));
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

        private async Task SavePasseggero()
        {
            ErrorMessage = string.Empty;
            if (!string.IsNullOrWhiteSpace(Email) && !EmailIsValid())
            {
                ErrorMessage = Catalog.GetValue("UserRegistrationErrorTextEmail");
                return;
            }

            Registration user = UserPersistence.GetStoredUser();
            ViaggiModel viaggio = ViaggioPersistence.GetStoredViaggio();
            var clienteid = isAdmin ? viaggio.ID_Cliente : user.cliente.IDCliente;
            var aziendaid = isAdmin ? viaggio.ID_Azienda : user.cliente.ID_Azienda;

            var passeggero = new Passeggeri
            {
                ID_Cliente = clienteid,
                IDAzienda = aziendaid,
                Nome = Name.Trim(),
                Cognome = Surname.Trim(),
                Passeggero = $"{Name.Trim()} {Surname.Trim()}",
                Cellulare = SelectedCountry.dial_code + PhoneNumber.Replace(" ", ""),
                Email = Email?.Trim(),
                Note = Note
            };
            PasseggeriRequest request = new PasseggeriRequest
            {
                clienteid = clienteid.ToString(),
                aziendaid = aziendaid.ToString(),
                token = user.lrm.access_token,
                passeggerimodel = JsonConvert.SerializeObject(passeggero)
            };

            PasseggeriResponse response;
            using (UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(500);
                response = PasseggeriAPI.InsertNewPasseggero(request);
            }

            if (response?.success == true)
            {
                // The list reloads from the server when it shows again.
                await Navigator.PopAsync(true);
            }
            else
            {
                ErrorMessage = Catalog.GetValue(response?.message ?? "Something goes wrong");
            }
        }
    }
}
