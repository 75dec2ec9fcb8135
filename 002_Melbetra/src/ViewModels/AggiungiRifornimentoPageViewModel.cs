/*
 * Lets a driver enter a new fuel refill, or shows an existing one, and sends it to the trips API
 * service. The constructor decides between new and existing by whether a record is passed, and
 * sets date and time to the current moment. Appearing then loads the vehicle list and, for an
 * existing record, copies its values into the bindable properties as comma-decimal text. The save
 * command reads those properties back and parses them. It adds the stored user's driver and
 * company details, inserts the record and pops the page on success.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Melbetra.Models;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    public class AggiungiRifornimentoPageViewModel : BaseViewModel
    {
        private DateTime data;
        private TimeSpan ora;
        private string kilometri;
        private SelezioneMezzoAutistaModel selectedMezzo;
        private List<SelezioneMezzoAutistaModel> mezzi;
        private string litri;
        private string importo;
        private string pagamento;
        private string stazione;
        private string indirizzo;
        private string note;
        /// <summary>
        /// Record passed to the constructor, or null for a new refill. Appearing reads it only
        /// after the vehicle list has loaded, so the matching vehicle can be selected.
        /// </summary>
        private RifornimentiCarburanteModel rifornimento;
        public DateTime Data
        {
            get { return data; }
            set { this.RaiseAndSetIfChanged(ref data, value); }
        }

        public TimeSpan Ora
        {
            get { return ora; }
            set { this.RaiseAndSetIfChanged(ref ora, value); }
        }

        /// <summary>
        /// Numeric inputs are kept as strings. Saving turns a comma into a dot before parsing, so
        /// "12,5" and "12.5" both give 12.5.
        /// </summary>
        public string Kilometri
        {
            get { return kilometri; }
            set { this.RaiseAndSetIfChanged(ref kilometri, value); }
        }

        public SelezioneMezzoAutistaModel SelectedMezzo
        {
            get { return selectedMezzo; }
            set { this.RaiseAndSetIfChanged(ref selectedMezzo, value); }
        }

        public List<SelezioneMezzoAutistaModel> Mezzi
        {
            get { return mezzi; }
            set { this.RaiseAndSetIfChanged(ref mezzi, value); }
        }

        public string Litri
        {
            get { return litri; }
            set { this.RaiseAndSetIfChanged(ref litri, value); }
        }

        public string Importo
        {
            get { return importo; }
            set { this.RaiseAndSetIfChanged(ref importo, value); }
        }

        public string Pagamento
        {
            get { return pagamento; }
            set { this.RaiseAndSetIfChanged(ref pagamento, value); }
        }

        public string Stazione
        {
            get { return stazione; }
            set { this.RaiseAndSetIfChanged(ref stazione, value); }
        }

        public string Indirizzo
        {
            get { return indirizzo; }
            set { this.RaiseAndSetIfChanged(ref indirizzo, value); }
        }

        public string Note
        {
            get { return note; }
            set { this.RaiseAndSetIfChanged(ref note, value); }
        }

        public bool IsNewRifornimento { get; set; }
        public ICommand AddRifornimentoCommand { get; set; }

        public AggiungiRifornimentoPageViewModel(RifornimentiCarburanteModel rifornimento = null)
        {
            IsNewRifornimento = rifornimento == null;
            this.rifornimento = rifornimento;
            AddRifornimentoCommand = ReactiveCommand.CreateFromTask(async () => await addRifornimento());
            // Data is set first because Ora copies its time of day, so both pickers start at the
            // current moment.
            Data = DateTime.Now;
            Ora = Data.TimeOfDay;
        }

        public override async Task Appearing()
        {
            await base.Appearing();

            // The loading dialog stays open until the using block ends, covering both the vehicle
            // fetch and the copy of the record.
            using (UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(200);
                Mezzi = await ViaggiAPIService.GetMezziDD();

                if (rifornimento != null)
                {
                    Data = rifornimento.Data;
                    Ora = rifornimento.Ora;
                    // SelectedMezzo stays null if the record's vehicle is not in the dropdown
                    // list. Saving then does nothing until a vehicle is chosen.
                    SelectedMezzo = Mezzi.FirstOrDefault(m => m.Id.Equals(rifornimento.ID_Auto));
                    // Stored values are divided by 100 before display: Km 12345 becomes 123.45,
                    // and the Replace gives "123,45" if the current culture printed a dot. Litri
                    // and Importo are also rounded to two decimals.
                    Kilometri = (rifornimento.Km / new decimal(100)).ToString().Replace(".", ",");
                    Litri = Math.Round(rifornimento.Litri.Value / new decimal(100), 2).ToString().Replace(".", ",");
                    Importo = Math.Round(rifornimento.Importo.Value / new decimal(100), 2).ToString().Replace(".", ",");
                    Pagamento = rifornimento.ModalitaPagamento;
                    Stazione = rifornimento.Stazione;
                    Indirizzo = rifornimento.Indirizzo;
                    Note = rifornimento.Note;
                }
            }
        }

        private async Task addRifornimento()
        {
            // Without a vehicle the command ends silently and nothing is sent.
            if (SelectedMezzo == null)
                return;
            // Takes the date part at midnight and adds the chosen time, so a picked time of 14:30
            // gives that date at 14:30.
            var dataAndOra = Data.Date.Add(Ora);
            var autisti = UserPersistence.GetStoredUser().autista;
            // Convert.ToDecimal returns 0 for a null string, so an untouched field is saved as 0,
            // while text that is not a number throws. Parsing uses the invariant culture, so the
            // result does not depend on device settings.
            var rifornimento = new RifornimentiCarburanteModel()
            {
                Data = dataAndOra,
                Litri = Convert.ToDecimal(Litri?.Replace(",", "."), CultureInfo.InvariantCulture),
                Importo = Convert.ToDecimal(Importo?.Replace(",", "."), CultureInfo.InvariantCulture),
                ModalitaPagamento = Pagamento,
                Stazione = Stazione,
                Indirizzo = Indirizzo,
                Note = Note,
                Autista = autisti.Intestazione,
                ID_Azienda = autisti.ID_Azienda,
                Utente = autisti.UserName,
                Km = Convert.ToDecimal(Kilometri?.Replace(",", "."), CultureInfo.InvariantCulture),
                ID_Auto = SelectedMezzo.Id
            };

            var result = await ViaggiAPIService.InsertRifornimentoCarburante(rifornimento);

            // When the insert reports failure the page stays open and no message is shown.
            if (result)
            {
                UserDialogs.Instance.Toast(new ToastConfig(Catalog.GetValue("RifornimentoSaved")));
                await Task.Delay(1000);
                await Navigator.PopAsync();
            }
        }
    }
}
