/*
 * Drives a screen that changes a trip's progress status. It loads the stored trip, maps its
 * boolean flags onto an ordered chain of step states, and lets a picked status mark that step and
 * every earlier one completed. It then writes the flags back and saves the trip. The constructor
 * reads the trip and seeds the steps, Appearing prepares the inner trip view model and the label
 * list once, StatusScelto rewrites the steps, and CambiaStatus persists the trip and runs the
 * caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ReactiveUI;

namespace Melbetra.ViewModels
{
    public class CambiaStatusPageViewModel : BaseRegistrationViewModel
    {
        #region enums

        public enum StepStatus
        {
            NotStarted,
            InProgress,
            Completed
        }

        #endregion

        #region members

        /// <summary>
        /// Localized labels shown for selection; StatusScelto compares the chosen string against
        /// the same catalog values, so the two lists must stay aligned.
        /// </summary>
        private List<string> stati;
        private StepStatus _prenotato;
        private StepStatus _assegnato;
        private StepStatus _autistaConfermato;
        private StepStatus _inCorso;
        private StepStatus _concluso;
        private StepStatus _ricevutaFiscale;
        private StepStatus _daFatturare;
        private StepStatus _fatturato;
        private StepStatus _annullato;
        private bool _saveAndNotify;
        /// <summary>
        /// Callback supplied by the creator, awaited only after CambiaStatus has saved without
        /// throwing.
        /// </summary>
        private readonly Func<Task> buttonAction;

        /// <summary>
        /// Inner trip view model built from the current trip's id; CambiaStatus hands it the trip
        /// and saves through it.
        /// </summary>
        private ViaggioVM ViaggioViewModel { get; set; }

        #endregion

        #region properties

        public List<string> Stati
        {
            get => stati;
            set => this.RaiseAndSetIfChanged(ref stati, value);
        }
        public StepStatus Prenotato
        {
            get => _prenotato;
            set => this.RaiseAndSetIfChanged(ref _prenotato, value);
        }

        public StepStatus Assegnato
        {
            get => _assegnato;
            set => this.RaiseAndSetIfChanged(ref _assegnato, value);
        }
        public StepStatus AutistaConfermato
        {
            get => _autistaConfermato;
            set => this.RaiseAndSetIfChanged(ref _autistaConfermato, value);
        }
        public StepStatus InCorso
        {
            get => _inCorso;
            set => this.RaiseAndSetIfChanged(ref _inCorso, value);
        }
        public StepStatus Concluso
        {
            get => _concluso;
            set => this.RaiseAndSetIfChanged(ref _concluso, value);
        }
        public StepStatus RicevutaFiscale
        {
            get => _ricevutaFiscale;
            set => this.RaiseAndSetIfChanged(ref _ricevutaFiscale, value);
        }
        public StepStatus DaFatturare
        {
            get => _daFatturare;
            set => this.RaiseAndSetIfChanged(ref _daFatturare, value);
        }

        public StepStatus Fatturato
        {
            get => _fatturato;
            set => this.RaiseAndSetIfChanged(ref _fatturato, value);
        }

        public StepStatus Annullato
        {
            get => _annullato;
            set => this.RaiseAndSetIfChanged(ref _annullato, value);
        }

        public bool SaveAndNotify
        {
            get => _saveAndNotify;
            set => this.RaiseAndSetIfChanged(ref _saveAndNotify, value);
        }

        public ViaggiModel CurrentViaggio { get; set; }

        private string IdAzienda { get; set; }

        #endregion

        #region constructor

        /// <summary>
        /// CurrentViaggio must be assigned first, because LoadStatuses and the ViaggioVM
        /// construction both read it.
        /// </summary>
        public CambiaStatusPageViewModel(Func<Task> buttonAction)
        {
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();

            LoadStatuses();

            ViaggioViewModel = new ViaggioVM(CurrentViaggio.IDViaggio);

            // When the trip already has a driver, its id is recorded as a string in the previous
            // driver selection of the inner view model.
            if (CurrentViaggio.ID_Autista != null)
                ViaggioViewModel.OldSelectedAutistaItem = new DropDownModule()
                {
                    ID = CurrentViaggio.ID_Autista.ToString()
                };

            NavigateNextCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await CambiaStatus();
            });

            ButtonAvantiText = Catalog.GetValue("ConfermaButtonSaveViaggioText");
            Title = Catalog.GetValue("CambiaStatusHeaderText");
            Subtitle = Catalog.GetValue("CambiaStatusSubtitleText");
            this.buttonAction = buttonAction;
        }

        #endregion

        #region methods

        private bool firstAppear = true;
        /// <summary>
        /// IdAzienda is refreshed on every appearance and falls back to "1" when no company is
        /// stored; the firstAppear flag makes initialization and the label list run only on the
        /// first appearance.
        /// </summary>
        public override async Task Appearing()
        {
            await base.Appearing();
            IdAzienda = UserPersistence.GetStoredAzienda()?.Id.ToString() ?? "1";

            if (firstAppear)
            {
                await ViaggioViewModel.Initialize();
                firstAppear = false;
                BottomButtonVisible = true;
                // The order follows the chain in StatusScelto; RicevutaFiscale and Annullato have
                // no label here.
                Stati = new List<string>
                {
                    Catalog.GetValue("StatusPrenotato"),
                    Catalog.GetValue("StatusAssegnato"),
                    Catalog.GetValue("StatusAutistaConfermato"),
                    Catalog.GetValue("StatusInCorso"),
                    Catalog.GetValue("StatusConcluso"),
                    Catalog.GetValue("StatusDaFatturare"),
                    Catalog.GetValue("StatusFatturato"),
                };
            }
        }

        /// <summary>
        /// Each trip flag becomes true only when its step is Completed. Assegnato, RicevutaFiscale
        /// and Annullato are not written back, so assignment is not changed here.
        /// </summary>
        private void BindStatuses()
        {
            CurrentViaggio.Prenotato = Prenotato == StepStatus.Completed;
            CurrentViaggio.ViaggioConfermatoAutista = AutistaConfermato == StepStatus.Completed;
            CurrentViaggio.InCorso = InCorso == StepStatus.Completed;
            CurrentViaggio.Concluso = Concluso == StepStatus.Completed;
            CurrentViaggio.ProntoFattura = DaFatturare == StepStatus.Completed;
            CurrentViaggio.Fatturato = Fatturato == StepStatus.Completed;
        }

        /// <summary>
        /// Clears every step, then marks steps Completed in chain order and stops right after the
        /// step whose label equals status. For the InCorso label, Prenotato, Assegnato,
        /// AutistaConfermato and InCorso end Completed, while Concluso, DaFatturare and Fatturato
        /// stay NotStarted. A string matching no label leaves all seven chain steps Completed, and
        /// a null status throws on Equals.
        /// </summary>
        public void StatusScelto(string status)
        {
            ResetStatuses();
            Prenotato = StepStatus.Completed;

            if (status.Equals(Catalog.GetValue("StatusPrenotato")))
                return;

            Assegnato = StepStatus.Completed;

            if (status.Equals(Catalog.GetValue("StatusAssegnato")))
                return;

            AutistaConfermato = StepStatus.Completed;

            if (status.Equals(Catalog.GetValue("StatusAutistaConfermato")))
                return;

            InCorso = StepStatus.Completed;

            if (status.Equals(Catalog.GetValue("StatusInCorso")))
                return;

            Concluso = StepStatus.Completed;

            if (status.Equals(Catalog.GetValue("StatusConcluso")))
                return;

            DaFatturare = StepStatus.Completed;

            if (status.Equals(Catalog.GetValue("StatusDaFatturare")))
                return;

            Fatturato = StepStatus.Completed;

            if (status.Equals(Catalog.GetValue("StatusFatturato")))
                return;
        }

        /// <summary>
        /// Annullato is not reset, so it keeps whatever value it had.
        /// </summary>
        public void ResetStatuses()
        {
            Prenotato = StepStatus.NotStarted;
            Assegnato = StepStatus.NotStarted;
            AutistaConfermato = StepStatus.NotStarted;
            InCorso = StepStatus.NotStarted;
            Concluso = StepStatus.NotStarted;
            RicevutaFiscale = StepStatus.NotStarted;
            DaFatturare = StepStatus.NotStarted;
            Fatturato = StepStatus.NotStarted;
        }

        /// <summary>
        /// Prenotato is set Completed unconditionally. Assegnato follows the presence of a driver,
        /// but a driver-confirmed trip forces it Completed even without a driver id.
        /// </summary>
        private void LoadStatuses()
        {
            Prenotato = StepStatus.Completed;

            if (CurrentViaggio.ID_Autista != null)
                Assegnato = StepStatus.Completed;
            else
                Assegnato = StepStatus.NotStarted;

            if (CurrentViaggio.ViaggioConfermatoAutista)
            {
                AutistaConfermato = StepStatus.Completed;
                Assegnato = StepStatus.Completed;
            }
            else
                AutistaConfermato = StepStatus.NotStarted;

            if (CurrentViaggio.InCorso)
                InCorso = StepStatus.Completed;
            else
                InCorso = StepStatus.NotStarted;

            if (CurrentViaggio.Concluso)
                Concluso = StepStatus.Completed;
            else
                Concluso = StepStatus.NotStarted;

            // A null RicevutaFiscale counts as NotStarted, the same as an explicit false.
            if (CurrentViaggio.RicevutaFiscale != null)
            {
                if (CurrentViaggio.RicevutaFiscale.Value)
                    RicevutaFiscale = StepStatus.Completed;
                else
                    RicevutaFiscale = StepStatus.NotStarted;
            }
            else
                RicevutaFiscale = StepStatus.NotStarted;

            if (CurrentViaggio.ProntoFattura)
                DaFatturare = StepStatus.Completed;
            else
                DaFatturare = StepStatus.NotStarted;

            if (CurrentViaggio.Fatturato)
                Fatturato = StepStatus.Completed;
            else
                Fatturato = StepStatus.NotStarted;
        }
        /// <summary>
        /// Removes VAT from a gross price as price × 100 / (100 + rate), using a rate of 10 when
        /// none is given. For example, 110 with no rate gives 100, and 122 at 22 gives 100. A rate
        /// of -100 makes the divisor zero and throws DivideByZeroException.
        /// </summary>
        private decimal scorporoIva(decimal price, decimal? vat)
        {
            var _vatNotNull = vat != null ? vat.Value : 10;
            return price * 100 / (100 + _vatNotNull);
        }
        /// <summary>
        /// The loading dialog stays up until the using block ends, after a fixed 500 ms pause. The
        /// trip is stored locally with its gross amount before any conversion.
        /// </summary>
        public async Task CambiaStatus()
        {
            using (var progressDialog = Acr.UserDialogs.UserDialogs.Instance.Loading(""))
            {
                await Task.Delay(500);

                BindStatuses();
                ViaggioPersistence.SaveViaggio(CurrentViaggio);
                // usiamo prezzo scorporato IVA
                var _importoLordo = CurrentViaggio.Importo;
                // Importo is temporarily replaced with the net converted value only for the admin
                // save.
                try
                {
                    if (CurrentViaggio.Importo != null)
                    {
                        var _importoRounded = this.scorporoIva(CurrentViaggio.Importo.Value, CurrentViaggio.AliquotaIva);
                        // The VAT-free amount goes through the currency helper along with the
                        // trip's requested currency, list currency and exchange rates, and the
                        // result becomes the amount sent to the admin save.
                        CurrentViaggio.Importo = Helpers.CurrencyHelper.CheckAndExchangeImportoEuro(_importoRounded, CurrentViaggio.ValutaRichiesta, CurrentViaggio.CambioValutaListino, CurrentViaggio.ValutaListino, CurrentViaggio.CambioValutaDaEuro);
                    }
                    // The inner view model receives CurrentViaggio while its Importo still holds
                    // the converted net figure.
                    ViaggioViewModel.ViaggioItem = CurrentViaggio;
                    await ViaggioViewModel.SaveViaggioAdmin();
                }
                finally
                {
                    // The gross amount is restored even when the admin save throws, so the trip
                    // never keeps the net value afterward.
                    CurrentViaggio.Importo = _importoLordo;
                }

                // The toast and the callback run only when the save succeeds; an exception skips
                // both and propagates after the dialog is disposed.
                Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig(Catalog.GetValue("CambioStatusSaved")));
                await buttonAction();
            }
        }

        #endregion
    }
}
