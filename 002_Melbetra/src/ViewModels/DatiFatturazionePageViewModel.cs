/*
 * Loads a country list from a packaged JSON file, fetches the stored customer's billing data from
 * the API when the page appears, copies it into bindable form properties, and saves the edited
 * form back. The constructor blocks until the countries are read and selects a default country
 * from Nazione or from the current culture's region. Setting SelectedCountry writes its code into
 * Nazione, which feeds both the save command's enablement and later country lookups. The save
 * command is enabled only when the required fields are filled; it copies the form into Dati, posts
 * it together with the serialized customer, and pops the page on success. User is set in Appearing
 * and read again by the save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Melbetra.Interfaces;
using Melbetra.Models;
using Newtonsoft.Json;
using Nostromo.Navigation;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melbetra.ViewModels
{
    public class DatiFatturazionePageViewModel : BaseRegistrationViewModel
    {
        public DatiFatturazionePageViewModel()
        {
            // Task.Run(...).Wait() makes the constructor wait for the file read, so Countries is
            // already filled when later code reads it, such as the lookup in Appearing.
            Task.Run(async () =>
            {
                using var stream = await FileSystem.OpenAppPackageFileAsync("countries.json");
                using var reader = new StreamReader(stream);
                var contents = await reader.ReadToEndAsync();
                Countries = JsonConvert.DeserializeObject<List<Country>>(contents);
                // At construction Nazione is still null, so GetCountryCode falls back to the
                // culture region. For example, culture "it-IT" yields "IT", which is matched
                // against each code ignoring case.
                var countryCode = GetCountryCode();
                // With no matching code, FirstOrDefault returns null and no country is selected.
                var country = Countries.FirstOrDefault(c => c.code.Equals(countryCode, StringComparison.InvariantCultureIgnoreCase));
                if (country != null)
                    SelectedCountry = country;
            }).Wait();

            ButtonAvantiText = Catalog.GetValue("DatiFatturazioneSalva");

            // Each WhenAnyValue emits whether one field is non-blank. CombineLatest gathers the
            // eight flags into a tuple again whenever any of the fields changes.
            NavigateNextCommand = ReactiveCommand.CreateFromTask(() => SendDatiCommand(),
                this.WhenAnyValue(
                    vm => vm.RagioneSociale,
                    n => !string.IsNullOrWhiteSpace(n))
                .CombineLatest(
                this.WhenAnyValue(
                    vm => vm.PartitaIva,
                    sn => !string.IsNullOrWhiteSpace(sn)),
                this.WhenAnyValue(
                    vm => vm.CodiceFiscale,
                    sn => !string.IsNullOrWhiteSpace(sn)),
                this.WhenAnyValue(
                    vm => vm.Citta,
                    em => !string.IsNullOrWhiteSpace(em)),
                this.WhenAnyValue(
                    vm => vm.Indirizzo,
                    n => !string.IsNullOrWhiteSpace(n)),
                this.WhenAnyValue(
                    vm => vm.Provincia,
                    n => !string.IsNullOrWhiteSpace(n)),
                this.WhenAnyValue(
                    vm => vm.Cap,
                    n => !string.IsNullOrWhiteSpace(n)),
                this.WhenAnyValue(
                    vm => vm.Nazione,
                    n => !string.IsNullOrWhiteSpace(n)),

                (namePresent, pivaPresent, cfPresent, cittaPresent, indirizzoPresent, provinciaPresent, capPresent, nazionePresent) => (namePresent, pivaPresent, cfPresent, cittaPresent, indirizzoPresent, provinciaPresent, capPresent, nazionePresent))
                .Select(x =>
                {
                    // Requires RagioneSociale, Citta, Indirizzo, Provincia, Cap and Nazione, plus
                    // at least one of PartitaIva or CodiceFiscale. For example, PartitaIva "" with
                    // CodiceFiscale filled still enables the command.
                    if (x.namePresent && (x.pivaPresent || x.cfPresent) && x.cittaPresent && x.indirizzoPresent && x.provinciaPresent && x.capPresent)
                        return x.nazionePresent;

                    return false;
                }));
            // Cap starts as an empty string rather than null. The whitespace check treats both as
            // blank, so the command stays disabled until Cap is typed or loaded.
            Cap = string.Empty;
        }

        #region Properties

        string ragionesociale;
        public string RagioneSociale { get => ragionesociale; set => this.RaiseAndSetIfChanged(ref ragionesociale, value); }


        string partitaiva;
        public string PartitaIva { get => partitaiva; set => this.RaiseAndSetIfChanged(ref partitaiva, value); }

        string codiceFiscale;
        public string CodiceFiscale { get => codiceFiscale; set => this.RaiseAndSetIfChanged(ref codiceFiscale, value); }

        string indirizzo;
        public string Indirizzo { get => indirizzo; set => this.RaiseAndSetIfChanged(ref indirizzo, value); }

        string citta;
        public string Citta { get => citta; set => this.RaiseAndSetIfChanged(ref citta, value); }

        string provincia;
        public string Provincia { get => provincia; set => this.RaiseAndSetIfChanged(ref provincia, value); }

        string cap;
        public string Cap { get => cap; set => this.RaiseAndSetIfChanged(ref cap, value); }

        string nazione;
        public string Nazione { get => nazione; set => this.RaiseAndSetIfChanged(ref nazione, value); }

        string codicedestinatario;
        public string CodiceDestinatario { get => codicedestinatario; set => this.RaiseAndSetIfChanged(ref codicedestinatario, value); }

        string pec;
        public string Pec { get => pec; set => this.RaiseAndSetIfChanged(ref pec, value); }

        string errorMessage;
        public string ErrorMessage { get => errorMessage;
            set
            {
                // The error area follows the message: any non-empty text shows it, and null or
                // empty hides it. This flag is raised before the message's own change
                // notification.
                ErrorVisible = !string.IsNullOrEmpty(value);

                this.RaiseAndSetIfChanged(ref errorMessage, value);
            }
        }

        bool errorVisible;
        public bool ErrorVisible { get => errorVisible; set => this.RaiseAndSetIfChanged(ref errorVisible, value); }

        List<Country> _countries;

        public Registration User { get; set; }
        public ClientiModel Cliente { get; set; }
        public PA_CessionarioCommittente Dati { get; set; }
        public ICommand NavigateNextCommand { get; set; }
        public List<Country> Countries { get => _countries; set => this.RaiseAndSetIfChanged(ref _countries, value); }

        private Country selectedCountry;
        public Country SelectedCountry
        {
            get => selectedCountry;
            set
            {
                // Choosing a country overwrites Nazione with its code, so the Nazione condition in
                // the save command tracks the picker.
                Nazione = value.code;
                this.RaiseAndSetIfChanged(ref selectedCountry, value);
            }
        }

        #endregion Properties

        public override void Load()
        {
            base.Load();
        }

        async public override Task Appearing()
        {
            // The loading dialog covers the whole fetch and is hidden when the using block
            // disposes it.
            using (IProgressDialog loader = UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(500);

                User = UserPersistence.GetStoredUser();
                // The stored user's cliente object is serialized and passed to
                // GetDatiFatturazione, which is called synchronously.
                string json = JsonConvert.SerializeObject(User.cliente);
                RegistrationResponse response = APIService.GetDatiFatturazione(json);

                if (response.success)
                {
                    // The payload is turned back into text with ToString and then deserialized
                    // into the billing model.
                    Dati = JsonConvert.DeserializeObject<PA_CessionarioCommittente>(response.payload.ToString());
                    MapFromDatiToModel();

                    // After mapping, Nazione holds the loaded value, so GetCountryCode returns it
                    // instead of the culture region. If no entry matches, the picker keeps its
                    // earlier selection while Nazione keeps the loaded value.
                    var countryCode = GetCountryCode();
                    var country = Countries.FirstOrDefault(c => c.code.Equals(countryCode, StringComparison.InvariantCultureIgnoreCase));
                    if (country != null)
                        SelectedCountry = country;
                }
                else
                {
                    // The server's message is used as a key into Catalog. Setting ErrorMessage
                    // also sets ErrorVisible to true.
                    ErrorMessage = Catalog.GetValue(response.message);
                }
            }

            await base.Appearing();
        }

        /// <summary>
        /// Reads from Dati, so Dati must already be set; Appearing calls this right after
        /// deserializing. Field names differ between the two sides, for example Denominazione to
        /// RagioneSociale, IdCodice to PartitaIva and Comune to Citta.
        /// </summary>
        public void MapFromDatiToModel()
        {
            RagioneSociale = Dati.Denominazione;
            PartitaIva = Dati.IdCodice;
            CodiceFiscale = Dati.CodiceFiscale;
            Indirizzo = Dati.Indirizzo;
            Citta = Dati.Comune;
            Provincia = Dati.Provincia;
            Cap = Dati.CAP;
            Nazione = Dati.Nazione;
            CodiceDestinatario = Dati.CodiceDestinatario;
            Pec = Dati.PEC;
        }

        public void MapFromModelToDati()
        {
            Dati ??= new PA_CessionarioCommittente();
            Dati.Denominazione = RagioneSociale;
            // CodiceFiscale and IdCodice are sent as "" instead of null, since only one of the two
            // is required. All other fields are copied as they are.
            Dati.CodiceFiscale = CodiceFiscale ?? "";
            Dati.IdCodice      = PartitaIva ?? "";
            Dati.Indirizzo = Indirizzo;
            Dati.Comune = Citta;
            Dati.Provincia = Provincia;
            Dati.CAP = Cap;
            Dati.Nazione = Nazione;
            Dati.CodiceDestinatario = CodiceDestinatario;
            Dati.PEC= Pec;
        }

        /// <summary>
        /// Writes the form back into Dati before sending, creating it when Appearing did not load
        /// it.
        /// </summary>
        async Task SendDatiCommand()
        {
            // Clearing the message also hides the error area before a new attempt.
            ErrorMessage = string.Empty;
            if (CheckData())
            {
                MapFromModelToDati();

                using (IProgressDialog loader = UserDialogs.Instance.Loading(""))
                {
                    await Task.Delay(500);
                    // Both the edited Dati and the user's cliente are serialized and sent in one
                    // synchronous SaveDatiFatturazione call.
                    var modelloJson = JsonConvert.SerializeObject(Dati);
                    var clienteJson = JsonConvert.SerializeObject(User.cliente);
                    RegistrationResponse response = APIService.SaveDatiFatturazione(clienteJson, modelloJson);
                    if (!response.success)
                    {
                        ErrorMessage = Catalog.GetValue(response.message);
                        ErrorVisible = true;
                    }
                    else
                    {
                        ErrorVisible = false;
                        ErrorMessage = "";

                        UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("DatiFatturazioneSaved")));
                        // On success a toast confirms the save and the page is popped off the
                        // navigation stack.
                        await Navigator.PopAsync();
                    }
                }
            }
        }

        public bool IsCfValid()
        {
            return true;
        }

        public bool IsValid()
        {
            return true;

        }

        /// <summary>
        /// Returns Nazione when it is set; otherwise returns the region part of the culture name.
        /// For example, "it-IT" splits into ["it", "IT"], giving "IT".
        /// </summary>
        string GetCountryCode()
        {
            var currentCulture = System.Globalization.CultureInfo.CurrentCulture.ToString();
            if (!string.IsNullOrEmpty(Nazione))
            {
                return Nazione;
            }

            var parts = currentCulture.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);

            // A culture name with no region part, such as the invariant culture, gives no code.
            return parts.Length > 1 ? parts[1] : null;
        }

        public bool CheckData()
        {
            try
            {
                return true;
            }
            catch { return false; }
        }
    }
}
