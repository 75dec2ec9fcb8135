/*
 * Lists the shared rides of the configured company and narrows them by the departure, arrival and
 * date saved in the stored trip. On each appearance it fetches all rides and rereads the stored
 * trip, which the filters page may have changed. It then filters the rides in filtra and turns the
 * result into cells whose command stores the chosen ride and opens the booking page. The
 * constructor makes sure a stored trip exists, creating one for the current user in car-pooling
 * mode when none is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using Melbetra.Interfaces;
using Melbetra.Models;
using RalneTra.Models;
using Nostromo;
using ReactiveUI;
using System.Collections.ObjectModel;
using DynamicData;

namespace Melbetra.ViewModels
{
	public class CarPoolingViewModel : BaseViewModel
	{
        private List<CarPooling_Viaggio> carPoolingList;
        /// <summary>
        /// Holds every ride returned by the service on the last appearance; CarPoolingList holds
        /// the subset that passes the filters.
        /// </summary>
        private List<CarPooling_Viaggio> completeCarPoolingList;
        private List<CarPooling_Viaggio_Cel> listCarPoolingCell;

        public List<CarPooling_Viaggio> CarPoolingList
        {
            get { return carPoolingList; }
            set { this.RaiseAndSetIfChanged(ref carPoolingList, value); }
        }
        
        public List<CarPooling_Viaggio> CompleteCarPoolingList
        {
            get { return completeCarPoolingList; }
            set { this.RaiseAndSetIfChanged(ref completeCarPoolingList, value); }
        }

        public List<CarPooling_Viaggio_Cel> ListCarPoolingCell
        {
            get { return listCarPoolingCell; }
            set { this.RaiseAndSetIfChanged(ref listCarPoolingCell, value); }
        }

        public ICommand OpenFiltersCommand { get; set; }
        private ViaggiModel CurrentViaggio { get; set; }
        
        public CarPoolingViewModel()
		{
            CompleteCarPoolingList = new List<CarPooling_Viaggio>();
            // CarPoolingList is read when the command runs, so the filters page builds its city
            // lists from the rides currently shown, which are already filtered, not from the
            // complete list.
            OpenFiltersCommand = ReactiveCommand.CreateFromTask(async () => await Navigator.PushAsync(Build.ViewModel(()=> new CarPoolingFiltersViewModel(CarPoolingList))));
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            
            if (CurrentViaggio == null)
            {
                // The booking steps that follow take the type, company and customer from this
                // trip, as they do from the trip a booking from home starts with. A shared ride
                // skips the vehicle step, which sets the currency: its fares are in euros.
                Registration user = UserPersistence.GetStoredUser();
                CurrentViaggio = new ViaggiModel()
                {
                    TD = (int)BookingMode.CarPooling,
                    ID_Azienda = user.cliente.ID_Azienda,
                    ID_Cliente = user.cliente.IDCliente,
                    Passeggero = user.name + " " + user.surname,
                    ValutaRichiesta = "EUR",
                    CambioValutaDaEuro = 1
                };
                ViaggioPersistence.SaveViaggio(CurrentViaggio);
            }
        }

        public async override Task Appearing()
        {
            await base.Appearing();
            // Rides are requested for AppSettings.ID_Azienda, not for the company stored in the
            // trip.
            ObservableCollection<CarPooling_Viaggio> carpooling = await MelbetraWS.GetCarPoolingViaggi(AppSettings.ID_Azienda);
            CompleteCarPoolingList = carpooling.ToList();
            // The filters page saves its choices to the stored trip, so they are read back here.
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            updateList();
        }
        
        /// <summary>
        /// Stores the chosen ride for the booking steps that follow, then opens the booking page in
        /// car-pooling mode.
        /// </summary>
        private async Task GoNext(CarPooling_Viaggio carPoolingSelected)
        {
            ViaggioCarPoolingPersistence.SaveViaggio(carPoolingSelected);
            await Navigator.PushAsync(Build.ViewModel(() => new BookingWherePageViewModel(BookingMode.CarPooling, false, null)));
        }

        void filtra()
        {
            // A ride passes only when all three checks hold. An unset criterion, meaning empty
            // text or a date with year 1, always passes.
            CarPoolingList = CompleteCarPoolingList
                .Where(c => {
                int order = -1;
                bool partenza = false;
                bool destinazione = false;
                bool dataOra = false;

                //PARTENZA
                if (!String.IsNullOrEmpty(CurrentViaggio.Partenza))
                {
                    if (c.Partenza.Equals(CurrentViaggio.Partenza))
                    {
                            partenza = true;                        
                    }
                    else
                    {
                            // Covers joining a ride midway: any leg ending at the chosen departure
                            // counts, and order records that leg's Ordine so the arrival must come
                            // later. If several legs match, the last one in Tratte sets order.
                            foreach (CarPooling_Viaggio_Tratta cpvt in c.Tratte)
                            {
                                if (cpvt.Destinazione.Equals(CurrentViaggio.Partenza))
                                {
                                    order = cpvt.Ordine;
                                    partenza = true;
                                }

                            }
                        }
                }
                else
                {
                    partenza = true;
                }

                //DESTINAZIONE
                if (!String.IsNullOrEmpty(CurrentViaggio.Destinazione))
                {
                    foreach (CarPooling_Viaggio_Tratta cpvt in c.Tratte)
                    {
                        // When the ride starts at the departure, order stays -1, so any matching
                        // leg with Ordine 0 or more passes. For A→B (Ordine 1)→C (Ordine 2),
                        // departure B with arrival C passes because 2 > 1. Departure C with
                        // arrival B fails because 1 is not greater than 2.
                        if (cpvt.Destinazione.Equals(CurrentViaggio.Destinazione) && cpvt.Ordine > order)
                        {
                            destinazione = true;                            
                        }
                    }
                }
                else
                {
                    destinazione = true;
                }

                //DATA
                if (CurrentViaggio.Data.Year!=1)
                {
                    // Compares the calendar day only, so any departure time on that day matches.
                    if (c.DataOra.Date.Equals(CurrentViaggio.Data.Date))
                    {
                        dataOra = true;
                    }
                }
                else
                {
                    dataOra = true;
                }


                return partenza && destinazione && dataOra; }).ToList();
        }

        void updateList()
        {
            filtra();
            // Each cell copies the ride's fields and gets its own command bound to that ride, so
            // tapping a cell runs GoNext with the ride it shows. Tratte is shared with the ride,
            // not copied.
            ListCarPoolingCell = CarPoolingList.Select(c => new CarPooling_Viaggio_Cel()
            {
                Id = c.Id,
                Codice = c.Codice,
                TipoMezzo = c.TipoMezzo,
                IdAzienda = c.IdAzienda,
                Titolo = c.Titolo,
                Partenza = c.Partenza,
                NPasseggeriMax = c.NPasseggeriMax,
                DataOra = c.DataOra,
                LimiteEliminazione = c.LimiteEliminazione,
                LimitePrenotazione = c.LimitePrenotazione,
                DataInserimento = c.DataInserimento,
                DataModifica = c.DataModifica,
                Autore = c.Autore,
                Tratte = c.Tratte,
                OpenWherePageCommand = ReactiveCommand.CreateFromTask(() => GoNext(c))
            }).ToList();
        }
    }
}
