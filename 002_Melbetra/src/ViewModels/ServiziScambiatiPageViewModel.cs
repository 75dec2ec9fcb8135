/*
 * Lets the user pick a date range, which defaults to the last 30 days. For that range it loads the
 * partner companies with exchanged services, lets the user choose one through a search modal, and
 * downloads a PDF report for the choice. A calendar layer edits one date at a time: ActiveCalendar
 * opens it for the start or end date, and OK or Cancel closes it. OK writes the picked date back
 * only when it keeps the start before the end. Any change of DateFrom or DateTo reloads the
 * company list, and the reload clears the selection if that company is no longer listed. The Next
 * command is enabled only while a company is selected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Melbetra.Models;
using Melbetra.Services;
using RalneTra.Models;
using Nostromo;
using Nostromo.Interfaces;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melbetra.ViewModels
{
    public class ServiziScambiatiPageViewModel : BaseRegistrationViewModel
    {

        private DateTime dateFrom;
        public DateTime DateFrom
        {
            get => dateFrom;
            set => this.RaiseAndSetIfChanged(ref dateFrom, value);
        }

        private DateTime dateTo;
        public DateTime DateTo
        {
            get => dateTo;
            set => this.RaiseAndSetIfChanged(ref dateTo, value);
        }

        /// <summary>
        /// The working date shown in the calendar layer, which is committed to DateFrom or DateTo
        /// only on OK; setting it also refreshes the two header strings.
        /// </summary>
        private DateTime calendarDate;
        public DateTime CalendarDate
        {
            get => calendarDate;
            set
            {
                this.RaiseAndSetIfChanged(ref calendarDate, value);
                HeaderViewYearText = value.ToString("yyyy", CurrentCultureInfo);
                HeaderViewDateText = value.ToString("ddd, dd MMMM", CurrentCultureInfo);
            }
        }

        private string dateFromCalendarDateText;
        public string DateFromCalendarDateText
        {
            get => dateFromCalendarDateText;
            set => this.RaiseAndSetIfChanged(ref dateFromCalendarDateText, value);
        }

        private string dateToCalendarDateText;
        public string DateToCalendarDateText
        {
            get => dateToCalendarDateText;
            set => this.RaiseAndSetIfChanged(ref dateToCalendarDateText, value);
        }

        private string headerViewYearText;
        public string HeaderViewYearText
        {
            get => headerViewYearText;
            set => this.RaiseAndSetIfChanged(ref headerViewYearText, value);
        }

        private string headerViewDateText;
        public string HeaderViewDateText
        {
            get => headerViewDateText;
            set => this.RaiseAndSetIfChanged(ref headerViewDateText, value);
        }

        /// <summary>
        /// Tells which of the two dates the open calendar is editing: true for DateFrom, false for
        /// DateTo.
        /// </summary>
        private bool isDateFromActive;
        public bool IsDateFromActive
        {
            get => isDateFromActive;
            set => this.RaiseAndSetIfChanged(ref isDateFromActive, value);
        }

        private bool isCalendarLayerVisible;
        public bool IsCalendarLayerVisible
        {
            get => isCalendarLayerVisible;
            set => this.RaiseAndSetIfChanged(ref isCalendarLayerVisible, value);
        }

        /// <summary>
        /// Replaced as a whole by each LoadAziende, and used as the source list for the search
        /// modal.
        /// </summary>
        private List<AziendaModel> aziende;
        public List<AziendaModel> Aziende
        {
            get => aziende;
            set => this.RaiseAndSetIfChanged(ref aziende, value);
        }

        private bool isSearchActive;
        /// <summary>
        /// True only while LoadAziende is running.
        /// </summary>
        public bool IsSearchActive
        {
            get => isSearchActive;
            set => this.RaiseAndSetIfChanged(ref isSearchActive, value);
        }

        private AziendaModel selectedAzienda;
        public AziendaModel SelectedAzienda
        {
            get => selectedAzienda;
            set => this.RaiseAndSetIfChanged(ref selectedAzienda, value);
        }

        public ICommand OnAnnullaButtonClickedCommand { get; private set; }

        public ICommand OnOkButtonClickedCommand { get; private set; }

        public ICommand CleanAziendaCommand { get; private set; }

        public CultureInfo CurrentCultureInfo { get; set; }

        public ServiziScambiatiPageViewModel()
        {
            // Same culture rule as elsewhere: the first specific culture whose name ends with the
            // catalog language, or the current culture.
            CurrentCultureInfo = CultureInfo.GetCultures(CultureTypes.SpecificCultures).FirstOrDefault(c => c.Name.EndsWith(Catalog.GetLanguage())) ?? CultureInfo.CurrentCulture;
            SelectedAzienda = null;

            OnAnnullaButtonClickedCommand = ReactiveCommand.Create(() => closeCalendarPicker(true));
            OnOkButtonClickedCommand = ReactiveCommand.Create(() => closeCalendarPicker(false));
            CleanAziendaCommand = ReactiveCommand.Create(() => cleanSelectedAzienda());

            // The fields are written directly here, so no change notification fires for these
            // defaults.
            dateFrom = DateTime.Today.AddDays(-30);
            DateFromCalendarDateText = dateFrom.ToString("ddd, dd MMMM yyyy", CurrentCultureInfo);

            dateTo = DateTime.Today;
            CalendarDate = DateTime.Today;

            DateToCalendarDateText = dateTo.ToString("ddd, dd MMMM yyyy", CurrentCultureInfo);


            //COMANDO TASTO AVANTI
            NavigateNextCommand = ReactiveCommand.CreateFromTask(
                () => DownloadReportServiziPdf(),
                this.WhenAnyValue(vm => vm.SelectedAzienda).Select(azienda => azienda != null));

            // WhenAnyValue emits the current values when subscribed, so the list loads once at
            // construction with the default range and again after every change to either date.
            this.WhenAnyValue(
                vm => vm.DateTo, vm => vm.DateFrom,
                (dt, df) => new { dateToNotNull = !dateTimeIsNull(dt), dateFromNotNull = !dateTimeIsNull(df) })
                .Subscribe(async x => { if (x.dateToNotNull && x.dateFromNotNull) await LoadAziende(); });
        }

        bool dateTimeIsNull(DateTime test)
        {
            return false;
        }

        private async Task DownloadReportServiziPdf()
        {
            using (UserDialogs.Instance.Loading())
            {
                // The loading indicator is shown and the request starts after a 250 ms pause.
                await Task.Delay(250);

                // The requesting company is the stored one, or id 1 when none is stored;
                // LoadAziende uses the same rule.
                var aziendaId = UserPersistence.GetStoredAzienda()?.Id ?? 1;

                // SelectedAzienda is not null here because the Next command is enabled only while
                // a company is selected.
                var result = await AziendeAPIService.DownloadPdfServiziScambiati(aziendaId, DateFrom, DateTo, SelectedAzienda.IDAzienda);
                // A PDF is opened only when a file comes back, saved under a name made of the
                // partner and the dates; anything else shows the error alert.
                if (result.Content != null)
                {
                    // With partner 42 the file is named ServiziScambiati_42_ followed by both
                    // dates in yyyyMMdd form, joined by an underscore.
                    await UserCommandService.SaveAndOpenFileAsync(result.Content, $"ServiziScambiati_{SelectedAzienda.IDAzienda}_{DateFrom:yyyyMMdd}_{DateTo:yyyyMMdd}.pdf");
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(Catalog.GetValue("ErroreDownloadPdfServiziScambiati"));
                }
            }
        }

        private void cleanSelectedAzienda()
        {
            SelectedAzienda = null;
        }

        public async Task SearchAzienda()
        {
            // Opens a single-selection search over the loaded Aziende, searched by Nome and using
            // IDAzienda as the key and Nome as the display text; the chosen item comes back
            // through ConfirmAzienda, so Aziende must already be loaded.
            await Navigator.PushModalAsync(Build.ViewModel(() => new SearchListPageViewModel(typeof(AziendaModel), Catalog.GetValue("AziendeSearchTitle"), Aziende.Cast<object>().ToList(), Melbetra.Models.SelectionMode.Single, ConfirmAzienda,
             new List<string> { "Nome" }, nameof(AziendaModel.IDAzienda), nameof(AziendaModel.Nome))));
        }

        internal void ActiveCalendar(bool isFrom)
        {
            // The calendar starts at the date it is editing, read from the field.
            IsDateFromActive = isFrom;
            CalendarDate = IsDateFromActive ? dateFrom : dateTo;
            IsCalendarLayerVisible = true;
        }

        /// <summary>
        /// Both buttons hide the layer; Cancel discards CalendarDate and leaves both dates as they
        /// were.
        /// </summary>
        private async void closeCalendarPicker(bool cancel)
        {
            IsCalendarLayerVisible = false;

            if (!cancel)
            {
                //controlla che le date siano nel range opportuno
                if (checkDateRangeCorrect(CalendarDate))
                {
                    if (IsDateFromActive)
                    {
                        DateFromCalendarDateText = CalendarDate.ToString("ddd, dd MMMM yyyy", CurrentCultureInfo);
                        // Setting DateFrom or DateTo triggers the reload through the subscription
                        // in the constructor.
                        DateFrom = CalendarDate;
                    }
                    else
                    {
                        DateToCalendarDateText = CalendarDate.ToString("ddd, dd MMMM yyyy", CurrentCultureInfo);
                        DateTo = CalendarDate;
                    }
                }
                else
                {
                    // A rejected date leaves both dates and their texts unchanged.
                    await UserDialogs.Instance.AlertAsync(Catalog.GetValue("ErroreDateServiziScambiatiPageText"));
                }
            }
        }

        private bool checkDateRangeCorrect(DateTime date)
        {
            // The check is strict: with DateTo on the 10th, a start on the 10th is rejected and
            // the 9th is accepted; an end date must likewise be after DateFrom.
            return (IsDateFromActive) ? date < dateTo : date > dateFrom;
        }

        public async Task LoadAziende()
        {
            IsSearchActive = true;

            int aziendaId = UserPersistence.GetStoredAzienda()?.Id ?? 1;

            var loadedAziende = await AziendeAPIService.GetAziendeServiziScambiati(aziendaId, DateFrom, DateTo);
            Aziende = loadedAziende;

            // The selection is kept only if a loaded company has the same Nome, so matching is by
            // name and not by id; otherwise it is cleared, which disables Next.
            if (SelectedAzienda != null &&  !Aziende.Any(a => a?.Nome?.Equals(SelectedAzienda.Nome) == true))
            {
                cleanSelectedAzienda();
            }

            IsSearchActive = false;
        }

        private void ConfirmAzienda(List<object> obj)
        {
            // An empty result sets the selection to null, which disables Next.
            SelectedAzienda = (AziendaModel)obj.FirstOrDefault();
        }
    }
}
