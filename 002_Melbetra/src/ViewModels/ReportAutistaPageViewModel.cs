/*
 * Backs the driver's end-of-trip report page. For a disposal trip (IsDispo) it derives the hours
 * actually worked, the extra hours and the extra km from the chosen end time and the km driven.
 * For a transfer it derives the waiting time from the pickup time and, for airport trips, the
 * scheduled arrival time. Property setters chain into one another, so the backing fields they read
 * (booking dates, booked hours and km) must be filled before the public properties are set. Saving
 * checks the inputs, advances the trip status, logs a position, may offer a receipt, then writes
 * the report fields, converts the amount and sends the trip to the server.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Melbetra.Authentication;
using Melbetra.Helpers;
using Melbetra.Interfaces;
using Melbetra.Models;
using Melbetra.Views;
using RalneTra.Models;
using Nostromo;
using Nostromo.Interfaces;
using Nostromo.Navigation;
using ReactiveUI;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melbetra.ViewModels
{
    /// <summary>
    /// The trip being reported is read from local storage at construction, and every calculation
    /// and the final save work on that one object.
    /// </summary>
    public class ReportAutistaPageViewModel : BaseRegistrationViewModel
    {
        public ViaggiModel CurrentViaggio { get; set; }

        /// <summary>
        /// Makes the start-up dialogs in Appearing run once only, because the page can appear again
        /// after a modal or a pushed page is closed.
        /// </summary>
        bool firstAppear = true;
        int kmFatti;
        /// <summary>
        /// Booked km, filled in Appearing for disposal trips only; transfers leave it at zero.
        /// </summary>
        decimal kmPrenotati;
        IDisposable token;
        /// <summary>
        /// The km the driver entered. Each change recomputes KmExtra against the booked km and the
        /// extra hours.
        /// </summary>
        public int KmFatti
        {
            get
            {
                return kmFatti;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref kmFatti, value);
                // Each whole extra hour allows 20 km. Hours is the hour part of the TimeSpan, not
                // TotalHours, so 1h50 counts as 20 km. Example: 150 km driven, 100 booked, 1h30
                // extra gives 150 - 100 - 20 = 30 extra km; any result at or below zero becomes 0.
                var oreExtra = OreExtra.Hours * 20;
                KmExtra = (decimal)value - kmPrenotati - oreExtra > 0 ? (decimal)value - kmPrenotati - oreExtra : 0;
            }
        }

        /// <summary>
        /// Day on which a disposal trip ends. OraFine's setter combines its date with the chosen
        /// time.
        /// </summary>
        DateTime bookingDateFine;
        /// <summary>
        /// Start of a transfer, copied from the trip's Data in Appearing. It must be set before
        /// ScheduledTime or PickupTime because their setters read it.
        /// </summary>
        DateTime bookingDate;
        string note;

        public string Note
        {
            get
            {
                return note;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref note, value);
            }
        }

        public ICommand SalvaCommand { get; set; }
        public ICommand InviaCommand { get; set; }
        public bool IsAdmin { get; set; }

        bool tripFromAirport;
        public bool TripFromAirport
        {
            get => tripFromAirport;
            set
            {
                this.RaiseAndSetIfChanged(ref tripFromAirport, value);
            }
        }

        TimeSpan? scheduledTime;
        /// <summary>
        /// Time the flight was scheduled to arrive, used only for airport trips. Setting it also
        /// recomputes OreAttesa against the current pickup time.
        /// </summary>
        public TimeSpan? ScheduledTime
        {
            get => scheduledTime;
            set
            {
                this.RaiseAndSetIfChanged(ref scheduledTime, value);
                if (value.HasValue)
                {
                    // The pickup is placed on pickupTimeDate's date, or taken whole from
                    // pickupTimeDate when no pickup time is set yet.
                    DateTime pickUpTime;
                    if (PickupTime.HasValue)
                        pickUpTime = pickupTimeDate.Date.Add(PickupTime.Value);
                    else
                        pickUpTime = pickupTimeDate;
                    // The scheduled time is placed on the booking date, so both times share a
                    // calendar day before they are compared.
                    var beginTime = bookingDate.Date.Add(value.Value);
                    // The difference on the right is negative whenever the start is later, so a
                    // pickup earlier than the start always moves to the next day. Example:
                    // scheduled 23:30 and pickup 00:15 on the same date give a pickup on the next
                    // day.
                    if (beginTime > pickUpTime && (pickUpTime - beginTime) < TimeSpan.FromHours(12))
                        pickUpTime = pickUpTime.AddDays(1);
                    var waitTime = pickUpTime - beginTime;

                    // Only a positive wait under 12 hours counts. Example: scheduled 23:30, pickup
                    // moved to 00:15 the next day, wait 45 minutes. A wait of 12 hours or more is
                    // reported as zero.
                    if (waitTime > TimeSpan.Zero && Math.Abs(waitTime.TotalHours) < 12)
                        OreAttesa = waitTime;
                    else
                        OreAttesa = TimeSpan.Zero;
                }
            }
        }

        TimeSpan? pickupTime;
        DateTime pickupTimeDate;
        /// <summary>
        /// Time the passenger was actually picked up. For airport trips the wait is measured from
        /// the scheduled arrival; otherwise it is measured from the booking start.
        /// </summary>
        public TimeSpan? PickupTime
        {
            get => pickupTime;
            set
            {
                this.RaiseAndSetIfChanged(ref pickupTime, value);
                if (value.HasValue)
                {
                    // pickupTimeDate supplies the day, so it must already hold the right date.
                    // Appearing sets it just before this property.
                    var pickUpTime = pickupTimeDate.Date.Add(value.Value);
                    // TripFromAirport is read here, so Appearing sets it before PickupTime. With
                    // no scheduled time on an airport trip, OreAttesa keeps its previous value.
                    if (TripFromAirport)
                    {
                        if (ScheduledTime.HasValue)
                        {
                            var beginTime = bookingDate.Date.Add(ScheduledTime.Value);
                            if (beginTime > pickUpTime && (pickUpTime - beginTime) < TimeSpan.FromHours(12))
                                pickUpTime = pickUpTime.AddDays(1);
                            var waitTime = pickUpTime - beginTime;

                            if (waitTime > TimeSpan.Zero && Math.Abs(waitTime.TotalHours) < 12)
                                OreAttesa = waitTime;
                            else
                                OreAttesa = TimeSpan.Zero;
                        }
                    }
                    else
                    {
                        // Same next-day rule as above, measured from the full booking start.
                        // Example: booking 10:00, pickup 10:40, wait 40 minutes. A pickup at 09:50
                        // moves to the next day, the wait becomes 23h50, and OreAttesa is then set
                        // to zero.
                        if (bookingDate > pickUpTime && ((pickUpTime - bookingDate) < TimeSpan.FromHours(2)))
                            pickUpTime = pickUpTime.AddDays(1);
                        var waitTime = pickUpTime - bookingDate;

                        if (waitTime > TimeSpan.Zero && Math.Abs(waitTime.TotalHours) < 12)
                            OreAttesa = waitTime;
                        else
                            OreAttesa = TimeSpan.Zero;
                    }
                }
            }
        }

        bool isDispo;
        public bool IsDispo
        {
            get => isDispo;
            set
            {
                this.RaiseAndSetIfChanged(ref isDispo, value);
            }
        }

        TimeSpan oraFine;
        /// <summary>
        /// End time of a disposal trip. It must not be set before CurrentViaggio exists, and the
        /// chain it starts also reads orePrenotate and kmPrenotati.
        /// </summary>
        public TimeSpan OraFine
        {
            get => oraFine;
            set
            {
                this.RaiseAndSetIfChanged(ref oraFine, value);
                // The chosen time is placed on bookingDateFine's date and compared with the trip's
                // start (Data).
                var endTime = bookingDateFine.Date.Add(value);
                // The right-hand difference is negative whenever the end is earlier than the
                // start, so such an end always moves to the next day. Example: start 22:00 and end
                // 01:30 on the same date give 3h30 worked.
                if (CurrentViaggio.Data > endTime && (endTime - CurrentViaggio.Data) < TimeSpan.FromHours(2))
                    endTime = endTime.AddDays(1);
                var effTime = endTime - CurrentViaggio.Data;
                // The result is capped at 23:59 so it stays inside one day, and a negative result
                // becomes zero.
                if (effTime >= TimeSpan.FromDays(1))
                    effTime = TimeSpan.FromHours(23) + TimeSpan.FromMinutes(59);
                if (effTime > TimeSpan.Zero)
                    OreEffettive = effTime;
                else
                    OreEffettive = TimeSpan.Zero;
            }
        }

        TimeSpan oreEffettive;
        /// <summary>
        /// Booked hours for a disposal trip, filled in Appearing before OraFine is first set.
        /// </summary>
        TimeSpan orePrenotate;
        /// <summary>
        /// Hours actually worked. Each change recomputes OreExtra as this value minus the booked
        /// hours, kept between zero and 23:59.
        /// </summary>
        public TimeSpan OreEffettive
        {
            get => oreEffettive;
            set
            {
                this.RaiseAndSetIfChanged(ref oreEffettive, value);
                // Example: 5h worked against 4h booked gives 1h extra. 3h worked gives a negative
                // value, which becomes zero.
                var oreExtra = OreEffettive - orePrenotate;
                if (oreExtra >= TimeSpan.FromDays(1))
                    oreExtra = TimeSpan.FromHours(23) + TimeSpan.FromMinutes(59);
                if (oreExtra > TimeSpan.Zero)
                    OreExtra = oreExtra;
                else
                    OreExtra = TimeSpan.Zero;
            }
        }

        TimeSpan oreExtra;
        /// <summary>
        /// Extra hours beyond the booking. Setting it also refreshes KmExtra, because each whole
        /// extra hour raises the km allowance by 20.
        /// </summary>
        public TimeSpan OreExtra
        {
            get
            {
                return oreExtra;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref oreExtra, value);
                int kmPerOra = OreExtra.Hours * 20;
                KmExtra = (decimal)KmFatti - kmPrenotati - kmPerOra > 0 ? (decimal)KmFatti - kmPrenotati - kmPerOra : 0;
            }
        }

        decimal kmExtra;
        public decimal KmExtra
        {
            get => kmExtra;
            set
            {
                this.RaiseAndSetIfChanged(ref kmExtra, value);
            }
        }
        TimeSpan oreAttesa;
        /// <summary>
        /// Waiting time written only by the ScheduledTime and PickupTime setters. Save stores it on
        /// the trip, and Salva uses it to decide whether a note is mandatory.
        /// </summary>
        public TimeSpan OreAttesa
        {
            get => oreAttesa;
            set
            {
                this.RaiseAndSetIfChanged(ref oreAttesa, value);
            }
        }

        bool orarioFineSelected;
        /// <summary>
        /// Set to true once an end time has been confirmed. In Appearing that happens only when the
        /// driver answers that the trip ended now. Salva refuses disposal reports without it.
        /// </summary>
        public bool OrarioFineSelected
        {
            get => orarioFineSelected;
            set
            {
                this.RaiseAndSetIfChanged(ref orarioFineSelected, value);
            }
        }

        bool orarioPickupSelected;
        public bool OrarioPickupSelected
        {
            get => orarioPickupSelected;
            set
            {
                this.RaiseAndSetIfChanged(ref orarioPickupSelected, value);
            }
        }

        bool orarioScheduledSelected;
        public bool OrarioScheduledSelected
        {
            get => orarioScheduledSelected;
            set
            {
                this.RaiseAndSetIfChanged(ref orarioScheduledSelected, value);
            }
        }

        public ICommand OpenPickupTimeInfoCommand { get; set; }
        public ICommand OpenScheduledTimeInfoCommand { get; set; }
        public ICommand OpenTotalHoursInfoCommand { get; set; }
        public ICommand OpenTotalKmInfoCommand { get; set; }
        public ICommand OpenOreEffettiveInfoCommand { get; set; }
        public ICommand OpenOreExtraInfoCommand { get; set; }
        public ICommand OpenKmExtraInfoCommand { get; set; }

        /// <summary>
        /// When true, continueSaveReportAndTrip marks the trip as concluded before saving.
        /// </summary>
        bool autoCloseViaggio;
        Registration CurrentUser;

        public IMelbetraPaymentAPI PaymentAPIService { get; set; }

        /// <summary>
        /// Set on every appearance from the company's addon configuration. Together with
        /// isDirectPayment it decides whether Salva offers to issue a receipt.
        /// </summary>
        bool canEmitReceipt;
        bool isDirectPayment;
        int aziendaId;

        /// <summary>
        /// Loads the stored trip, user and company, resolves the payment service from the container
        /// and wires one command to each info dialog.
        /// </summary>
        public ReportAutistaPageViewModel(bool isAdmin = false, bool autoCloseViaggio = false) : base()
        {
            CurrentViaggio = ViaggioPersistence.GetStoredViaggio();
            CurrentUser = UserPersistence.GetStoredUser();
            aziendaId = 1;
            MasterInfo masterInfo = UserPersistence.GetStoredAzienda();
            // The company id comes from the stored company record and is used for the addon,
            // receipt and Billy calls.
            aziendaId = masterInfo.Id;
            SalvaCommand = ReactiveCommand.CreateFromTask(() => Salva());
            PaymentAPIService = (IMelbetraPaymentAPI)Container.Default.Resolve(typeof(IMelbetraPaymentAPI));
            IsAdmin = isAdmin;
            this.autoCloseViaggio = autoCloseViaggio;
            OpenPickupTimeInfoCommand = ReactiveCommand.CreateFromTask(() => OpenPickupTimeInfo());
            OpenScheduledTimeInfoCommand = ReactiveCommand.CreateFromTask(() => OpenScheduledTimeInfo());
            OpenTotalHoursInfoCommand = ReactiveCommand.CreateFromTask(() => OpenTotalHoursInfo());
            OpenTotalKmInfoCommand = ReactiveCommand.CreateFromTask(() => OpenTotalKmInfo());
            OpenOreEffettiveInfoCommand = ReactiveCommand.CreateFromTask(() => OpenOreEffettiveInfo());
            OpenOreExtraInfoCommand = ReactiveCommand.CreateFromTask(() => OpenOreExtraInfo());
            OpenKmExtraInfoCommand = ReactiveCommand.CreateFromTask(() => OpenKmExtraInfo());
            // The disposal flag is copied from the trip once and picks which validation and save
            // branch applies.
            IsDispo = CurrentViaggio.IsDispo;
        }

        public override void Load()
        {
            base.Load();
        }

        /// <summary>
        /// Refreshes the receipt flags on every appearance. The first appearance also asks the
        /// questions that set up the report.
        /// </summary>
        public override async Task Appearing()
        {
            await base.Appearing();
            RalneTra.Models.ConfigurazioneAddons config = null;
            canEmitReceipt = false;
            // A missing configuration gives false, so no receipt is offered.
            config = await AziendeAPIService.GetConfigurazioneAddons(aziendaId);
            canEmitReceipt = config?.Billy ?? false;
            Melbetra.Models.PaymentResponse directRes = PaymentAPIService.CheckDirect(CurrentViaggio.ModalitaPagamento);
            // Payment is treated as direct only when the call succeeds and its payload reads as
            // the text "true" or "True".
            isDirectPayment = directRes?.success == true && directRes.payload != null && bool.Parse(directRes.payload.ToString());
            if (firstAppear)
            {
                firstAppear = false;
                // The dialogs that follow are shown after a half-second pause rather than at once.
                await Task.Delay(500);
                if (IsDispo)
                {
                    var planned = false;
                    // The question whether the trip ended now is asked only within 24 hours of its
                    // start. Older trips keep their stored end date.
                    if (DateTime.Now - CurrentViaggio.Data < TimeSpan.FromHours(24))
                        planned = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("AskReportFinitoOra"), Catalog.GetValue("AskReportFinitoOraTitle"), Catalog.GetValue("YesLabel"), Catalog.GetValue("NoLabel"));
                    var dispList = await APIService.GetDisposizioniPerAzienda(CurrentViaggio.ID_Azienda.ToString(), CurrentViaggio.ID_Cliente.ToString());
                    var currentDisp = dispList.FirstOrDefault(d => d.IDTipoServizio == CurrentViaggio.ID_Tipo_Servizio);
                    // Booked hours come from the company's disposal entry with the same service
                    // type when it has hours. Otherwise they come from the trip's totals, e.g.
                    // Tot_H 3 and Tot_Minuti 30 give 3h30.
                    orePrenotate = currentDisp?.Ore != null ? TimeSpan.FromHours(currentDisp.Ore.Value) : TimeSpan.FromMinutes(CurrentViaggio.Tot_Minuti ?? 0) + TimeSpan.FromHours((double)CurrentViaggio.Tot_H.Value);
                    // Booked km follow the same choice: the trip's Tot_km when no matching entry
                    // exists, otherwise the entry's Km.
                    kmPrenotati = currentDisp == null ? Convert.ToInt32(CurrentViaggio.Tot_km) : currentDisp.Km.Value;

                    // The booked values above must be in place before this point, because setting
                    // OraFine runs through OreEffettive and OreExtra into KmExtra.
                    bookingDateFine = planned == true ? DateTime.Now : CurrentViaggio.DataFine.Value;
                    // Example: the driver answers yes at 18:20, so the end time is 18:20 today and
                    // the worked hours follow from the trip's start.
                    OraFine = bookingDateFine.TimeOfDay;
                    OrarioFineSelected = planned;
                }
                else
                {
                    // The answer decides whether the scheduled time takes part in the wait
                    // calculation and whether Salva requires it.
                    var result = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("AskReportAeroporto"), Catalog.GetValue("AskReportAeroportoTitle"), Catalog.GetValue("YesLabel"), Catalog.GetValue("NoLabel"));
                    TripFromAirport = result;
                    // Set before ScheduledTime and PickupTime, whose setters read it.
                    bookingDate = CurrentViaggio.Data;
                    if (TripFromAirport && CurrentViaggio.ReportArrivalTime.HasValue)
                    {
                        // The stored arrival time is pre-filled and marked as chosen, so an
                        // airport report can be saved without picking it again.
                        ScheduledTime = CurrentViaggio.ReportArrivalTime.Value.TimeOfDay;
                        SetOrarioScheduledSelected();
                    }
                    else
                    {
                        ScheduledTime = null;
                    }
                    if (CurrentViaggio.PickupTime != null)
                    {
                        try
                        {
                            // The date is stored before the time, because PickupTime's setter
                            // builds the full pickup from this date.
                            pickupTimeDate = CurrentViaggio.PickupTime.Value;
                            PickupTime = CurrentViaggio.PickupTime.Value.TimeOfDay;
                            SetOrarioPickupSelected();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // With no stored pickup, the trip's start date is used as the day for any
                        // pickup time chosen later.
                        pickupTimeDate = CurrentViaggio.Data;
                        PickupTime = null;
                    }
                }
            }
        }

        public override async Task Disappearing()
        {
            token?.Dispose();
            token = null;
            await base.Disappearing();
        }

        public async Task OpenPickupTimeInfo()
        {
            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Catalog.GetValue("PickupTimeInfoAlertMessageText"));
        }

        public async Task OpenScheduledTimeInfo()
        {
            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Catalog.GetValue("ScheduledTimeInfoAlertMessageText"));
        }

        public async Task OpenTotalHoursInfo()
        {
            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Catalog.GetValue("TotalHoursInfoAlertMessageText"));
        }

        public async Task OpenTotalKmInfo()
        {
            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Catalog.GetValue("TotalKmInfoAlertMessageText"));
        }

        public async Task OpenOreEffettiveInfo()
        {
            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Catalog.GetValue("OreEffettiveInfoAlertMessageText"));
        }

        public async Task OpenOreExtraInfo()
        {
            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Catalog.GetValue("OreExtraInfoAlertMessageText"));
        }

        public async Task OpenKmExtraInfo()
        {
            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Catalog.GetValue("KmExtraInfoAlertMessageText"));
        }

        public void SetOrarioFineSelected()
        {
            OrarioFineSelected = true;
        }

        /// <summary>
        /// Marks the pickup time as chosen. Salva needs this flag for every transfer.
        /// </summary>
        public void SetOrarioPickupSelected()
        {
            OrarioPickupSelected = true;
        }

        public void SetOrarioScheduledSelected()
        {
            OrarioScheduledSelected = true;
        }

        /// <summary>
        /// Validates the report, asks for confirmation, advances the trip status, records a
        /// position, offers a receipt when it applies, then hands off to continueSaveReportAndTrip.
        /// Each failed check shows one alert and stops.
        /// </summary>
        async Task Salva()
        {
            var alertText = string.Empty;
            if (IsDispo)
            {
                if (!OrarioFineSelected)
                {
                    alertText = Catalog.GetValue("OrariObbligatoriAlertMessageText");
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(alertText);
                    return;
                }
                if (KmFatti <= 0)
                {
                    alertText = Catalog.GetValue("KmFattiObbligatoriAlertMessageText");
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(alertText);
                    return;
                }
                // For disposal trips a note is required when the extra time exceeds 30 minutes or
                // the extra km exceed 20.
                if (string.IsNullOrEmpty(Note) && (OreExtra > TimeSpan.FromMinutes(30) || KmExtra > 20))
                {
                    alertText = Catalog.GetValue("NoteObbligatorieDispoExtraAlertMessageText");
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(alertText);
                    return;
                }
            }
            else
            {
                // Transfers need a chosen pickup time, plus a chosen scheduled time when the trip
                // is from the airport.
                if ((!OrarioScheduledSelected && TripFromAirport) || (!OrarioPickupSelected))
                {
                    alertText = Catalog.GetValue("OrariObbligatoriAlertMessageText");
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(alertText);
                    return;
                }
                if (!PickupTime.HasValue)
                {
                    alertText = Catalog.GetValue("MandatoryPickupTimeAlertMessageText");
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(alertText);
                    return;
                }
                if (string.IsNullOrEmpty(Note))
                {
                    // A note is required when the wait reaches 1h15 on airport trips or 30 minutes
                    // on other transfers.
                    if ((TripFromAirport && OreAttesa >= TimeSpan.FromHours(1) + TimeSpan.FromMinutes(15)) || (!TripFromAirport && OreAttesa >= TimeSpan.FromMinutes(30)))
                    {
                        alertText = Catalog.GetValue("NoteObbligatorieTransferExtraAlertMessageText");
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(alertText);
                        return;
                    }
                }
            }

            var confirm = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("AlertSalvataggioReportConfirmText"));
            if (confirm)
            {
                // The trip moves to its next state first. If the server refuses, nothing else is
                // saved and no message is shown.
                var response = await ViaggiAPIService.UpdateStatusViaggio(CurrentViaggio.IDViaggio, CurrentViaggio.ID_Azienda, CurrentViaggio.ProssimoStatoEnum);
                if (response)
                {
                    // Falls back to company 1 when no stored company exists.
                    var idAzienda = UserPersistence.GetStoredAzienda()?.Id ?? 1;
                    Location location = null;
                    try
                    {
                        // The position request waits only one second. A failure or a timeout
                        // leaves location null, and the entry is then logged without coordinates.
                        location = await Geolocation.GetLocationAsync(new GeolocationRequest() { Timeout = TimeSpan.FromSeconds(1) });
                    }
                    catch (Exception)
                    {
                    }
                    if (location != null)
                    {
                        var item = new GeolocationItem
                        {
                            Lat = location.Latitude.ToString(),
                            Lng = location.Longitude.ToString(),
                            Alt = location.Altitude.ToString(),
                            Vel = location.Speed.ToString(),
                            UTC = location.Timestamp.UtcDateTime,
                            IdViaggio = CurrentViaggio.IDViaggio,
                            OldStatoViaggio = CurrentViaggio.Stato,
                            NewStatoViaggio = CurrentViaggio.ProssimoStato
                        };
                        await RilevazionePresenzeAPIService.InsertRilevamento(item, idAzienda);
                    }
                    else
                    {
                        // The status change is logged even without a position, stamped with the
                        // current UTC time.
                        var item = new GeolocationItem
                        {
                            UTC = DateTime.UtcNow,
                            IdViaggio = CurrentViaggio.IDViaggio,
                            OldStatoViaggio = CurrentViaggio.Stato,
                            NewStatoViaggio = CurrentViaggio.ProssimoStato
                        };
                        await RilevazionePresenzeAPIService.InsertRilevamento(item, idAzienda);
                    }
                    // A receipt is offered only when the addon is active, the payment is direct
                    // and no receipt has been issued for this trip yet.
                    if (canEmitReceipt && isDirectPayment && !await BillyAPIService.CheckReceiptEmit(aziendaId, CurrentViaggio.IDViaggio))
                    {
                        var ask = await UserDialogs.Instance.ConfirmAsync(Catalog.GetValue("AskEmitReceipt"), null, Catalog.GetValue("YesLabel"), Catalog.GetValue("NoLabel"));
                        if (ask)
                        {
                            // The receipt goes to the booking email when there is one. Otherwise
                            // it goes to the client email for non-hotel users, and to an empty
                            // address for hotel users.
                            var sendEmail = !string.IsNullOrWhiteSpace(CurrentViaggio.Email_Prenota) ? CurrentViaggio.Email_Prenota : bool.Parse(CurrentUser.lrm.IsHotel) == false ? CurrentViaggio.Email_cliente : string.Empty;
                            // The receipt page gets a callback that closes it and then finishes
                            // the save, so the report is saved only after the receipt step is
                            // done.
                            await Navigator.PushModalAsync(Nostromo.Build.ViewModel(() => new EmitReceiptViewModel(aziendaId, CurrentViaggio.IDViaggio, sendEmail, async () =>
                            {
                                await Navigator.PopModalAsync();
                                await continueSaveReportAndTrip();
                            })));
                        }
                        else
                        {
                            await continueSaveReportAndTrip();
                        }
                    }
                    else
                    {
                        await continueSaveReportAndTrip();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the report values onto the trip, stores it locally, converts the amount and sends
        /// the trip to the server. It closes the page on success and shows the offline page on
        /// failure.
        /// </summary>
        async Task continueSaveReportAndTrip()
        {
            CurrentViaggio.Attesa = OreAttesa;
            CurrentViaggio.Note = Note;
            CurrentViaggio.Tot_km = KmFatti;
            if (IsDispo)
            {
                // Rebuilds the end the same way OraFine's setter does, so an end time earlier than
                // the start lands on the next day.
                var endTime = bookingDateFine.Date.Add(OraFine);
                if (CurrentViaggio.Data > endTime && (endTime - CurrentViaggio.Data) < TimeSpan.FromHours(2))
                    endTime = endTime.AddDays(1);

                CurrentViaggio.DataFine = endTime;
            }
            else
            {
                // PickupTime is known to have a value here, because Salva stops when it does not.
                var pickUp = pickupTimeDate.Date.Add(PickupTime.Value);
                // As in the PickupTime setter, a pickup before the start moves to the next day, but
                // only when that gives a wait under 12 hours; an early pickup stays on its day.
                var beginTime = TripFromAirport && ScheduledTime.HasValue ? bookingDate.Date.Add(ScheduledTime.Value) : bookingDate;
                if (beginTime > pickUp && pickUp.AddDays(1) - beginTime < TimeSpan.FromHours(12))
                    pickUp = pickUp.AddDays(1);
                CurrentViaggio.PickupTime = pickUp;
                // For transfers the end is the pickup plus the booked hours, e.g. pickup 14:00
                // with Tot_H 2 gives 16:00.
                CurrentViaggio.DataFine = CurrentViaggio.PickupTime + TimeSpan.FromHours((double)CurrentViaggio.Tot_H.Value);
            }
            if (TripFromAirport)
            {
                if (ScheduledTime.HasValue)
                {
                    // The arrival time is stored on the trip's start date.
                    CurrentViaggio.ReportArrivalTime = CurrentViaggio.Data.Date + ScheduledTime;
                }
                else
                {
                    CurrentViaggio.ReportArrivalTime = null;
                }
            }
            else
            {
                CurrentViaggio.ReportArrivalTime = null;
            }
            if (autoCloseViaggio)
                CurrentViaggio.Concluso = true;
            // Stored locally before the amount below is changed.
            ViaggioPersistence.SaveViaggio(CurrentViaggio);

            // The gross amount is kept so it can be put back if the server save fails.
            var importoLordo = CurrentViaggio.Importo;
            // VAT is removed before the currency conversion, and the net result replaces Importo
            // for the upload.
            var afterIvaScorporoPrice = scorporoIva(CurrentViaggio.Importo.Value, CurrentViaggio.AliquotaIva);
            CurrentViaggio.Importo = CurrencyHelper.CheckAndExchangeImportoEuro(afterIvaScorporoPrice, CurrentViaggio.ValutaRichiesta, CurrentViaggio.CambioValutaListino, CurrentViaggio.ValutaListino, CurrentViaggio.CambioValutaDaEuro);

            ErrorMessage = string.Empty;

            if (CheckData())
            {
                using (UserDialogs.Instance.Loading(""))
                {
                    await Task.Delay(500);
                    var viaggiovm = new ViaggioVM();
                    await viaggiovm.Initialize();
                    viaggiovm.ViaggioItem = CurrentViaggio;

                    var success = false;
                    // The admin save is not checked for failure. Only the client save returns a
                    // result.
                    if (IsAdmin)
                    {
                        await viaggiovm.SaveViaggioAdmin();
                        success = true;
                    }
                    else
                    {
                        success = await viaggiovm.SaveViaggioCliente();
                    }
                    if (!success)
                    {
                        var t = Catalog.GetValue("OfflineTitle");
                        var s = Catalog.GetValue("OfflineSubtitle");
                        // Restoring the gross amount puts the trip back as it was before the
                        // upload, so saving again does not remove VAT twice.
                        CurrentViaggio.Importo = importoLordo;
                        await Navigator.PushAsync(Build.ViewModel(() => new ViewModels.OopsPageViewModel(t, s, "", null, false)));
                        return;
                    }
                    await Navigator.PopAsync();
                }
            }
        }

        /// <summary>
        /// Removes VAT from a gross price, using a 10 percent rate when none is given. Example: 110
        /// with no rate gives 110 * 100 / 110 = 100, and 122 at 22 gives 100.
        /// </summary>
        private decimal scorporoIva(decimal price, decimal? vat)
        {
            decimal vatVal = vat.HasValue ? vat.Value : 10;
            return price * 100 / (100 + vatVal);
        }
        public bool CheckData()
        {
            try
            {
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
