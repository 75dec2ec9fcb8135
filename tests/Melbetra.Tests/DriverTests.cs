/*
 * Runs a driver's flows end to end through the test harness. Driver signs the seeded driver in and
 * waits until the home shows his trips, the working-day icon and the missing-documents reminder,
 * so most tests start from a settled home. Tests change the server's data with Arrange and read it
 * back with Read, both under the data's Sync lock. Pages are driven by commands, row taps and
 * raised control events. Dialog answers are queued in DialogAnswers before the tap that asks, Said
 * waits for a logged dialog line, and calls to the dialer, map and share land in DeviceLog.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Melbetra.Models;
using Melbetra.ViewModels;
using Melbetra.Views;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Nostromo;
using Nostromo.Navigation;
using Plugin.Media;
using Server;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Melbetra.Tests
{
    /// <summary>A driver's day: the working day, running a trip, the report, receipts,
    /// refuelling, the vehicle's trips and the document photos.</summary>
    public class DriverTests
    {
        /// <summary>
        /// The seeded driver account these tests sign in as.
        /// </summary>
        private const string Email = "luca.verdi@limo.example";
        /// <summary>
        /// The driver's id in the server data, used to filter positions, presences and refuels.
        /// </summary>
        private const int IdAutista = 11;

        [Fact]
        public void TheDriverStartsAndEndsTheWorkingDayAndThePositionIsSentOnAppearing()
        {
            using var harness = Driver();
            var home = harness.ViewModel<HomePageViewModel>();
            // Appearing on the home sends the phone's position with no trip id; 45.4642, 9.19 is
            // the position the harness phone reports while PHONE_LOCATION is unset.
            harness.Until(() => Read(harness, d => d.Positions.Any(p => p.IdAutista == IdAutista && p.IdViaggio == null && p.Lat == 45.4642 && p.Lng == 9.19)), "the position of the phone");

            // The ok answer confirms the start-of-day question.
            DialogAnswers.Enqueue("ok");
            harness.Tap(() => home.RilevazionePresenzeCommand);
            // The icon turns to stop.png while a working day is open.
            harness.Until(() => home.RilevazionePresenzeIconSource == "stop.png", "the day started");
            harness.Idle();
            // There is exactly one open presence, with no DataFine; SingleOrDefault would throw if
            // there were two.
            Assert.NotNull(Read(harness, d => d.Presences.SingleOrDefault(p => p.ID_Autista == IdAutista && p.DataFine == null)));

            // On an open day the first tap only shows the notes field; the day ends on a later
            // tap, after its confirmation.
            harness.Tap(() => home.RilevazionePresenzeCommand);
            harness.Until(() => home.NoteFineGiornataVisible, "the notes of the day");
            harness.Idle();
            harness.Run(() => home.NoteFineGiornata = "Traffic on the ring road");
            DialogAnswers.Enqueue("ok");
            harness.Tap(() => home.RilevazionePresenzeCommand);
            harness.Until(() => home.RilevazionePresenzeIconSource == "play.png", "the day ended");
            // The driver's presence with the highest IDRilevazione is the one just closed.
            var day = Read(harness, d => d.Presences.OrderBy(p => p.IDRilevazione).Last(p => p.ID_Autista == IdAutista));
            Assert.NotNull(day.DataFine);
            Assert.Equal("Traffic on the ring road", day.Note);
        }

        [Fact]
        public void TheWorkingDayStaysAsItIsWhenTheDriverCancels()
        {
            using var harness = Driver();
            var home = harness.ViewModel<HomePageViewModel>();
            // The number of presences is kept so the test can check that a cancel adds none.
            int days = Read(harness, d => d.Presences.Count);

            DialogAnswers.Enqueue("cancel");
            harness.Tap(() => home.RilevazionePresenzeCommand);
            // Cancel at the first confirmation leaves the presence count as it was.
            Said(harness, "[confirm] answered: Cancel");
            Assert.Equal(days, Read(harness, d => d.Presences.Count));

            DialogAnswers.Enqueue("ok");
            harness.Tap(() => home.RilevazionePresenzeCommand);
            harness.Until(() => home.RilevazionePresenzeIconSource == "stop.png", "the day started");
            harness.Idle();
            harness.Tap(() => home.RilevazionePresenzeCommand);
            harness.Until(() => home.NoteFineGiornataVisible, "the notes of the day");
            harness.Idle();
            // CancelFineGiornata hides the notes without ending the day.
            harness.Tap(() => home.CancelFineGiornata);
            harness.Until(() => !home.NoteFineGiornataVisible, "the notes hidden");
            harness.Idle();

            harness.Tap(() => home.RilevazionePresenzeCommand);
            harness.Until(() => home.NoteFineGiornataVisible, "the notes of the day");
            harness.Idle();
            // The queue is emptied so that the cancel answers this end-of-day question and not a
            // leftover one.
            DialogAnswers.Clear();
            DialogAnswers.Enqueue("cancel");
            harness.Tap(() => home.RilevazionePresenzeCommand);
            Said(harness, "[confirm] answered: Cancel");
            // The day is still open: the icon is still stop.png, and the driver has exactly one
            // presence without DataFine.
            Assert.Equal("stop.png", harness.Run(() => home.RilevazionePresenzeIconSource));
            Assert.Single(Read(harness, d => d.Presences.Where(p => p.ID_Autista == IdAutista && p.DataFine == null).ToList()));
        }

        [Fact]
        public void WithTheLocationOffTheDriverHomeOpensTheOopsPage()
        {
            // The static last location is cleared, so the app cannot fall back to a position left
            // by an earlier test.
            Globals.UserLastLocation = null;
            // PHONE_LOCATION turns the harness phone's location off here and is set to coordinates
            // further on.
            Environment.SetEnvironmentVariable("PHONE_LOCATION", "off");
            try
            {
                using var harness = Harness.SignedIn(Email);
                harness.WaitFor<OopsPage>();
                var oops = harness.ViewModel<OopsPageViewModel>();
                Assert.Equal("Location not available", oops.TitleFirstLine);
                // No position of this driver reached the server while the location was off.
                Assert.False(Read(harness, d => d.Positions.Any(p => p.IdAutista == IdAutista)));

                // Back home with the location still off, the Oops page comes again; with it on, the position is sent.
                harness.Tap(() => oops.NavigateNextCommand);
                // Two OopsPage entries in the history: retrying with the location still off pushed
                // the page a second time.
                harness.Until(() => harness.Phone.History.OfType<OopsPage>().Count() == 2, "the Oops page again");
                harness.Idle();
                // The view-model is read again because the new OopsPage has its own.
                oops = harness.ViewModel<OopsPageViewModel>();
                // The coordinates are given as latitude and longitude separated by a comma.
                Environment.SetEnvironmentVariable("PHONE_LOCATION", "45.4781,9.2260");
                harness.Tap(() => oops.NavigateNextCommand);
                harness.WaitFor<HomePage>();
                // With the location back on, the home sends the new latitude.
                harness.Until(() => Read(harness, d => d.Positions.Any(p => p.IdAutista == IdAutista && p.Lat == 45.4781)), "the position once the location is on");
            }
            finally
            {
                // Reset in finally so that later tests get the default position and no cached
                // location.
                Environment.SetEnvironmentVariable("PHONE_LOCATION", null);
                Globals.UserLastLocation = null;
            }
        }

        [Fact]
        public void TheDriverConfirmsStartsAndEndsATripAndReachesThePassenger()
        {
            using var harness = Driver();
            // Trip 1005 is open in driver mode and starts as Notificato.
            var trip = OpenTrip(harness, 1005);
            Assert.True(trip.AutistaMode);
            Assert.Equal(ViaggiStatus.Notificato, trip.Status);

            // The three taps are not awaited one by one; the log checks that follow wait for each
            // of them.
            harness.Tap(() => trip.PhoneToContactCommand);
            harness.Tap(() => trip.OpenExternalMapCommand);
            harness.Tap(() => trip.ShareViaggioCommand);
            harness.Until(() => DeviceLog.Entries.Any(e => e.Action == "PhoneDialer.Open" && e.Target == "+393351234567"), "the passenger called");
            harness.Until(() => DeviceLog.Entries.Any(e => e.Action == "Map.Open" && e.Target.StartsWith("45.445")), "the map opened at the drop-off");
            harness.Until(() => DeviceLog.Entries.Any(e => e.Action == "Share.Text" && e.Body.Contains("Giulia Bianchi")), "the trip shared");
            harness.Idle();

            // Each UpdateViaggioStatus tap moves the trip one step: from Notificato to Confermato,
            // then to InCorso, then it opens the report.
            harness.Tap(() => trip.UpdateViaggioStatusCommand);
            harness.Until(() => trip.Status == ViaggiStatus.Confermato, "the trip confirmed");
            harness.Idle();
            Assert.True(Read(harness, d => d.Trip(1005).ViaggioConfermatoAutista));

            harness.Tap(() => trip.UpdateViaggioStatusCommand);
            harness.Until(() => trip.Status == ViaggiStatus.InCorso, "the trip started");
            harness.Idle();
            // Starting sets InCorso and a pick-up time on the server trip.
            Assert.True(Read(harness, d => d.Trip(1005).InCorso && d.Trip(1005).PickupTime != null));
            // Starting also sends a position for trip 1005 with new status "Iniziato" at the
            // phone's latitude.
            Assert.True(Read(harness, d => d.Positions.Any(p => p.IdViaggio == 1005 && p.NewStatoViaggio == "Iniziato" && p.Lat == 45.4642)));

            harness.Tap(() => trip.UpdateViaggioStatusCommand);
            harness.WaitFor<ReportAutistaPage>();
            Assert.Equal(1005, harness.ViewModel<ReportAutistaPageViewModel>().CurrentViaggio.IDViaggio);
            // Opening the report does not end the trip: Concluso stays false until the report is
            // saved.
            Assert.False(Read(harness, d => d.Trip(1005).Concluso));
        }

        [Fact]
        public void TheNexiPaymentOfAnEndedTripIsAskedOfThePaymentService()
        {
            using var harness = Driver();
            Arrange(harness, d =>
            {
                Trip t = d.Trip(1006);
                // Trip 1006 is made a card payment, ended, with a payment record that allows the
                // driver to take the transaction.
                t.ModalitaPagamento = "Carta Di Credito";
                t.Concluso = true;
                d.EnsureNexiRecord(t).AllowDriverTransaction = true;
            });
            // The lists are reloaded so the ended trip appears among ViaggiConclusi.
            Refresh(harness);
            var trip = OpenTrip(harness, 1006, ended: true);
            Assert.True(trip.ShowNexiPayment);

            harness.Tap(() => trip.PagaNexiCommand);
            // Yes confirms the payment request.
            Answer(harness, "Yes");
            harness.WaitFor<AskPage>();
            // Before the payment is recorded as paid, the answer is the unpaid message, and OK
            // returns to the summary.
            Assert.Equal("Pagamento NON avvenuto. Contattare la sede.", harness.ViewModel<AskPageViewModel>().Question);
            Answer(harness, "OK");
            harness.WaitFor<BookingConfermaPage>();

            // The payment for trip 1006 is now recorded as paid, so the same request succeeds and
            // OK leads home.
            harness.Server.SetNexiPaid(1006);
            harness.Tap(() => trip.PagaNexiCommand);
            Answer(harness, "Yes");
            harness.WaitFor<AskPage>();
            Assert.Equal("Pagamento avvenuto con successo", harness.ViewModel<AskPageViewModel>().Question);
            Answer(harness, "OK");
            harness.WaitFor<HomePage>();
        }

        [Fact]
        public void TheReportClosesTheTripWithTheKmTheWaitAndTheNote()
        {
            using var harness = Driver();
            var (trip, report) = EndTripInProgress(harness, (d, t) =>
            {
                // The pick-up is 12 minutes after the booked time, and the payment method is the
                // one the seed lists under key "2".
                t.PickupTime = t.Data.AddMinutes(12);
                t.ModalitaPagamento = d.PaymentMethod("2").Name;
            });
            harness.Until(() => report.OrarioPickupSelected, "the pick-up time filled in");
            // OreAttesa is the pick-up time minus the booked time: 12 minutes here.
            Assert.Equal(TimeSpan.FromMinutes(12), harness.Run(() => report.OreAttesa));

            harness.Run(() =>
            {
                report.KmFatti = 4;
                report.Note = "Passenger at the side door";
            });
            // The ok answer confirms the save, and No answers the receipt question that the save
            // raises.
            DialogAnswers.Enqueue("ok");
            DialogAnswers.Enqueue("No");
            harness.Tap(() => report.SalvaCommand);
            harness.WaitFor<BookingConfermaPage>();
            // The summary's own view-model shows the trip as Terminato once the report is saved.
            harness.Until(() => trip.Status == ViaggiStatus.Terminato, "the trip shown ended");

            Trip saved = Read(harness, d => d.Trip(1006));
            Assert.True(saved.Concluso);
            Assert.False(saved.InCorso);
            Assert.Equal(4m, saved.Tot_km);
            Assert.Equal("Passenger at the side door", saved.Note);
            // TempoAttesa is stored in hours: 12 minutes is 12 / 60 = 0.2 hours, rounded to one
            // decimal.
            Assert.Equal(0.2m, Math.Round(saved.TempoAttesa ?? 0, 1));
            // Only the time of day of the pick-up is compared with the booked time plus 12
            // minutes.
            Assert.Equal(saved.Data.AddMinutes(12).TimeOfDay, saved.PickupTime?.TimeOfDay);
            // The card method as the seed names it is sent as a card payment with a receipt.
            Assert.True(saved.CartaCredito && saved.RicevutaFiscale == true);
            Assert.Contains(DialogAnswers.Log, l => l.StartsWith("[confirm] Do you want to issue a receipt"));
            // Answering No to the question leaves no receipt on the server.
            Assert.Empty(Read(harness, d => d.Receipts));
        }

        [Fact]
        public void APickupAfterMidnightIsSavedOnItsOwnDay()
        {
            using var harness = Driver();
            // Pick-up at 00:10 on the day after a trip booked for 23:50 today.
            DateTime pickup = DateTime.Today.AddDays(1).AddMinutes(10);
            var (_, report) = EndTripInProgress(harness, (d, t) =>
            {
                t.Data = DateTime.Today.AddHours(23).AddMinutes(50);
                t.PickupTime = pickup;
            });
            harness.Until(() => report.OrarioPickupSelected, "the pick-up time filled in");
            harness.Run(() => report.KmFatti = 4);
            DialogAnswers.Enqueue("ok");
            DialogAnswers.Enqueue("No");
            harness.Tap(() => report.SalvaCommand);
            harness.WaitFor<BookingConfermaPage>();
            // The saved PickupTime keeps the next day's date, not today's date at 00:10.
            Assert.Equal(pickup, Read(harness, d => d.Trip(1006).PickupTime));
        }

        [Fact]
        public void TheTransferReportAsksForTheTimesAndANoteForALongWait()
        {
            using var harness = Driver();
            // A 45-minute wait with no note: saving is refused with a request for a note.
            var (_, report) = EndTripInProgress(harness, (d, t) => t.PickupTime = t.Data.AddMinutes(45));
            harness.Until(() => report.OrarioPickupSelected, "the pick-up time filled in");
            harness.Run(() => report.KmFatti = 4);

            harness.Tap(() => report.SalvaCommand);
            Said(harness, "[alert] Please add a note explaining the waiting time.");

            // With TripFromAirport on, the report needs more times that are not filled, so the
            // times alert comes first.
            harness.Run(() => report.TripFromAirport = true);
            harness.Tap(() => report.SalvaCommand);
            Said(harness, "[alert] Please enter all the required times.");

            harness.Run(() =>
            {
                report.TripFromAirport = false;
                report.Note = "Flight delayed";
            });
            // The note is in and the airport flag is off, so the save reaches its confirmation;
            // cancelling keeps the report page and the trip in progress.
            DialogAnswers.Enqueue("cancel");
            harness.Tap(() => report.SalvaCommand);
            Said(harness, "[confirm] answered: Cancel");
            Assert.IsType<ReportAutistaPage>(harness.Run(() => harness.Phone.ShownPage));
            Assert.True(Read(harness, d => d.Trip(1006).InCorso && !d.Trip(1006).Concluso));
        }

        [Fact]
        public void TheHourlyServiceReportAsksForTheEndKmAndANoteForTheExtras()
        {
            using var harness = Driver();
            var (_, report) = EndTripInProgress(harness, (d, t) =>
            {
                // An hourly service: booking mode Disposizione, service type 301, three booked
                // hours ending at the start plus three hours; the trip is then handed to Complete.
                t.TD = (int)Interfaces.BookingMode.Disposizione;
                t.ID_Tipo_Servizio = 301;
                t.Tot_H = 3;
                t.dtfine = t.Data.AddHours(3);
                d.Complete(t);
            });
            // OreEffettive shows the booked three hours once the report has loaded.
            harness.Until(() => report.OreEffettive == TimeSpan.FromHours(3), "the booked hours");
            DateTime start = Read(harness, d => d.Trip(1006).Data);

            harness.Tap(() => report.SalvaCommand);
            // No end time has been chosen yet, so the times alert is shown.
            Said(harness, "[alert] Please enter all the required times.");

            harness.Run(() =>
            {
                // The end time is set four hours after the start.
                report.OraFine = start.AddHours(4).TimeOfDay;
                // The end time counts as chosen when its picker leaves the focus.
                global::Phone.Screen.Touchable(harness.Phone.ShownPage).First(t => t.Handler == "OraFine_Unfocused").Raise();
            });
            harness.Tap(() => report.SalvaCommand);
            // The times are now complete, so the next missing value is the kilometres.
            Said(harness, "[alert] Please enter the kilometres driven.");

            harness.Run(() => report.KmFatti = 100);
            // Ending at four hours against three booked gives OreExtra of one hour, and the 100 km
            // driven give KmExtra of 20.
            Assert.Equal(TimeSpan.FromHours(1), harness.Run(() => report.OreExtra));
            Assert.Equal(20m, harness.Run(() => report.KmExtra));
            harness.Tap(() => report.SalvaCommand);
            // Extra hours or kilometres require a note.
            Said(harness, "[alert] Please add a note explaining the extra hours or kilometres.");

            harness.Run(() => report.Note = "One more hour at the fair");
            DialogAnswers.Enqueue("ok");
            DialogAnswers.Enqueue("No");
            harness.Tap(() => report.SalvaCommand);
            harness.WaitFor<BookingConfermaPage>();
            Trip saved = Read(harness, d => d.Trip(1006));
            Assert.True(saved.Concluso);
            // The end saved on the server is the start plus four hours.
            Assert.Equal(start.AddHours(4), saved.dtfine);
            Assert.Equal(100m, saved.Tot_km);
            Assert.Equal("One more hour at the fair", saved.Note);
        }

        [Fact]
        public void TheReportOfAnEndedTripCanBeChangedOnlyWithinADayOfItsEnd()
        {
            using var harness = Driver();
            // The trip ended 25 hours ago, past the one-day limit: the report button still shows,
            // but the report is refused with an alert and the summary stays.
            Arrange(harness, d => d.Trip(1011).dtfine = DateTime.Now.AddHours(-25));
            var trip = OpenTrip(harness, 1011, ended: true);
            Assert.True(trip.ShowReportButton);
            harness.Tap(() => trip.DettagliReportCommand);
            harness.Until(() => DialogAnswers.Log.Any(l => l.StartsWith("[alert] The report can no longer be changed")), "the report refused");
            Assert.IsType<BookingConfermaPage>(harness.Run(() => harness.Phone.ShownPage));

            // Now it ended 23 hours ago, within the limit.
            Arrange(harness, d => d.Trip(1011).dtfine = DateTime.Now.AddHours(-23));
            // Going back reloads the home, which sends a position; a new position row shows the
            // reload happened, so the trip lists opened next are fresh.
            int positions = Read(harness, d => d.Positions.Count);
            harness.Tap(() => trip.BackCommand);
            harness.WaitFor<HomePage>();
            harness.Until(() => Read(harness, d => d.Positions.Count) > positions, "the home loaded again");
            harness.Idle();
            trip = OpenTrip(harness, 1011, ended: true);
            // No answers the confirmation asked when the report opens.
            DialogAnswers.Enqueue("No");
            harness.Tap(() => trip.DettagliReportCommand);
            harness.WaitFor<ReportAutistaPage>();
            var report = harness.ViewModel<ReportAutistaPageViewModel>();
            Said(harness, "[confirm] answered: No");
            harness.Run(() =>
            {
                // The pick-up time counts as chosen only once its picker's unfocused handler runs,
                // so the event is raised after setting it.
                report.PickupTime = new TimeSpan(19, 5, 0);
                global::Phone.Screen.Touchable(harness.Phone.ShownPage).First(t => t.Handler == "PickupTime_Unfocused").Raise();
                report.KmFatti = 15;
                report.Note = "Toll road closed";
            });
            // The ok answer confirms the save.
            DialogAnswers.Enqueue("ok");
            harness.Tap(() => report.SalvaCommand);
            harness.WaitFor<BookingConfermaPage>();
            Assert.Equal("Toll road closed", Read(harness, d => d.Trip(1011).Note));
            Assert.True(Read(harness, d => d.Trip(1011).Concluso));
        }

        [Fact]
        public void AReceiptIsIssuedToTheTypedEmailAndSentAgain()
        {
            using var harness = Driver();
            Arrange(harness, d => d.Trip(1006).Concluso = true);
            Refresh(harness);
            var trip = OpenTrip(harness, 1006, ended: true);
            // An ended trip with no receipt yet shows the button labelled for a first issue.
            harness.Until(() => trip.ShowEmitReceiptButton, "the receipt button");
            Assert.Equal("Issue receipt", trip.EmitReceiptButtonText);

            harness.Tap(() => trip.EmitReceiptCommand);
            harness.WaitFor<EmitReceiptViewPage>();
            var receipt = harness.ViewModel<EmitReceiptViewModel>();
            // Issuing is off until an address is typed.
            Assert.False(harness.Run(() => receipt.EmitReceiptCommand.CanExecute(null)));
            harness.Run(() =>
            {
                // A mixed-case address, which is stored in lower case.
                receipt.SendEmail = "Mario.Rossi@Example.com";
                receipt.CodiceLotteria = "ABCD1234";
            });
            harness.Tap(() => receipt.EmitReceiptCommand);
            harness.WaitFor<BookingConfermaPage>();
            // Once a receipt exists, the button text changes to the resend label.
            harness.Until(() => trip.EmitReceiptButtonText == "Resend receipt", "the receipt issued");
            Receipt stored = Read(harness, d => d.Receipts.Single(r => r.IdViaggio == 1006));
            Assert.Equal(new[] { "mario.rossi@example.com" }, stored.InviatoA);
            Assert.Equal("ABCD1234", stored.CodiceLotteria);

            harness.Tap(() => trip.EmitReceiptCommand);
            harness.WaitFor<EmitReceiptViewPage>();
            receipt = harness.ViewModel<EmitReceiptViewModel>();
            // For a trip that already has a receipt, the page's title is the send wording.
            Assert.Equal("Send receipt", receipt.TitleText);
            harness.Run(() => receipt.SendEmail = "giulia.bianchi@acme.example");
            harness.Tap(() => receipt.EmitReceiptCommand);
            harness.WaitFor<BookingConfermaPage>();
            // The second address is appended: one receipt with both recipients, in the order they
            // were sent.
            Assert.Equal(new[] { "mario.rossi@example.com", "giulia.bianchi@acme.example" }, Read(harness, d => d.Receipts.Single().InviatoA.ToArray()));
        }

        [Fact]
        public void ARefuelIsAddedFromTheRefuelListAndShownReadOnly()
        {
            using var harness = Driver();
            Menu(harness, Models.MenuItem.Rifornimenti);
            harness.WaitFor<RifornimentiListPage>();
            var list = harness.ViewModel<RifornimentiListPageViewModel>();
            // The driver starts with two refuels.
            harness.Until(() => list.Rifornimenti?.Count == 2, "the driver's refuels");

            harness.Tap(() => list.NavigateToAddRifornimentoCommand);
            harness.WaitFor<AggiungiRifornimentoPage>();
            var form = harness.ViewModel<AggiungiRifornimentoPageViewModel>();
            // The vehicles list is loaded before one is picked.
            harness.Until(() => form.Mezzi?.Count > 0, "the vehicles");
            harness.Run(() =>
            {
                form.SelectedMezzo = form.Mezzi.Single(m => m.Id == 201);
                form.Kilometri = "84300";
                // The text fields take a decimal comma: 42,5 and 75,60 are stored as 42.5 and
                // 75.60.
                form.Litri = "42,5";
                form.Importo = "75,60";
                form.Pagamento = "Carta carburante";
                form.Stazione = "IP";
                form.Indirizzo = "Via Melchiorre Gioia 1, Milano";
            });
            harness.Tap(() => form.AddRifornimentoCommand);
            harness.WaitFor<RifornimentiListPage>();
            harness.Until(() => list.Rifornimenti?.Count == 3, "the new refuel listed");
            // The new refuel gets id 3 and carries the driver, vehicle 201, the km, litres, amount
            // and station typed.
            Refuel refuel = Read(harness, d => d.Refuels.Single(r => r.IDRifornimento == 3));
            Assert.Equal((IdAutista, 201, 84300m, 42.5m, 75.60m, "IP"), (refuel.IdAutista.Value, refuel.ID_Auto, refuel.Km, refuel.Litri.Value, refuel.Importo.Value, refuel.Stazione));
            // The refuel's km also become vehicle 201's Km.
            Assert.Equal(84300m, Read(harness, d => d.Vehicle(201).Km));

            // The list page's Content is the ListView itself; tapping a row opens the same form as
            // a view of an existing refuel.
            harness.Run(() => ((ListView)((RifornimentiListPage)harness.Phone.ShownPage).Content).NotifyRowTapped(0, null));
            harness.WaitFor<AggiungiRifornimentoPage>();
            form = harness.ViewModel<AggiungiRifornimentoPageViewModel>();
            harness.Until(() => form.SelectedMezzo != null, "the refuel shown");
            // An existing refuel opens with IsNewRifornimento false.
            Assert.False(form.IsNewRifornimento);
            Assert.Equal(201, form.SelectedMezzo.Id);
            Assert.Equal("IP", form.Stazione);
        }

        [Fact]
        public void TheVehicleHistoryListsTheEndedTripsOfTheDriversVehicle()
        {
            using var harness = Driver();
            Menu(harness, Models.MenuItem.StoricoViaggiMezzo);
            harness.WaitFor<StoricoViaggiMezzoPage>();
            var history = harness.ViewModel<StoricoViaggiMezzoPageViewModel>();
            harness.Until(() => history.Viaggi.Count > 0, "the vehicle's trips");
            // The vehicle's ended trips are listed as 1011 then 1001.
            Assert.Equal(new[] { 1011, 1001 }, harness.Run(() => history.Viaggi.Select(v => v.Id).ToArray()));
        }

        [Fact]
        public void ADocumentPhotoGoesToStorageAndOntoTheDriverAndTheReminderShowsOncePerSession()
        {
            // The container is read directly, so the uploaded bytes can be compared with the file
            // picked.
            CloudBlobContainer storage = Storage();
            string photo = Photo();
            try
            {
                // Cleared before sign-in so the media answer queued later is the first one
                // consumed.
                MediaAnswers.Clear();
                using var harness = Driver();
                // The missing-documents reminder is shown once at sign-in.
                Assert.Contains("[alert] Some of your documents are missing. You can upload them from the My documents menu.", DialogAnswers.Log);
                Menu(harness, Models.MenuItem.Media);
                harness.WaitFor<CaricamentoMediaAutistaViewPage>();
                var media = harness.ViewModel<CaricamentoMediaAutistaPageViewModel>();
                harness.Until(() => media.FotoPatenteSource != null, "the driver's documents");

                DialogAnswers.Clear();
                // Cancel at the action sheet: no upload toast and no photo on the driver.
                DialogAnswers.Enqueue("Cancel");
                harness.Tap(() => media.TakeFotoPatenteCommand);
                Said(harness, "[action sheet] chose: Cancel");
                Assert.DoesNotContain("[toast] Photo uploaded", DialogAnswers.Log);
                Assert.Null(Read(harness, d => d.Driver(IdAutista).FotoPatente));

                MediaAnswers.Enqueue(photo);
                // Camera takes the queued photo path as the picture taken.
                DialogAnswers.Enqueue("Camera");
                harness.Tap(() => media.TakeFotoPatenteCommand);
                Said(harness, "[toast] Photo uploaded");
                harness.Until(() => Read(harness, d => d.Driver(IdAutista).FotoPatente) != null, "the driver updated");
                string url = Read(harness, d => d.Driver(IdAutista).FotoPatente);
                // The driver's FotoPatente is the storage address of a blob named from the
                // driver's key, with a time query parameter appended.
                Assert.StartsWith("http://127.0.0.1:10000/devstoreaccount1/appdata/patente_8b0c2f3e-3c2e-4d1b-9a55-1f0e6a2b1101.jpg?time=", url);
                // The page shows the same address the server holds.
                Assert.Equal(url, harness.Run(() => media.FotoPatenteSource));
                // The blob holds exactly the bytes of the file picked.
                Assert.Equal(File.ReadAllBytes(photo), Stored(storage, "patente_8b0c2f3e-3c2e-4d1b-9a55-1f0e6a2b1101.jpg"));

                DialogAnswers.Clear();
                int positions = Read(harness, d => d.Positions.Count);
                harness.Tap(() => media.CloseCommand);
                harness.WaitFor<HomePage>();
                // Closing leads home, which reloads and sends a position; the new position row
                // shows the reload took place.
                harness.Until(() => Read(harness, d => d.Positions.Count) > positions, "the home loaded again");
                harness.Idle();
                // Within the same session the reminder does not appear again after the reload.
                Assert.DoesNotContain(DialogAnswers.Log, l => l.Contains("documents are missing"));
            }
            finally
            {
                // The temporary picture is removed even if an assertion fails.
                File.Delete(photo);
            }
        }

        [Fact]
        public void ReportAutistaModalPageGivesBackTheEndOfTheService()
        {
            using var harness = Driver();
            var home = harness.ViewModel<HomePageViewModel>();
            (DateTime date, TimeSpan time, int km)? closed = null;
            // The modal is given an end date, an end time and a callback that records the three
            // values it receives.
            harness.Run(() => home.Navigator.PushModalAsync(Build.ViewModel(() => new ReportAutistaModalPageViewModel(new DateTime(2026, 12, 20), new TimeSpan(18, 30, 0), (d, t, k) =>
            {
                closed = (d, t, k);
                return Task.CompletedTask;
            }))));
            harness.WaitFor<ReportAutistaModalPage>();
            var report = harness.ViewModel<ReportAutistaModalPageViewModel>();
            // The end date is shown as day/month/year.
            Assert.Equal("20/12/2026", report.EndDateText);
            // Save is off until an end km is entered.
            Assert.False(harness.Run(() => report.SalvaCommand.CanExecute(null)));

            harness.Run(() => report.EndKm = 84420);
            harness.Tap(() => report.SalvaCommand);
            harness.WaitFor<HomePage>();
            // Saving hands the given date, the given time and the typed km to the callback, then
            // closes the modal.
            Assert.Equal((new DateTime(2026, 12, 20), new TimeSpan(18, 30, 0), 84420), closed);
        }

        [Fact]
        public void CambiaStatusPageSavesTheChosenStatusOfTheTrip()
        {
            using var harness = Driver();
            var trip = OpenTrip(harness, 1006);
            bool done = false;
            // The callback only records that the status page saved.
            harness.Run(() => trip.Navigator.PushModalAsync(Build.ViewModel(() => new CambiaStatusPageViewModel(() =>
            {
                done = true;
                return Task.CompletedTask;
            }))));
            var page = harness.WaitFor<CambiaStatusPage>();
            var status = harness.ViewModel<CambiaStatusPageViewModel>();
            // The page lists seven statuses for the trip.
            harness.Until(() => status.Stati?.Count == 7, "the statuses");
            // For trip 1006 the driver-confirmed step shows as completed and the in-progress step
            // as not started.
            Assert.Equal(CambiaStatusPageViewModel.StepStatus.Completed, status.AutistaConfermato);
            Assert.Equal(CambiaStatusPageViewModel.StepStatus.NotStarted, status.InCorso);

            // Choosing "In progress" in the combo box marks InCorso completed and leaves Concluso
            // not started, and the step control on the page follows.
            harness.Run(() => page.FindByName<Syncfusion.XForms.ComboBox.SfComboBox>("cbStatus").RaiseSelectionChanged("In progress"));
            Assert.Equal(CambiaStatusPageViewModel.StepStatus.Completed, status.InCorso);
            Assert.Equal(CambiaStatusPageViewModel.StepStatus.NotStarted, status.Concluso);
            Assert.Equal(Syncfusion.XForms.ProgressBar.StepStatus.NotStarted, harness.Run(() => page.FindByName<Syncfusion.XForms.ProgressBar.StepView>("stepConcluso").Status));
            harness.Tap(() => status.NavigateNextCommand);
            harness.Until(() => done, "the status saved");
            // Saving sets the server trip in progress and not ended.
            Assert.True(Read(harness, d => d.Trip(1006).InCorso && !d.Trip(1006).Concluso));

            // Saved again from the same page, the amount loses its VAT once only.
            var saved = Read(harness, d => d.Trip(1006).Importo);
            done = false;
            harness.Tap(() => status.NavigateNextCommand);
            harness.Until(() => done, "the status saved again");
            // A second save from the same page leaves the amount unchanged.
            Assert.Equal(saved, Read(harness, d => d.Trip(1006).Importo));
        }

        /// <summary>The seeded driver signed in, on his home with his trips loaded.</summary>
        private static Harness Driver()
        {
            // The dialog and device logs are emptied so every later check sees only this session's
            // lines.
            DialogAnswers.Clear();
            DeviceLog.Clear();
            // A phone process starts with no position known.
            Globals.UserLastLocation = null;
            // Signs the driver in before the home and reminder waits below.
            var harness = Harness.SignedIn(Email);
            harness.WaitFor<HomePage>();
            var home = harness.ViewModel<HomePageViewModel>();
            // Waits for the open trips and the working-day icon, both loaded after sign-in.
            harness.Until(() => home.ViaggiNonConclusi?.Count > 0 && home.RilevazionePresenzeIconSource != null, "the driver's trips");
            // Waiting for the reminder here keeps it from showing up in the middle of a test.
            harness.Until(() => DialogAnswers.Log.Any(l => l.Contains("documents are missing")), "the photo reminder");
            harness.Idle();
            return harness;
        }

        /// <summary>Pulls the driver's trip lists down to load them again.</summary>
        private static void Refresh(Harness harness)
        {
            var home = harness.ViewModel<HomePageViewModel>();
            // The current list instance is kept for a reference comparison.
            var before = harness.Run(() => home.ViaggiNonConclusi);
            harness.Tap(() => home.RefreshViaggi);
            // The lists count as reloaded once the property holds a different collection instance.
            harness.Until(() => home.ViaggiNonConclusi != before, "the trips loaded again");
            harness.Idle();
        }

        /// <summary>Taps a trip of the driver's home: open trips, or ended ones.</summary>
        private static BookingConfermaViewModel OpenTrip(Harness harness, int id, bool ended = false)
        {
            harness.Run(() =>
            {
                var page = (HomePage)harness.Phone.ShownPage;
                var home = (HomePageViewModel)page.BindingContext;
                var trips = ended ? home.ViaggiConclusi : home.ViaggiNonConclusi;
                // FindIndex returns -1 for an id that is not in the chosen list.
                page.FindByName<ListView>(ended ? "listViaggiConclusi" : "listViaggiNonConclusi").NotifyRowTapped(trips.FindIndex(t => t.Id == id), null);
            });
            harness.WaitFor<BookingConfermaPage>();
            var trip = harness.ViewModel<BookingConfermaViewModel>();
            // ButtonAdminReportText being set is taken as the sign that the summary has loaded.
            harness.Until(() => trip.ButtonAdminReportText != null, "the trip summary");
            harness.Idle();
            return trip;
        }

        /// <summary>Taps an entry of the home's menu.</summary>
        private static void Menu(Harness harness, Models.MenuItem section)
        {
            harness.Run(() =>
            {
                var page = (HomePage)harness.Phone.ShownPage;
                var home = (HomePageViewModel)page.BindingContext;
                // Taps the menu row by the index of the entry with that section.
                page.FindByName<ListView>("menu").NotifyRowTapped(home.MenuItems.FindIndex(m => m.Section == section), null);
            });
        }

        /// <summary>Waits until a dialog showed that line and the app is idle again.</summary>
        private static void Said(Harness harness, string line)
        {
            // The line must match a logged dialog line exactly.
            harness.Until(() => DialogAnswers.Log.Contains(line), line);
            harness.Idle();
        }

        /// <summary>Taps an answer of the question popup shown.</summary>
        private static void Answer(Harness harness, string answer)
        {
            harness.WaitFor<AskPage>();
            var ask = harness.ViewModel<AskPageViewModel>();
            // The answer text is passed to the popup's command as its parameter.
            harness.Tap(() => ask.ButtonCommand, answer);
        }

        private static T Read<T>(Harness harness, Func<StandInData, T> read)
        {
            // The data's Sync object is locked so the read does not overlap the server's own
            // changes.
            lock (harness.Server.Data.Sync)
            {
                return read(harness.Server.Data);
            }
        }

        /// <summary>Sets the server stand-in's data up for a test, as another user would have left it.</summary>
        /// <summary>Trip 1006 in progress, changed as given, ended from its summary (not from an airport): its summary and report.</summary>
        private static (BookingConfermaViewModel Trip, ReportAutistaPageViewModel Report) EndTripInProgress(Harness harness, Action<StandInData, Trip> change)
        {
            // Trip 1006 is set in progress before the caller's change, so the change can still
            // override any field.
            Arrange(harness, d =>
            {
                Trip t = d.Trip(1006);
                t.InCorso = true;
                change(d, t);
            });
            var trip = OpenTrip(harness, 1006);
            // No answers the question raised when the trip is ended from its summary.
            DialogAnswers.Enqueue("No");
            harness.Tap(() => trip.UpdateViaggioStatusCommand);
            harness.WaitFor<ReportAutistaPage>();
            return (trip, harness.ViewModel<ReportAutistaPageViewModel>());
        }

        private static void Arrange(Harness harness, Action<StandInData> change)
        {
            // Changes are made under the same lock that Read takes.
            lock (harness.Server.Data.Sync)
            {
                change(harness.Server.Data);
            }
        }

        /// <summary>The photos' container in the storage emulator.</summary>
        private static CloudBlobContainer Storage() =>
            CloudStorageAccount.Parse(global::Phone.Backend.Emulator).CreateCloudBlobClient().GetContainerReference("appdata");

        private static byte[] Stored(CloudBlobContainer storage, string name)
        {
            using var stored = new MemoryStream();
            // The whole blob is downloaded into memory and returned as one byte array.
            storage.GetBlockBlobReference(name).DownloadToStreamAsync(stored).GetAwaiter().GetResult();
            return stored.ToArray();
        }

        /// <summary>A one-pixel PNG picture in a file of the test's own.</summary>
        private static string Photo()
        {
            // A unique name in a shared subfolder of the temp directory; the folder is created if
            // it is missing.
            string path = Path.Combine(Path.GetTempPath(), "melbetra-tests", Guid.NewGuid().ToString("N") + ".png");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
            return path;
        }
    }
}
