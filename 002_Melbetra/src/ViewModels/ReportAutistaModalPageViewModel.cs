/*
 * Backs a modal that closes a driver report. It holds the end date and time passed in, takes the
 * end kilometres from the user, and on save closes the modal and hands all three values to the
 * callback. Setting EndDate also refreshes three display strings, formatted in a culture chosen
 * from the catalog language.
 */
using Acr.UserDialogs;
using RalneTra.Models;
using Nostromo.Interfaces;
using ReactiveUI;
using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;

namespace Melbetra.ViewModels
{
    public class ReportAutistaModalPageViewModel : BaseViewModel
    {
        private Func<object, object, object, Task> value;

        /// <summary>
        /// The first specific culture whose name ends with the catalog's language code, or the
        /// current culture if none matches.
        /// </summary>
        public CultureInfo CurrentCultureInfo { get; }

        private string endDateText;
        public string EndDateText
        {
            get => endDateText;
            set => this.RaiseAndSetIfChanged(ref endDateText, value);
        }

        private DateTime? endDate;
        public DateTime? EndDate
        {
            get => endDate;
            set
            {
                this.RaiseAndSetIfChanged(ref endDate, value);
                // The date formats as "dd/MM/yyyy" for the field, "yyyy" for the header year and
                // "ddd, dd MMMM" for the header date, and value.Value requires a non-null date.
                EndDateText = value.Value.ToString("dd/MM/yyyy", CurrentCultureInfo);
                HeaderViewYearText = value.Value.ToString("yyyy", CurrentCultureInfo);
                HeaderViewDateText = value.Value.ToString("ddd, dd MMMM", CurrentCultureInfo);
            }
        }

        public TimeSpan? EndHours { get; set; }

        private int endKm;
        public int EndKm
        {
            get => endKm;
            set => this.RaiseAndSetIfChanged(ref endKm, value);
        }

        public string headerViewYearText;
        public string HeaderViewYearText
        {
            get => headerViewYearText;
            set => this.RaiseAndSetIfChanged(ref headerViewYearText, value);
        }

        public string headerViewDateText;
        public string HeaderViewDateText
        {
            get => headerViewDateText;
            set => this.RaiseAndSetIfChanged(ref headerViewDateText, value);
        }

        public ICommand SalvaCommand { get; set; }

        public ReportAutistaModalPageViewModel(DateTime? endDate, TimeSpan? endHours, Func<DateTime, TimeSpan, int, Task> onCloseAction)
        {
            CurrentCultureInfo = CultureInfo.GetCultures(CultureTypes.SpecificCultures).FirstOrDefault(c => c.Name.EndsWith(Catalog.GetLanguage())) ?? CultureInfo.CurrentCulture;

            // Set through the property rather than the field, so that the three display strings
            // are filled at once.
            EndDate = endDate;
            EndHours = endHours;

            // The modal is popped before the callback runs, and the task the callback returns is
            // not awaited; EndDate and EndHours must both hold values.
            SalvaCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await Navigator.PopModalAsync();
                onCloseAction?.Invoke(EndDate.Value, EndHours.Value, EndKm);
            },
            this.WhenAnyValue(vm => vm.EndKm, (km => km > 0)));
        }

        public ReportAutistaModalPageViewModel(Func<object, object, object, Task> value)
        {
            this.value = value;
        }
    }
}
