/*
 * Lets the user pick the date and hour for the trip held in ViaggioPersistence, shows a map for
 * it, and decides which booking page comes next. The constructor loads the stored trip and sets
 * placeholder values. Each Appearing reloads the trip, fetches company info, and runs
 * checkDataOra. That method sets the minimum lead time in Minutes and subscribes to hour and date
 * changes, which keep TimeStamp current and rebuild MapUrl. Disappearing disposes those
 * subscriptions. navigateNext writes the chosen start, or the rental return time, into the trip,
 * saves it, and pushes the next page.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using GoogleApi.Entities.Common;
using Melbetra.Helpers;
using Melbetra.Interfaces;
using Melbetra.Models;
using RalneTra.Models;
using Newtonsoft.Json;
using Nostromo;
using Nostromo.Navigation;
using ReactiveUI;
using Nostromo.Interfaces;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace Melbetra.ViewModels
{
    /// <summary>
    /// The same class serves two steps. It collects either the trip start or, when
    /// rentalReturnDateTime is set, the car rental return moment.
    /// </summary>
    public class BookingWhenPageViewModel : BaseViewModel
    {
        private Coordinate origin;
        public Coordinate Origin
        {
            get => origin;
            set => this.RaiseAndSetIfChanged(ref origin, value);
        }

        private Coordinate destination;
        public Coordinate Destination
        {
            get =>  destination;
            set => this.RaiseAndSetIfChanged(ref destination, value);
        }
        private string mapUrl;

        public string MapUrl
        {
            get => mapUrl;
            set => this.RaiseAndSetIfChanged(ref mapUrl, value);
        }

        private string timestamp;

        public string TimeStamp
        {
            get => timestamp;
            set => this.RaiseAndSetIfChanged(ref timestamp, value);
        }

        private DateTime bookingDate;

        /// <summary>
        /// The setter also derives three display strings, so bindings to them change with the date.
        /// </summary>
        public DateTime BookingDate
        {
            get => bookingDate;
            set
            {
                this.RaiseAndSetIfChanged(ref bookingDate, value);
                // In the constructor this runs before CurrentCultureInfo is assigned. Formatting
                // with a null provider falls back to the current culture.
                BookingDateText = value.ToString("ddd, dd MMMM yyyy", CurrentCultureInfo);
                HeaderViewYearText = value.ToString("yyyy", CurrentCultureInfo);
                HeaderViewDateText = value.ToString("ddd, dd MMMM", CurrentCultureInfo);
            }
        }

        public string bookingDateText;
        public string BookingDateText
        {
            get => bookingDateText;
            set => this.RaiseAndSetIfChanged(ref bookingDateText, value);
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


        private string currentPasseggero;
        public string CurrentPasseggero
        {
            get => currentPasseggero;
            set => this.RaiseAndSetIfChanged(ref currentPasseggero, value);
        }

        private string distanza;
        public string Distanza
        {
            get => distanza;
            set => this.RaiseAndSetIfChanged(ref distanza, value);
        }

        private string tempo;
        public string Tempo
        {
            get => tempo;
            set => this.RaiseAndSetIfChanged(ref tempo, value);
        }

        /// <summary>
        /// The lead time in minutes that a non-admin start must lie ahead of now. checkDataOra sets
        /// it, and navigateNext checks against it.
        /// </summary>
        private int minutes;
        public int Minutes
        {
            get => minutes;
            set => this.RaiseAndSetIfChanged(ref minutes, value);
        }

        private TimeSpan bookingHour;
        public TimeSpan BookingHour
        {
            get => bookingHour;
            set
            {
                this.RaiseAndSetIfChanged(ref bookingHour, value);
            }
        }
        private bool isTransfer;
        public bool IsTransfer
        {
            get => isTransfer;
            set => this.RaiseAndSetIfChanged(ref isTransfer, value);
        }

        private bool isCarPooling;
        public bool IsCarPooling
        {
            get => isCarPooling;
            set => this.RaiseAndSetIfChanged(ref isCarPooling, value);
        }

        private bool isTour;
        public bool IsTour
        {
            get => isTour; 
            set => this.RaiseAndSetIfChanged(ref isTour, value);
        }

        private bool isCarRental;
        public bool IsCarRental
        {
            get => isCarRental;
            set => this.RaiseAndSetIfChanged(ref isCarRental, value);
        }

        /// <summary>
        /// Reads the backing fields directly. It is true only when the trip is both transfer and
        /// car pooling.
        /// </summary>
        public bool IsInfoStripeVisible => isTransfer && isCarPooling;

        private string descrizioneTour;
        public string DescrizioneTour
        {
            get => descrizioneTour;
            set => this.RaiseAndSetIfChanged(ref descrizioneTour, value);
        }
        public ICommand BackCommand { get;  internal set; }
        public ICommand NavigateNextCommand { get; set; }
        public ICommand MakePhoneCallCommand { get; set; }
        public ICommand ListaPasseggeriCommand { get; set; }
        public ICommand EntryFocusedCommand { get; set; }
        public ICommand OnAnnullaButtonClickedCommand { get; set; }
        public ICommand OnOkButtonClickedCommand { get; set; }

        private bool isCalendarBackgroundLayerVisible;
        public bool IsCalendarBackgroundLayerVisible
        {
            get => isCalendarBackgroundLayerVisible;
            set => this.RaiseAndSetIfChanged(ref isCalendarBackgroundLayerVisible, value);
        }

        private bool isCalendarLayerVisible;
        public bool IsCalendarLayerVisible
        {
            get => isCalendarLayerVisible;
            set => this.RaiseAndSetIfChanged(ref isCalendarLayerVisible, value);
        }

        private CultureInfo currentCultureInfo;
        public CultureInfo CurrentCultureInfo
        {
            get => currentCultureInfo;
            set => this.RaiseAndSetIfChanged(ref currentCultureInfo, value);
        }

        /// <summary>
        /// This is a working copy of the persisted trip. The code saves it back through
        /// ViaggioPersistence before navigating, so the next page can read it.
        /// </summary>
        private ViaggiModel CurrentViaggio;
        /// <summary>
        /// These hold the subscriptions made in checkDataOra. Disappearing disposes them so none
        /// fire while the page is hidden.
        /// </summary>
        private System.IDisposable tokenorigin;
        private System.IDisposable tokenhour;
        private System.IDisposable tokendate;
        /// <summary>
        /// This stays true until the first Appearing finishes. It limits the default start time and
        /// the tour next-day shift to the first display, so values the user picked survive a return
        /// to the page.
        /// </summary>
        private bool IsFirst = true;
        private bool rentalReturnDateTime;

        private string secondPartTitleText;
        public string SecondPartTitleText
        {
            get => secondPartTitleText;
            set => this.RaiseAndSetIfChanged(ref secondPartTitleText, value);
        }
        private string timeLabelText;
        public string TimeLabelText
        {
            get => timeLabelText;
            set => this.RaiseAndSetIfChanged(ref timeLabelText, value);
        }
        public bool isAdmin { get; set; }

        private bool EditMode;

        /// <summary>
        /// editMode makes a non-rental confirmation pop back instead of pushing the vehicle page.
        /// rentalReturnDateTime switches navigateNext to setting DataFine, and isAdmin skips the
        /// lead-time check and is passed on to later pages.
        /// </summary>
        public BookingWhenPageViewModel(bool editMode = false, bool rentalReturnDateTime = false, bool isAdmin = false)
        {
            EditMode = editMode;
            this.isAdmin = isAdmin;
            this.rentalReturnDateTime = rentalReturnDateTime;
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            // A TD value of 5 picks the car-pooling time label key. Any other value uses the
            // generic hour hint.
            TimeLabelText = CurrentViaggio.TD == 5 ? Catalog.GetValue("BookingWhenCarPoolingTimeLabelText") : Catalog.GetValue("BookingHourHintText");
            SecondPartTitleText = Catalog.GetValue("BookingWhenPageTitleSecondPart");

            BackCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await Navigator.PopAsync(true);
            });

            NavigateNextCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await navigateNext();
            });

            MakePhoneCallCommand = ReactiveCommand.Create(MakeCallToMelbetra);

               


            // Now is only a placeholder. On the first appearance, checkDataOra replaces it with
            // now plus Minutes plus two minutes.
            var now = DateTime.Now;
            BookingHour = now.TimeOfDay;
            BookingDate = now.Date;
            TimeStamp = DateTimeToTimestamp(now);

            EntryFocusedCommand = ReactiveCommand.Create(() =>
            {
               openCalendarPicker(); 
            });
            OnAnnullaButtonClickedCommand = ReactiveCommand.Create(() =>
            {
                closeCalendarPicker();
            });
            OnOkButtonClickedCommand = ReactiveCommand.Create(() =>
            {
                closeCalendarPicker();
            });

            MapUrl = Globals.MelbetraViaggiAPIUrl + "/Map";

            Origin = CurrentViaggio.Origin;
            // Destination is copied only for these TD values. Otherwise it stays null, and
            // UpdateMap leaves the destination parameters out.
            if (CurrentViaggio.TD == 57 || CurrentViaggio.TD == 58 || CurrentViaggio.TD == 5) 
            {
                Destination = CurrentViaggio.Destination;
            } 
   
            ListaPasseggeriCommand = ReactiveCommand.CreateFromTask(() => OpenPopUpPasseggeri());

            CurrentPasseggero = CurrentViaggio.Passeggero;

            // Takes the first culture, in enumeration order, whose name ends with the catalog
            // language code. If none matches, it uses the device culture.
            CurrentCultureInfo = CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(c => c.Name.EndsWith(Catalog.GetLanguage())) ?? CultureInfo.CurrentCulture;

        }

        private void openCalendarPicker()
        {
            // For car-pooling trips the calendar is never shown, so the date cannot be changed
            // here.
            if (!CurrentViaggio.IsCarPooling)
            {
                IsCalendarBackgroundLayerVisible = true;
                IsCalendarLayerVisible = true;
            }
        }

        private void closeCalendarPicker()
        {
            IsCalendarBackgroundLayerVisible = false;
            IsCalendarLayerVisible = false;
        }

        /// <summary>
        /// Gives whole seconds since the Unix epoch, as a string. The value is converted to UTC
        /// first, so a local time maps to the same instant. For example, 90.6 seconds rounds to
        /// "91".
        /// </summary>
        private string DateTimeToTimestamp(DateTime dt)
        {
            var origin = new DateTime(1970, 1, 1);
            string timestamp = ((int)Math.Round(dt.ToUniversalTime().Subtract(origin).TotalSeconds, 0)).ToString();
            return timestamp;
        }

        public async Task OpenPopUpPasseggeri()
        {
            // Writes the picked date into the trip and saves it before the modal opens, because
            // the passenger list reads the trip from persistence.
            CurrentViaggio.Data = BookingDate;
            ViaggioPersistence.SaveViaggio(CurrentViaggio);
           await Navigator.PushModalAsync(Build.ViewModel<ListaPasseggeriPageViewModel>(() => new ListaPasseggeriPageViewModel(isAdmin: isAdmin, showBackIcon: true)), true);
        }

        private async Task navigateNext()
        {
            using (UserDialogs.Instance.Loading("", null, null, true))
            {
                // Keeps the loading overlay up for half a second before any checks or navigation.
                await Task.Delay(500);
               
                DateTime bookingDate = DateTime.MinValue;
                
                if (this.IsTour)
                {
                    // Tours ignore BookingHour and always start at 12:00 on the chosen day.
                    bookingDate = new DateTime(this.BookingDate.Year, this.BookingDate.Month, this.BookingDate.Day, 12, 0, 0);
                }
                else
                {
                    var data = this.BookingDate.Date;
                    bookingDate = data.Add(this.BookingHour);
                }
            
                if (!rentalReturnDateTime)
                {
                    var dataOrapartenza = bookingDate;

                    // The start must be at least Minutes ahead of now, unless the user is an
                    // admin. For example, with Minutes at 70, a start 65 minutes away shows the
                    // error page and changes nothing in the trip.
                    if (dataOrapartenza.Subtract(DateTime.Now).TotalMinutes >= this.Minutes || isAdmin)
                    {
                        CurrentViaggio.Data = dataOrapartenza;

                        // For TD 5, the trip goes straight to the summary and confirmation page
                        // without setting DataFine.
                        if (CurrentViaggio.TD == 5)
                        {
                            ViaggioPersistence.SaveViaggio(CurrentViaggio);
                            await Navigator.PushAsync(Build.ViewModel<BookingConfermaViewModel>(() => new BookingConfermaViewModel(RiepilogoViaggioMode.RiepilogoEConferma)), true);
                            return;
                        }
                    
                    // The end is one hour after the start, or Tot_H hours when Tot_H has a value.
                    // For example, a Tot_H of 3 gives an end three hours after Data.
                    DateTime dataOraFine = CurrentViaggio.Data.AddHours(1);
                    if (CurrentViaggio.Tot_H.HasValue)
                    {
                        dataOraFine = CurrentViaggio.Data.AddHours(Convert.ToDouble(CurrentViaggio.Tot_H));
                    }
                    CurrentViaggio.DataFine = dataOraFine;
                    ViaggioPersistence.SaveViaggio(CurrentViaggio);

                        if (CurrentViaggio.IsCarRental)
                        {
                            // A rental trip opens a second instance of this page in return mode.
                            // That instance overwrites the provisional DataFine saved just above.
                            await Navigator.PushAsync(Build.ViewModel<BookingWhenPageViewModel>(() => new BookingWhenPageViewModel(rentalReturnDateTime: true, isAdmin: isAdmin)), true);
                        }
                        else
                        {
                            if (EditMode)
                            {
                                await Navigator.PopAsync(true);
                                return;
                            }
                            await Navigator.PushAsync(Build.ViewModel<BookingSelezioneMezzoPageViewModel>(() => new BookingSelezioneMezzoPageViewModel(false, isAdmin: isAdmin)), true);
                        }
                    }
                    else
                    {
                        // The error page's contact button calls CurrentAzienda's phone number,
                        // which Appearing loads.
                        await Navigator.PushAsync(Build.ViewModel<OopsPageViewModel>(() => new OopsPageViewModel(Catalog.GetValue("WrongDataOraTitleText"), Catalog.GetValue("WrongDataOraSubtitleText"), Catalog.GetValue("ButtonContattaciText"), () => MakeCall(CurrentAzienda.Telefono))), true);
                    }
                }
                else
                {
                    // In return mode, the return must be strictly later than the stored start.
                    // Otherwise the dialog closes and the page stays open without saving.
                    if (bookingDate.CompareTo(CurrentViaggio.Data) > 0)
                    {
                        CurrentViaggio.DataFine = bookingDate;
                        ViaggioPersistence.SaveViaggio(CurrentViaggio);
                        await Navigator.PushAsync(Build.ViewModel<BookingSelezioneMezzoPageViewModel>(() => new BookingSelezioneMezzoPageViewModel(false, isAdmin: isAdmin)), true);
                    }
                }
            }
        }

        /// <summary>
        /// Disposing and clearing the subscriptions lets the next Appearing create fresh ones
        /// through checkDataOra.
        /// </summary>
        public override Task Disappearing()
        {
            tokenhour?.Dispose();
            tokenhour = null;
            tokendate?.Dispose();
            tokendate = null;
            tokenorigin?.Dispose();
            tokenorigin = null;
            return base.Disappearing();
        }

        public override async Task Appearing()
        {
            await base.Appearing();
            FirebaseTrackerService.SendEvent("Azione Viaggio - Data/Ora");

            // Any exception from the lead-time lookup is discarded, so company info, trip flags
            // and titles still load.
            try
            {
                await checkDataOra();
            }
            catch (Exception)
            {
            }

            var currentAzienda = UserPersistence.GetStoredAzienda();
            // Without a stored company, info for company id "1" is requested.
            string IDAzienda = currentAzienda?.Id.ToString() ?? "1";
            var resultAzienda = await ViaggiAPIService.GetAziendaInfo(IDAzienda);
            if (resultAzienda.success)
            {
                CurrentAzienda = JsonConvert.DeserializeObject<Azienda>(resultAzienda.payload.ToString());
            }
            // The trip is reloaded here because pages opened from this one, such as the passenger
            // list, may have saved changes to it.
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            CurrentPasseggero = CurrentViaggio.Passeggero;
            // For TD 2, the stored distance and duration are shown. For example, a duration of
            // 1:25 shows "1 Ore 25 Min", and 0:40 shows "40 Min".
            if (CurrentViaggio.TD == 2)
            {
               
                Distanza = $"{CurrentViaggio.Tot_km} Km";
                if (CurrentViaggio.Durata.Hours > 0)
                {
                    Tempo = $"{CurrentViaggio.Durata.Hours} Ore {CurrentViaggio.Durata.Minutes} Min";
                }
                else
                {
                    Tempo = $"{CurrentViaggio.Durata.TotalMinutes} Min";
                }
            }
            IsTransfer = CurrentViaggio.IsTransfer;
            IsTour = CurrentViaggio.IsTour;
            IsCarRental = CurrentViaggio.IsCarRental;
            IsCarPooling = CurrentViaggio.IsCarPooling;

            if (IsTour)
            {
                DescrizioneTour = CurrentViaggio.Descrizione;
                if (IsFirst)
                {
                    // On a tour's first display, the date moves to the day after the default.
                    // Later appearances keep what the user chose.
                    BookingDate = BookingDate.Date.AddDays(1);
                }
            }
            IsFirst = false;
            if (IsCarRental)
            {
                if (rentalReturnDateTime)
                {
                    SecondPartTitleText = Catalog.GetValue("BookingWhenPageTitleSecondPartReturnRental");
                }
                else
                {
                    SecondPartTitleText = Catalog.GetValue("BookingWhenPageTitleSecondPartRental");
                }
            }
        }

        /// <summary>
        /// Sets the lead time and, on the first display, the default start. It then wires the
        /// reactive updates between hour, date, timestamp and map.
        /// </summary>
        private async Task checkDataOra()
        {
        var stored = UserPersistence.GetStoredUser();
        // Admins book on behalf of the client and company recorded in the trip. Other users use
        // their own stored client.
        string idcliente = isAdmin ? CurrentViaggio.ID_Cliente.ToString() : stored.cliente.IDCliente.ToString();
        string idazienda = isAdmin ? CurrentViaggio.ID_Azienda.ToString() : stored.cliente.ID_Azienda.ToString();
        int extraminutes = 5;
        // The margin is 5 minutes, or 10 for non-company users with an empty ccnumbers value. For
        // example, a server time of 60 for such a user gives Minutes = 70.
        if (stored.iscompany == false && string.IsNullOrEmpty(stored.ccnumbers))
        {
            extraminutes = 10;
        }
        // 480 stays in place as the lead time whenever the server call does not succeed.
        Minutes = 480;
        // Commas are replaced with dots so coordinates formatted with a comma decimal separator
        // reach the API with dots.
        string lat = CurrentViaggio.PuntoPartenzaLat.ToString().Replace(",", ".");
        string lon = CurrentViaggio.PuntoPartenzaLong.ToString().Replace(",", ".");
        var response = await ViaggiAPIService.GetMinutesCliente(idcliente, idazienda, lat, lon);
        if (response.success)
        {
            
            var minutiCliente = JsonConvert.DeserializeObject<MinutiCliente>(response.payload.ToString());
            Minutes = minutiCliente.Tempo_inserimento.Value  + extraminutes;
        }
            
        if (IsFirst)
        {
            DateTime unify = DateTime.Now.AddMinutes(Minutes);
            // The two extra minutes give the default start a margin over the lead-time check in
            // navigateNext. With Minutes = 70, the default is now plus 72 minutes.
            DateTime booking = unify.AddMinutes(2);
            BookingHour = booking.TimeOfDay;
            BookingDate = booking.Date;
            TimeStamp = DateTimeToTimestamp(booking);
        }

            // WhenAnyValue also emits the current value when subscribed, so the map URL is rebuilt
            // at once and again after every TimeStamp change.
            tokenorigin = this.WhenAnyValue(view => view.TimeStamp)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                     {
                        UpdateMap();
                     });
        
            // Recomputes the timestamp from date plus hour when BookingHour changes. It assigns
            // only when the value differs, which is what triggers the map rebuild above.
            tokendate = this.WhenAnyValue(view => view.BookingHour)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ =>
                        {
                           DateTime dataOra = BookingDate.Add(BookingHour);
                           string timestamp = DateTimeToTimestamp(dataOra);
                            if (timestamp != TimeStamp)
                            {
                                TimeStamp = timestamp;
                            }
                        });
        
            // Same recomputation as above, triggered by BookingDate instead.
            tokenhour = this.WhenAnyValue(view => view.BookingDate)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Subscribe(_ =>
                        {
                           DateTime dataOra = BookingDate.Add(BookingHour);
                           string timestamp = DateTimeToTimestamp(dataOra);
                            if (timestamp != TimeStamp)
                            {
                                TimeStamp = timestamp;
                            }
                        });
    }
        /// <summary>
        /// Builds the map page query from origin, optional destination and timestamp, plus os and
        /// idazienda. For example, with an origin but no pin trip, it gives
        /// "/Map?originlat=45.1&amp;originlng=9.2&amp;os=…&amp;idazienda=…".
        /// </summary>
        private void UpdateMap()
        {


            string idazienda = UserPersistence.GetStoredUser().idazienda;
            string latorigin = "";
            string longorigin = "";
            string latdest = "";
            string longdest = "";

            var url = Globals.MelbetraViaggiAPIUrl + "/Map?";
            if (Origin != null)
            {
                latorigin = this.Origin.Latitude.ToString().Replace(",", ".");
                longorigin = this.Origin.Longitude.ToString().Replace(",", ".");
                url += $"originlat={latorigin}&originlng={longorigin}";
            }
            // Destination and timestamp are added only for trips that hasARPin accepts.
            if (hasARPin())
            {
                if (Destination != null)
                {
                    latdest = this.Destination.Latitude.ToString().Replace(",", ".");
                    longdest = this.Destination.Longitude.ToString().Replace(",", ".");
                    string andSymbol = "";
                    if (Origin != null)
                    {
                        andSymbol = "&";
                    }
                    url += $"{andSymbol}destlat={latdest}&destlng={longdest}";
                }
                // The timestamp is added only when hasRoute also holds, and it always gets a
                // leading "&".
                if (TimeStamp != null && hasRoute())
                {
                    string andSymbol = "&";
                    url += $"{andSymbol}timestamp={TimeStamp}";
                }
            }

            // The separator before os depends only on whether Origin, Destination or TimeStamp is
            // non-null, not on which parameters were actually written.
            if (Origin != null || Destination != null || TimeStamp != null)
            {
                url += $"&os={Globals.DeviceOs}&idazienda={idazienda}";
            }
            else
            {
                url += $"os={Globals.DeviceOs}&idazienda={idazienda}";
            }
            MapUrl = url;
        }

        /// <summary>
        /// True for car-pooling trips, or for TD 57 or 58.
        /// </summary>
        private bool hasARPin()
        {
            bool isCP = CurrentViaggio.IsCarPooling;
            bool isTW = CurrentViaggio != null && (CurrentViaggio.TD == 57 || CurrentViaggio.TD == 58);
            if (isCP == true)
            {
                return true;
            }
            return isTW;
        }

        /// <summary>
        /// Narrower than hasARPin: true for car-pooling trips or TD 57 only, so TD 58 gets a
        /// destination pin but no timestamp.
        /// </summary>
        private bool hasRoute()
        {
            bool isCP = CurrentViaggio.IsCarPooling;
            bool isTW = CurrentViaggio != null && (CurrentViaggio.TD == 57);
            if (isCP == true)
            {
                return true;
            }
            return isTW;
        }

        /// <summary>
        /// Takes the escaped route JSON, stores the unescaped text in the trip, and recomputes
        /// distance and duration from it before saving.
        /// </summary>
        public void UpdateViaggioWithDirections(string jsonroute)
        {
            jsonroute = Regex.Unescape(jsonroute);
            CurrentViaggio.Route = jsonroute;
            try
            {
                JsRoute route = JsonConvert.DeserializeObject<JsRoute>(CurrentViaggio.Route);

                // The helper's total distance is divided by 1000 and rounded to two decimals. For
                // example, 12346 becomes 12.35.
                CurrentViaggio.Tot_km = Math.Round( MapRouteHelper.GetTotalDistanceFromResponse(route) / 1000M, 2);
                CurrentViaggio.Durata = MapRouteHelper.GetTotalDurationFromResponse(route);

                Distanza = $"{CurrentViaggio.Tot_km} Km";
                if (CurrentViaggio.Durata.Hours > 0)
                {
                    Tempo = $"{CurrentViaggio.Durata.Hours} Ore {CurrentViaggio.Durata.Minutes} Min";
                }
                else
                {
                    Tempo = $"{CurrentViaggio.Durata.TotalMinutes} Min";
                }
                ViaggioPersistence.SaveViaggio(CurrentViaggio);
            }
            catch(Exception ex)
            {
               Console.WriteLine(ex);
            }
        }
    }
}
