/*
 * Backs the car-pooling filter page. It offers departure and arrival cities drawn from the trips
 * it is given, plus a date picked on a calendar overlay. Each choice (savePartenza, saveArrivo,
 * the calendar's OK) is written to the stored trip through ViaggioPersistence and then calls
 * UpdateViaggi, which rebuilds both city lists from the trips and prunes them against the chosen
 * departure and arrival. The stored trip is read once in the constructor and kept in
 * CurrentViaggio for the page's life. A Data whose year is 1, the default DateTime, means no date
 * has been chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RalneTra.Models;
using ReactiveUI;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Melbetra.ViewModels
{
	public class CarPoolingFiltersViewModel : BaseViewModel
	{

        private List<string> citiesPartenza;

        public List<string> CitiesPartenza
        {
            get { return citiesPartenza; }
            set { this.RaiseAndSetIfChanged(ref citiesPartenza, value); }
        }

        private List<string> citiesArrivo;

        public List<string> CitiesArrivo
        {
            get { return citiesArrivo; }
            set { this.RaiseAndSetIfChanged(ref citiesArrivo, value); }
        }

        private string partenzaText;

        public string PartenzaText
        {
            get { return partenzaText; }
            set { this.RaiseAndSetIfChanged(ref partenzaText, value); }
        }

        private string arrivoText;

        public string ArrivoText
        {
            get { return arrivoText; }
            set { this.RaiseAndSetIfChanged(ref arrivoText, value); }
        }

        private DateTime viaggioDataOra;

        public DateTime ViaggioDataOra
        {
            get { return viaggioDataOra; }
            set { this.RaiseAndSetIfChanged(ref viaggioDataOra, value); }
        }

        private DateTime bookingDate;

        public DateTime BookingDate
        {
            get { return bookingDate; }
            set
            {
                // Each assignment rebuilds the three display texts from the same value in
                // CurrentCultureInfo, which is why the constructor sets the culture before the
                // first BookingDate.
                this.RaiseAndSetIfChanged(ref bookingDate, value);
                this.HeaderViewYearText = value.ToString("yyyy", CurrentCultureInfo);
                this.HeaderViewDateText = value.ToString("ddd, dd MMMM", CurrentCultureInfo);
                this.BookingDateText = value.ToString("ddd, dd MMMM yyyy", CurrentCultureInfo);

            }
        }

        public string bookingDateText;

        public string BookingDateText
        {
            get
            {
                // A null text comes back as an empty string, so bindings never receive null.
                return !string.IsNullOrEmpty(bookingDateText) ? bookingDateText : "";
            }
            set { this.RaiseAndSetIfChanged(ref bookingDateText, value); }
        }


        public string headerViewYearText;

        public string HeaderViewYearText
        {
            get { return headerViewYearText; }
            set { this.RaiseAndSetIfChanged(ref headerViewYearText, value); }
        }

        public string headerViewDateText;

        public string HeaderViewDateText
        {
            get { return headerViewDateText; }
            set { this.RaiseAndSetIfChanged(ref headerViewDateText, value); }
        }

        /// <summary>
        /// Departure dates of the trips passed to the constructor, one per trip, in the same order.
        /// </summary>
        private List<DateTime> bookingDateTimes;

        public List<DateTime> BookingDateTimes
        {
            get { return bookingDateTimes; }
            set { this.RaiseAndSetIfChanged(ref bookingDateTimes, value); }
        }

        private bool isCalendarBackgroundLayerVisible;

        public bool IsCalendarBackgroundLayerVisible
        {
            get { return isCalendarBackgroundLayerVisible; }
            set { this.RaiseAndSetIfChanged(ref isCalendarBackgroundLayerVisible, value); }
        }

        private bool isCalendarLayerVisible;

        public bool IsCalendarLayerVisible
        {
            get { return isCalendarLayerVisible; }
            set { this.RaiseAndSetIfChanged(ref isCalendarLayerVisible, value); }
        }

        public ICommand EntryFocusedCommand { get; set; }
        public ICommand OnAnnullaButtonClickedCommand { get; set; }
        public ICommand OnOkButtonClickedCommand { get; set; }

        private System.Globalization.CultureInfo currentCultureInfo;

        public System.Globalization.CultureInfo CurrentCultureInfo
        {
            get { return currentCultureInfo; }
            set { this.RaiseAndSetIfChanged(ref currentCultureInfo, value); }
        }

        public List<CarPooling_Viaggio> Viaggi { get; set; }
        private ViaggiModel CurrentViaggio;
        public CarPoolingFiltersViewModel(List<CarPooling_Viaggio> viaggi)
        {
            // Picks the first culture, in the order GetCultures returns them, whose name ends with
            // the app's language code, and falls back to the device culture. It must come before
            // BookingDate below, whose setter formats with it.
            CurrentCultureInfo = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures)
                        .FirstOrDefault(c => c.Name.EndsWith(Catalog.GetLanguage())) ?? System.Globalization.CultureInfo.CurrentCulture;
            // Set to now first so the texts are filled, then set again below from the stored trip.
            BookingDate = DateTime.Now;
            this.Viaggi = viaggi;
            this.BookingDateTimes = this.Viaggi.Select(viaggio => viaggio.DataOra).ToList();
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            PartenzaText = String.IsNullOrEmpty(CurrentViaggio.Partenza) ? "" : CurrentViaggio.Partenza;
            ArrivoText = String.IsNullOrEmpty(CurrentViaggio.Destinazione) ? "" : CurrentViaggio.Destinazione;
            // A stored date with year 1 is the default DateTime, meaning no date was chosen, so
            // today is used instead.
            BookingDate = CurrentViaggio.Data.Year==1 ? DateTime.Now : CurrentViaggio.Data;
            CitiesPartenza = new List<string>();
            CitiesArrivo = new List<string>();
            EntryFocusedCommand = ReactiveCommand.Create(() => {
                openCalendarPicker();
            });
            OnAnnullaButtonClickedCommand = ReactiveCommand.Create(() => {
                closeCalendarPicker(false);
            });
            OnOkButtonClickedCommand = ReactiveCommand.Create(() => {
                closeCalendarPicker(true);
            });
            IsCalendarBackgroundLayerVisible = false;
            IsCalendarLayerVisible = false;
        }
        
        public async override Task Appearing()
        {
            await base.Appearing();
            // With no stored date, the constructor still filled the text with today's date through
            // the BookingDate setter. It is cleared here so the field reads empty until a date is
            // confirmed.
            if (CurrentViaggio.Data.Year==1) {
                BookingDateText = "";
            }
            UpdateViaggi();
        }

        public void openCalendarPicker()
        {
            IsCalendarBackgroundLayerVisible = true;
            IsCalendarLayerVisible = true;
        }

        /// <summary>
        /// res is true for OK and false for Cancel. Cancel only hides the overlay and does not
        /// touch the stored trip, so the trip keeps its previous date.
        /// </summary>
        private void closeCalendarPicker(bool res)
        {
            IsCalendarBackgroundLayerVisible = false;
            IsCalendarLayerVisible = false;
            if (res)
            {
                CurrentViaggio.Data = BookingDate;
                BookingDateText = BookingDate.ToString("ddd, dd MMMM yyyy", CurrentCultureInfo);

                ViaggioPersistence.SaveViaggio(CurrentViaggio);
                UpdateViaggi();
            }
        }

        /// <summary>
        /// Builds the cities a ride can be joined from: each trip's starting city and every leg
        /// destination except the last leg's, which only ends a trip. A trip A with legs to B, C
        /// and D gives A, B and C. The set drops duplicates across trips, and legs are taken in the
        /// order of Tratte.
        /// </summary>
        private HashSet<string> cityPartenza()
        {
            HashSet<string> rr = new HashSet<string>();
            foreach (CarPooling_Viaggio cpv in Viaggi)
            {
                rr.Add(cpv.Partenza);
                int c = 0;
                foreach (CarPooling_Viaggio_Tratta cpvt in cpv.Tratte)
                {
                    if (cpv.Tratte.Count - 1 != c)
                    {
                        rr.Add(cpvt.Destinazione);
                    }
                    c++;
                }
            }

            return rr;
        }

        /// <summary>
        /// Builds the cities a ride can end at: every leg destination of every trip, the last
        /// included, without duplicates.
        /// </summary>
        private HashSet<string> cityArrivo()
        {
            HashSet<string> rr = new HashSet<string>();
            foreach (CarPooling_Viaggio cpv in Viaggi)
            {
                foreach (CarPooling_Viaggio_Tratta cpvt in cpv.Tratte)
                {
                    rr.Add(cpvt.Destinazione);
                }
            }
            return rr;
        }

        public void UpdateViaggi()
        {
            List<String> listaPartenze = cityPartenza().ToList<String>();
            List<String> listaDestinazioni = cityArrivo().ToList<String>();

            if (!String.IsNullOrEmpty(CurrentViaggio.Partenza))
            {
                // Trips are walked in list order, and the first trip that starts from the chosen
                // departure ends the whole walk, because the break leaves the outer loop. Each
                // trip before it has its leg destinations removed from the arrivals up to and
                // including the leg reaching the departure city, or all of them if no leg does.
                // For trip A→B→C with departure B, B is removed and C stays.
                foreach (CarPooling_Viaggio cpv in Viaggi)
                {
                    if (cpv.Partenza.Equals(CurrentViaggio.Partenza))
                    {
                        break;
                    }
                    else
                    {
                        foreach (CarPooling_Viaggio_Tratta cpvt in cpv.Tratte)
                        {
                            listaDestinazioni.Remove(cpvt.Destinazione);
                            if (cpvt.Destinazione.Equals(CurrentViaggio.Partenza))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            if (!String.IsNullOrEmpty(CurrentViaggio.Destinazione))
            {
                // f is never reset. Once a leg reaching the chosen arrival is found, that leg's
                // city and every later leg's city are removed from the departures, in this trip
                // and in all trips after it. For trip A→B→C with arrival B, B and C are removed
                // and A stays, since a trip's start is never a leg destination.
                bool f = false;
                foreach (CarPooling_Viaggio cpv in Viaggi)
                {
                    foreach (CarPooling_Viaggio_Tratta cpvt in cpv.Tratte)
                    {
                        if (cpvt.Destinazione.Equals(CurrentViaggio.Destinazione))
                        {
                            f = true;
                        }
                        if (f)
                        {
                            listaPartenze.Remove(cpvt.Destinazione);
                        }
                    }
                }
            }
            // Both lists are new instances on each call, so RaiseAndSetIfChanged sees a different
            // reference and notifies the view.
            CitiesPartenza = listaPartenze;
            CitiesArrivo = listaDestinazioni;
        }
        
        /// <summary>
        /// Each save persists the trip at once and rebuilds the city lists against the new choice.
        /// </summary>
        public void savePartenza(string partenza)
        {
            CurrentViaggio.Partenza = partenza;
            ViaggioPersistence.SaveViaggio(CurrentViaggio);
            UpdateViaggi();
        }

        public void saveArrivo(string arrivo)
        {
            CurrentViaggio.Destinazione = arrivo;
            ViaggioPersistence.SaveViaggio(CurrentViaggio);
            UpdateViaggi();
        }
    }
}
