/*
 * End-to-end tests that sign a customer in through a Harness and drive the app's view-models and
 * pages the way a finger would, against an in-memory server whose Data each test seeds, changes
 * and then inspects. The booking flow is reached through private helpers that build on one
 * another: Home, then ToWhere, ToWhen and ToSummary, each waiting for its page before handing back
 * that page's view-model. Reads and changes of view-model state go through harness.Run, and each
 * wait names what it awaits. DialogAnswers and ScanAnswers queue answers to dialogs and scanner
 * reads, so any answer must be queued before the tap that needs it.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Melbetra.Components;
using Melbetra.Interfaces;
using Melbetra.ViewModels;
using Melbetra.Views;
using Newtonsoft.Json.Linq;
using Nostromo;
using Xamarin.Forms;
using Xunit;

namespace Melbetra.Tests
{
    /// <summary>
    /// A customer books a ride with its passengers, manages it, pays and uses credit.
    /// </summary>
    public class BookingTests
    {
        /// <summary>
        /// The server's records for this customer are looked up as customer 101 in the tests below.
        /// </summary>
        private const string Mario = "mario.rossi@example.com";
        /// <summary>
        /// A company user; her records are customer 102, the one the company-account tests check.
        /// </summary>
        private const string Giulia = "giulia.bianchi@acme.example";

        /// <summary>
        /// Full booking: a Transfer to Linate priced from the first vehicle, seeded credit taken
        /// off, paid with a newly added Nexi card, then the stored trip and the balance checked on
        /// the server.
        /// </summary>
        [Fact]
        public void ACustomerBooksATransferWithCreditAndACardAndTheTripIsStored()
        {
            using var harness = Harness.SignedIn(Mario);
            // A second Nexi card, 702, added before the payment page loads, so the test can pick
            // it instead of the seeded card.
            harness.Server.Data.NexiCards.Add(new global::Server.NexiCard { ID = 702, IdCliente = 101, IdAzienda = 1, NumeriCartaDiCredito = "************5555", Scadenza = "01/29", Circuito = "mastercard" });
            var when = ToWhen(harness, "Linate");
            // The route comes from the map page's script, which the phone computes from the map's points.
            Assert.Matches(@"^[1-9][0-9.]* Km$", harness.Run(() => when.Distanza));
            // Tomorrow at noon with the first vehicle, which reaches the summary and fixes the
            // base price read just below.
            var summary = ToSummary(harness, when);
            Assert.True(summary.HasCredito);
            Assert.Equal(25m, summary.Credito);
            // The vehicle page is no longer shown, so its view-model is taken from the history;
            // e.g. a base price of 50 gives 55 here, and with the 25 of credit a total of 30.
            decimal price = harness.Run(() => ViewModelOf<BookingSelezioneMezzoPageViewModel>(harness).TipologiaMezzi.First().BasePrice) * 1.1m;
            Assert.Equal(price - 25m, summary.ImportoTotale);

            // The number of passengers is required.
            DialogAnswers.Clear();
            // No passenger count yet: the summary must stay shown and log the required-fields
            // message.
            Press(harness, "ConfermaButtonSaveViaggioText");
            harness.Idle();
            Assert.IsType<BookingConfermaPage>(harness.Run(() => harness.Phone.ShownPage));
            Assert.Contains(DialogAnswers.Log, l => l.Contains(Text("ErrorCampiNonCompilati")));

            harness.Run(() =>
            {
                summary.NumeroPersone = "2";
                summary.NumeroBagagliStiva = "1";
                summary.NumeroBagagliMano = "0";
            });
            Press(harness, "ConfermaButtonSaveViaggioText");
            // With the counts filled, the same button now leads on to the payment methods.
            harness.WaitFor<MetodiDiPagamentoPage>();
            var payment = harness.ViewModel<MetodiDiPagamentoPageViewModel>();
            // The card list loads after the page appears, so card 702 is waited for before it is
            // selected.
            harness.Until(() => payment.PagamentiNexi.Any(c => c.ID == 702), "the customer's second Nexi card");
            harness.Run(() => payment.SelectNexiPayment(702));
            harness.Tap(() => payment.NavigateStep2Command);
            harness.WaitFor<ViaggioConfermatoPage>();

            // Trips seeded on the server have lower IDs, so the one with an ID above 3000 is the
            // trip just booked.
            var trip = harness.Server.Data.Trips.Single(t => t.ID_Cliente == 101 && t.IDViaggio > 3000);
            Assert.Equal((int)BookingMode.Transfer, trip.TD);
            Assert.Contains("Linate", trip.Destinazione);
            Assert.Equal("2", trip.NumeroPersone);
            Assert.Equal("Carta Di Credito", trip.ModalitaPagamento);
            // The amount stored is the total scaled by 100/110; with the example above, 30 becomes
            // 27.27, compared at two decimals.
            Assert.Equal(Math.Round((price - 25m) * 100 / 110, 2), Math.Round(trip.Importo.Value, 2));
            Assert.Contains("\"legs\"", trip.Route);
            // A card payment is linked through a Nexi payment record naming card 702, and the trip
            // is not among those marked as paid.
            Assert.DoesNotContain(trip.IDViaggio, harness.Server.Data.NexiPaidTrips);
            Assert.Equal(702, harness.Server.Data.NexiPayments.Single(n => n.IdViaggio == trip.IDViaggio).IdPagamentoNexi);

            // The credit used is taken off the balance: the next summary offers none.
            Assert.Equal(25m, trip.Credito);
            // The 25 of credit is now spent, so the customer's balance on the server is zero.
            Assert.Equal(0m, harness.Server.Data.Customer(101).Credito);
            harness.Tap(() => harness.ViewModel<ViaggioConfermatoPageViewModel>().ReturnToHomeCommand);
            harness.WaitFor<HomePage>();
            // A fresh booking to the same place reaches a summary that must offer no credit.
            summary = ToSummary(harness, ToWhen(harness, "Linate"));
            harness.Idle();
            Assert.False(summary.HasCredito);
        }

        /// <summary>
        /// A Transfer blocked in the customer's own configuration stops at the question page; with
        /// that cleared and the Milano area gone, the pickup falls outside every served area and
        /// the error page follows.
        /// </summary>
        [Fact]
        public void ABlockedServiceAndAPickupOutsideTheServedAreasStopTheBooking()
        {
            using var harness = Harness.SignedIn(Mario);
            var customer = harness.Server.Data.Customer(101);
            // A configuration entry marking the Transfer service as blocked for this customer
            // only.
            customer.ConfigPersonalizzata.Add(new JObject { ["Nome"] = "Tipo Servizio", ["Valore"] = "Transfer", ["Bloccato"] = true });
            var home = Home(harness);
            harness.Tap(() => home.BookTransferCommand);
            harness.WaitFor<AskPage>();
            Assert.Equal(Text("ServiceNotAllowed"), harness.ViewModel<AskPageViewModel>().Question);
            // The question's single button, answered with the catalog's OK text, leads back home.
            harness.Tap(() => harness.ViewModel<AskPageViewModel>().ButtonCommand, Text("OkButtonText"));

            customer.ConfigPersonalizzata.Clear();
            // Removing the area is what puts the pickup outside the served areas for the next
            // attempt.
            harness.Server.Data.Areas.RemoveAll(a => a.Nome == "Milano");
            harness.WaitFor<HomePage>();
            ToWhere(harness, "Linate");
            harness.WaitFor<OopsPage>();
            Assert.Equal(Text("NotInAreaErrorTitle"), harness.ViewModel<OopsPageViewModel>().TitleFirstLine);
        }

        /// <summary>
        /// Two error pages from the when step: a time sooner than the page allows, then a valid
        /// time with no tariff to price any vehicle.
        /// </summary>
        [Fact]
        public void ADateTooSoonOrNoPricedVehicleLeadsToTheErrorPage()
        {
            using var harness = Harness.SignedIn(Mario);
            var when = ToWhen(harness, "Linate");
            // The page reads 70 here; the time chosen next is only 60 minutes from now, which the
            // app refuses.
            Assert.Equal(70, harness.Run(() => when.Minutes));
            harness.Run(() =>
            {
                when.BookingDate = DateTime.Today;
                when.BookingHour = DateTime.Now.AddMinutes(60).TimeOfDay;
            });
            // Kept to check that going back leaves the refused time in place.
            var chosen = harness.Run(() => when.BookingHour);
            harness.Tap(() => when.NavigateNextCommand);
            harness.WaitFor<OopsPage>();
            Assert.Equal(Text("WrongDataOraTitleText"), harness.ViewModel<OopsPageViewModel>().TitleFirstLine);

            // With no tariffs for company 1, no vehicle can be priced for the next attempt.
            harness.Server.Data.Company(1).Tariffs.Clear();
            harness.Phone.Back();
            harness.WaitFor<BookingWhenPage>();
            // Back on the page, the chosen time stays as it was.
            Assert.Equal(chosen, harness.Run(() => when.BookingHour));
            harness.Run(() =>
            {
                when.BookingDate = DateTime.Today.AddDays(1);
                when.BookingHour = new TimeSpan(12, 0, 0);
            });
            harness.Tap(() => when.NavigateNextCommand);
            // Two error pages in the history, since the first one is still there after going back.
            harness.Until(() => harness.Phone.History.Count(p => p is OopsPage) == 2, "the second error page");
            var shown = harness.Run(() => harness.Phone.History.Select(p => p.GetType()).ToList());
            // After the first error page the vehicle page appears, so the second error came from
            // the vehicle step, not the when step.
            Assert.Contains(typeof(BookingSelezioneMezzoPage), shown.Skip(shown.IndexOf(typeof(OopsPage))));
        }

        /// <summary>
        /// Choosing the vehicle a second time must keep one child seat on the stored trip, not add
        /// the seat again.
        /// </summary>
        [Fact]
        public void AChildSeatIsCountedOnceWhenTheVehicleIsChosenAgain()
        {
            using var harness = Harness.SignedIn(Mario);
            var summary = ToSummary(harness, ToWhen(harness, "Linate"));
            // A seat added to the chosen vehicle from the summary, then the vehicles opened again: one seat.
            harness.Tap(() => summary.EditViaggioCommand, "2");
            harness.WaitFor<BookingSelezioneMezzoPage>();
            var vehicles = harness.ViewModel<BookingSelezioneMezzoPageViewModel>();
            harness.Until(() => vehicles.TipologiaMezzi.Any(m => m.IsSelected), "the chosen vehicle");
            // The seat is added to the vehicle already marked as selected, found inside Run since
            // the list belongs to the page.
            harness.Tap(() => harness.Run(() => vehicles.TipologiaMezzi.Single(m => m.IsSelected).AddChildSeatCommand));
            harness.Tap(() => vehicles.NavigateNextCommand);
            harness.WaitFor<BookingConfermaPage>();
            harness.Tap(() => harness.ViewModel<BookingConfermaViewModel>().EditViaggioCommand, "2");
            harness.WaitFor<BookingSelezioneMezzoPage>();
            vehicles = harness.ViewModel<BookingSelezioneMezzoPageViewModel>();
            // Opened again, the vehicle must come back selected with exactly one seat.
            harness.Until(() => vehicles.TipologiaMezzi.Any(m => m.IsSelected && m.ChildSeats == 1), "the vehicle with its seat");
            harness.Tap(() => vehicles.NavigateNextCommand);
            harness.WaitFor<BookingConfermaPage>();
            // The trip kept on the phone through the persistence service, not the server, holds
            // the seat count.
            Assert.Equal(1, Container.Default.Resolve<IViaggioPersistence>().GetStoredViaggio().NumSeggiolini);
        }

        /// <summary>
        /// The passenger list reached from the where step: a new passenger is validated and stored,
        /// a seeded one deleted after confirmation, and the new one tapped to become the trip's
        /// passenger.
        /// </summary>
        [Fact]
        public void APassengerIsAddedDeletedAndChosenForTheTrip()
        {
            using var harness = Harness.SignedIn(Mario);
            var home = Home(harness);
            harness.Tap(() => home.BookTransferCommand);
            harness.WaitFor<BookingWherePage>();
            var where = harness.ViewModel<BookingWherePageViewModel>();
            harness.Tap(() => where.ListaPasseggeriCommand);
            harness.WaitFor<ListaPasseggeriPage>();
            var list = harness.ViewModel<ListaPasseggeriPageViewModel>();
            // The customer has two passengers seeded; the list can be null until it loads.
            harness.Until(() => list.ListaPasseggeriCells?.Count == 2, "the customer's passengers");

            harness.Tap(() => list.AddPasseggero);
            harness.WaitFor<PasseggeroDetailPage>();
            var detail = harness.ViewModel<PasseggeroDetailPageViewModel>();
            // With every field empty the next command cannot run.
            Assert.False(harness.Run(() => detail.NavigateNextCommand.CanExecute(null)));
            harness.Run(() =>
            {
                detail.Name = "Luisa";
                detail.Surname = "Bianchi";
                detail.PhoneNumber = "340 1234567";
                detail.SelectedCountry = detail.Countries.First(c => c.code == "IT");
                detail.Email = "luisa@";
            });
            harness.Tap(() => detail.NavigateNextCommand);
            harness.Idle();
            // The incomplete address "luisa@" keeps the page open with the email error from the
            // catalog.
            Assert.Equal(Text("UserRegistrationErrorTextEmail"), detail.ErrorMessage);
            harness.Run(() => detail.Email = "luisa@example.com");
            harness.Tap(() => detail.NavigateNextCommand);
            harness.WaitFor<ListaPasseggeriPage>();
            harness.Until(() => list.ListaPasseggeriCells.Count == 3, "the new passenger in the list");
            var luisa = harness.Server.Data.Passengers.Single(p => p.Passeggero == "Luisa Bianchi");
            Assert.Equal(101, luisa.ID_Cliente);
            // The number is stored with the chosen country's prefix and no spaces: "340 1234567"
            // with Italy gives "+393401234567".
            Assert.Equal("+393401234567", luisa.Cellulare);

            // Queued before the tap so the delete confirmation is answered with OK.
            DialogAnswers.Enqueue("ok");
            harness.Tap(() => harness.Run(() => list.ListaPasseggeriCells.First(c => c.Passeggero == "Elena Rossi").DeletePasseggero));
            harness.Until(() => list.ListaPasseggeriCells.Count == 2, "the list without the deleted passenger");
            // Deleting only marks the server's record as removed; the record itself stays.
            Assert.True(harness.Server.Data.Passengers.Single(p => p.Passeggero == "Elena Rossi").Eliminato);

            // The list row is found by the new passenger's ID, and tapping it returns to the where
            // step with that passenger chosen.
            harness.Run(() => harness.Phone.ShownPage.FindByName<ListView>("listmetodi").NotifyRowTapped(list.ListaPasseggeriCells.FindIndex(c => c.IDPasseggero == luisa.IDPasseggero), null));
            harness.WaitFor<BookingWherePage>();
            Assert.Equal("Luisa Bianchi", where.CurrentPasseggero);
        }

        /// <summary>
        /// Editing an own future trip: a new date from the summary's date field, leaving unsaved
        /// refused, saving confirmed and checked on the server, then the trip cancelled.
        /// </summary>
        [Fact]
        public void ACustomerEditsHisBookingAskedBeforeLeavingUnsavedAndDeletesIt()
        {
            using var harness = Harness.SignedIn(Mario);
            var summary = OpenOwnTrip(harness, 1003);
            // Trip 1003 is far enough ahead to be editable.
            Assert.True(summary.EditableItems.EditMode);

            // The date field of the summary opens the when step.
            TapDateField(harness);
            harness.WaitFor<BookingWhenPage>();
            var when = harness.ViewModel<BookingWhenPageViewModel>();
            var date = DateTime.Today.AddDays(4);
            harness.Run(() =>
            {
                when.BookingDate = date;
                when.BookingHour = new TimeSpan(10, 0, 0);
            });
            harness.Tap(() => when.NavigateNextCommand);
            harness.WaitFor<BookingConfermaPage>();
            // The save button appears only once the trip differs from what is stored.
            Assert.True(summary.IsSaveButtonVisible);

            // Answering cancel to the leave prompt must keep the very same summary view-model
            // shown.
            DialogAnswers.Enqueue("cancel");
            harness.Tap(() => summary.BackCommand);
            harness.Idle();
            Assert.Same(summary, harness.ViewModel<BookingConfermaViewModel>());

            DialogAnswers.Clear();
            // Saving asks again on a question page; the Yes answer sends the change.
            Press(harness, "ButtonSalvaText");
            harness.WaitFor<AskPage>();
            harness.Tap(() => harness.ViewModel<AskPageViewModel>().ButtonCommand, Text("YesLabel"));
            harness.Until(() => DialogAnswers.Log.Any(l => l.Contains(Text("ViaggioUpdated"))), "the trip updated");
            // The new day at 10:00 is what the server now holds.
            Assert.Equal(date.AddHours(10), harness.Server.Data.Trip(1003).Data);

            DialogAnswers.Enqueue("ok");
            // The delete confirmation is answered with the OK queued just above, and the server
            // marks the trip as cancelled rather than removing it.
            harness.Tap(() => summary.DeleteViaggioCommand);
            harness.WaitFor<ViaggioEliminatoPage>();
            Assert.True(harness.Server.Data.Trip(1003).Annullato);
        }

        /// <summary>
        /// Two limits on editing: a trip half an hour away opens read-only, and moving a trip to
        /// 100 minutes from now passes the when step but the save is refused with the server's date
        /// unchanged.
        /// </summary>
        [Fact]
        public void ABookingIsNotEditableNearItsTimeAndAnEditTooCloseIsRefused()
        {
            using var harness = Harness.SignedIn(Mario);
            var trip = harness.Server.Data.Trip(1003);
            DateTime planned = trip.Data;
            // Moved close so the summary opens with editing off; the planned time is kept to put
            // back afterwards.
            trip.Data = DateTime.Now.AddMinutes(30);
            var summary = OpenOwnTrip(harness, 1003);
            Assert.False(summary.EditableItems.EditMode);
            TapDateField(harness);
            harness.Idle();
            // Off edit mode the date field does nothing and the summary stays shown.
            Assert.IsType<BookingConfermaPage>(harness.Run(() => harness.Phone.ShownPage));

            trip.Data = planned;
            harness.Tap(() => summary.BackCommand);
            // Back from the summary the trip history is shown, so OpenOwnTrip skips the menu.
            harness.WaitFor<StoricoViaggiPage>();
            summary = OpenOwnTrip(harness, 1003);
            TapDateField(harness);
            harness.WaitFor<BookingWhenPage>();
            var when = harness.ViewModel<BookingWhenPageViewModel>();
            var tooClose = DateTime.Now.AddMinutes(100);
            harness.Run(() =>
            {
                when.BookingDate = tooClose.Date;
                when.BookingHour = tooClose.TimeOfDay;
            });
            harness.Tap(() => when.NavigateNextCommand);
            // The when step accepts the near time and returns to the summary.
            harness.WaitFor<BookingConfermaPage>();
            harness.Run(() => summary.NumeroBagagliStiva = summary.NumeroBagagliMano = "0");
            Press(harness, "ButtonSalvaText");
            harness.WaitFor<OopsPage>();
            // The refused save leaves the trip at its planned time.
            Assert.Equal(planned, harness.Server.Data.Trip(1003).Data);
        }

        /// <summary>
        /// Cards from the menu: a number the server refuses, an expired date that disables the
        /// command, a card stored with its last four digits, and the seeded card deleted after
        /// confirmation.
        /// </summary>
        [Fact]
        public void ACustomerAddsAndDeletesCardsFromThePaymentsMenu()
        {
            using var harness = Harness.SignedIn(Mario);
            OpenMenu(harness, Models.MenuItem.Pagamento);
            harness.WaitFor<MetodiDiPagamentoPage>();
            var methods = harness.ViewModel<MetodiDiPagamentoPageViewModel>();
            // One Nexi card and three payment methods are seeded for this customer.
            harness.Until(() => methods.PagamentiNexi.Count == 1 && methods.MetodiDiPagamento.Count == 3, "the card and the methods");
            // Opened from the menu there is no trip to pay, so the page offers closing but no next
            // step.
            Assert.True(methods.ShowCloseIcon);
            Assert.False(methods.CanAdvanceToNextStep);

            harness.Tap(() => methods.AddCard);
            harness.WaitFor<PaymentPage>();
            var card = harness.ViewModel<PaymentPageViewModel>();
            harness.Run(() =>
            {
                card.Intestatario = "Mario Rossi";
                card.Numero = "4111 1111 1111 1112";
                card.Ccv = "123";
                card.Scadenza = "11 / 29";
            });
            harness.Tap(() => card.NavigateNextCommand);
            // The message shown is the server's own sentence, not one from the catalog.
            harness.Until(() => card.ErrorMessage == "The card number is not valid", "the server's sentence");
            harness.Run(() =>
            {
                card.Numero = "4111 1111 1111 1111";
                // An expiry in the past; the command is checked after the page has settled.
                card.Scadenza = "01 / 20";
            });
            harness.Idle();
            Assert.False(harness.Run(() => card.NavigateNextCommand.CanExecute(null)));
            harness.Run(() => card.Scadenza = "11 / 29");
            harness.Tap(() => card.NavigateNextCommand);
            harness.WaitFor<MetodiDiPagamentoPage>();
            harness.Until(() => methods.PagamentiNexi.Count == 2, "the stored card in the list");
            // The customer record keeps only the last four digits of the stored number.
            Assert.Equal("1111", harness.Server.Data.Customer(101).CcNumbers);

            DialogAnswers.Enqueue("ok");
            // The card deleted is the seeded one, 701, leaving only the card just added.
            harness.Tap(() => harness.Run(() => methods.PagamentiNexi.Single(c => c.ID == 701).DeleteCard));
            harness.Until(() => methods.PagamentiNexi.Count == 1, "the list without the Nexi card");
            Assert.DoesNotContain(harness.Server.Data.NexiCards, c => c.ID == 701);
        }

        /// <summary>
        /// A company user's cost centre and job code appear only with a method billed to the
        /// company, and both reach the stored trip.
        /// </summary>
        [Fact]
        public void ACompanyUserPaysOnTheCompanyAccountWithCostCentreAndJobCode()
        {
            using var harness = Harness.SignedIn(Giulia);
            var summary = ToSummary(harness, ToWhen(harness, "Linate"));
            harness.Run(() =>
            {
                summary.NumeroPersone = "1";
                summary.NumeroBagagliStiva = summary.NumeroBagagliMano = "0";
            });
            Press(harness, "ConfermaButtonSaveViaggioText");
            harness.WaitFor<MetodiDiPagamentoPage>();
            var methods = harness.ViewModel<MetodiDiPagamentoPageViewModel>();
            // The payment page shows company fields once the two cost centres have loaded.
            harness.Until(() => methods.CentriDiCosto.Count == 2, "the cost centres");
            Assert.True(methods.IsUtenteAziendale);

            // Cost centre and job code go with a method billed to the company, not with one paid directly.
            harness.Run(() => methods.SelectPaymentMethod(methods.MetodiDiPagamento.Single(m => m.Description == "Carta Di Credito")));
            Assert.False(methods.ShowCDC || methods.ShowCommessa);
            harness.Run(() => methods.SelectPaymentMethod(methods.MetodiDiPagamento.Single(m => m.Description == "Conto aziendale")));
            Assert.True(methods.ShowCDC && methods.ShowCommessa);
            harness.Run(() =>
            {
                methods.CentroDiCosto = "CDC-SALES";
                methods.CodiceCommessa = "COM-2025-02";
            });
            harness.Tap(() => methods.NavigateStep2Command);
            harness.WaitFor<ViaggioConfermatoPage>();

            // As in the first test, the new trip is the one above 3000, here for customer 102.
            var trip = harness.Server.Data.Trips.Single(t => t.ID_Cliente == 102 && t.IDViaggio > 3000);
            Assert.Equal("Conto aziendale", trip.ModalitaPagamento);
            Assert.Equal("CDC-SALES", trip.cdc);
            Assert.Equal("COM-2025-02", trip.Commessa);
        }

        /// <summary>
        /// A company user with no payment methods is offered a request for them, which the server
        /// records once sent.
        /// </summary>
        [Fact]
        public void ACompanyUserWithNoCompanyMethodAsksForThem()
        {
            using var harness = Harness.SignedIn(Giulia);
            harness.Server.Data.Customer(102).PaymentMethods.Clear();
            OpenMenu(harness, Models.MenuItem.Pagamento);
            harness.WaitFor<MetodiDiPagamentoPage>();
            var methods = harness.ViewModel<MetodiDiPagamentoPageViewModel>();
            Assert.True(methods.RequestOtherPaymentOptionsVisible);
            harness.Tap(() => methods.AskForAccessPaymentMethodCommand);
            // The request can be made once; after it the command is no longer offered.
            harness.Until(() => !methods.CanRequestToAccessPaymentMethod, "the request sent");
            Assert.Contains(harness.Server.Data.AssociationRequests, r => r.IdCliente == 102 && r.Kind == "pagamenti");
        }

        /// <summary>
        /// A voucher read by the scanner adds 10 to the seeded 25 of credit, and the credit page
        /// from the menu then shows the balance of 35 without the input.
        /// </summary>
        [Fact]
        public void AScannedVoucherAddsCreditShownFromTheMenu()
        {
            using var harness = Harness.SignedIn(Mario);
            var scan = OpenScanner(harness);
            // Queued before the tap, so the scanner reads this code instead of cancelling.
            ZXing.Mobile.ScanAnswers.Enqueue("WELCOME10");
            harness.Tap(() => scan.ButtonCommand);
            harness.Until(() => scan.Importo == 10m, "the voucher's credit");
            Assert.Equal(35m, harness.Server.Data.Customer(101).Credito);
            // The same button, after the credit is shown, returns home.
            harness.Tap(() => scan.ButtonCommand);
            harness.WaitFor<HomePage>();

            OpenMenu(harness, Models.MenuItem.Credito);
            harness.WaitFor<ScanQRInfoPage>();
            var balance = harness.ViewModel<ScanQRInfoViewModel>();
            harness.Until(() => balance.BoldText?.Contains("35") == true, "the balance");
            Assert.False(balance.ShowInput);
        }

        /// <summary>
        /// A code the server does not know and one already used are each refused with their own
        /// message, and the balance stays at 25.
        /// </summary>
        [Fact]
        public void AnUnknownOrUsedVoucherIsRefused()
        {
            using var harness = Harness.SignedIn(Mario);
            // Each pair is a scanned code and the catalog key of the message expected for it.
            foreach (var (code, text) in new[] { ("NOPE99", "VoucherNotFoundBoldText"), ("SUMMER25", "VoucherAlreadyUsedBoldText") })
            {
                var scan = OpenScanner(harness);
                ZXing.Mobile.ScanAnswers.Enqueue(code);
                harness.Tap(() => scan.ButtonCommand);
                harness.Until(() => scan.BoldText == Text(text), $"{code} refused");
                harness.Tap(() => scan.ButtonCommand);
                harness.WaitFor<HomePage>();
            }
            Assert.Equal(25m, harness.Server.Data.Customer(101).Credito);
        }

        /// <summary>
        /// Texts come from the app's catalog, so the checks compare with the strings the app itself
        /// shows.
        /// </summary>
        private static string Text(string key) => Container.Default.Resolve<IAppCatalog>().GetValue(key);

        /// <summary>
        /// The last page in the history bound to a T, used when that page is no longer the shown
        /// one.
        /// </summary>
        private static T ViewModelOf<T>(Harness harness) where T : class =>
            harness.Phone.History.Select(p => p.BindingContext).OfType<T>().Last();

        /// <summary>
        /// Waits for the home page and its tiles; the Transfer tile must be there before its
        /// command is tapped.
        /// </summary>
        private static HomePageViewModel Home(Harness harness)
        {
            harness.WaitFor<HomePage>();
            var home = harness.ViewModel<HomePageViewModel>();
            harness.Until(() => home.Features?.Any(f => f.Type == "Transfer") == true, "the home tiles");
            return home;
        }

        /// <summary>
        /// Taps the row of the home's menu list at the section's position among the menu items.
        /// </summary>
        private static void OpenMenu(Harness harness, Models.MenuItem section)
        {
            var home = Home(harness);
            harness.Run(() => harness.Phone.ShownPage.FindByName<ListView>("menu").NotifyRowTapped(home.MenuItems.FindIndex(m => m.Section == section), null));
        }

        /// <summary>From the home's Transfer tile, the phone's position as pickup and the first place found as drop-off.</summary>
        private static void ToWhere(Harness harness, string arrival)
        {
            // The pickup is filled from the phone's position before the arrival is typed, so it is
            // waited for first.
            var home = Home(harness);
            harness.Tap(() => home.BookTransferCommand);
            harness.WaitFor<BookingWherePage>();
            var where = harness.ViewModel<BookingWherePageViewModel>();
            harness.Until(() => !string.IsNullOrEmpty(where.FirstEntry.Text), "the pickup from the phone's position");
            harness.Tap(() => where.ArrivalAddressEntryFocusedCommand);
            // Focus comes first, then the typed text sends the search whose places appear as
            // suggestions.
            harness.Tap(() => where.ArrivalAddressEntryTextChangedCommand, arrival);
            harness.Until(() => where.Suggestions.Any(), "the places found");
            harness.Tap(() => where.ArrivalAddressSuggestionsItemTappedCommand, harness.Run(() => where.Suggestions.First()));
        }

        /// <summary>
        /// Continues from ToWhere to the when step, waiting for the route's distance to be
        /// computed.
        /// </summary>
        private static BookingWhenPageViewModel ToWhen(Harness harness, string arrival)
        {
            ToWhere(harness, arrival);
            harness.WaitFor<BookingWhenPage>();
            var when = harness.ViewModel<BookingWhenPageViewModel>();
            harness.Until(() => when.Distanza != null, "the route");
            return when;
        }

        /// <summary>Tomorrow at noon, the first vehicle, then the summary.</summary>
        private static BookingConfermaViewModel ToSummary(Harness harness, BookingWhenPageViewModel when)
        {
            // Noon tomorrow is far enough ahead for every test that uses it.
            harness.Run(() =>
            {
                when.BookingDate = DateTime.Today.AddDays(1);
                when.BookingHour = new TimeSpan(12, 0, 0);
            });
            harness.Tap(() => when.NavigateNextCommand);
            harness.WaitFor<BookingSelezioneMezzoPage>();
            var vehicles = harness.ViewModel<BookingSelezioneMezzoPageViewModel>();
            harness.Until(() => vehicles.TipologiaMezzi.Any(), "the priced vehicles");
            harness.Tap(() => vehicles.SelectMezzoCommand, harness.Run(() => vehicles.TipologiaMezzi.First()));
            harness.Tap(() => vehicles.NavigateNextCommand);
            harness.WaitFor<BookingConfermaPage>();
            return harness.ViewModel<BookingConfermaViewModel>();
        }

        /// <summary>
        /// Opens one of the customer's pending trips from the history, reusing the history when it
        /// is already shown.
        /// </summary>
        private static BookingConfermaViewModel OpenOwnTrip(Harness harness, int id)
        {
            if (!(harness.Run(() => harness.Phone.ShownPage) is StoricoViaggiPage))
            {
                OpenMenu(harness, Models.MenuItem.StoricoViaggi);
                harness.WaitFor<StoricoViaggiPage>();
            }
            var history = harness.ViewModel<StoricoViaggiPageViewModel>();
            harness.Until(() => history.ViaggiNonConclusi?.Any(v => v.Id == id) == true, "the trip in the history");
            harness.Run(() =>
            {
                // The history holds more than one list; the one bound to the pending trips is the
                // one tapped.
                var list = harness.Phone.ShownPage.Descendants().OfType<ListView>().Single(l => l.ItemsSource == history.ViaggiNonConclusi);
                list.NotifyRowTapped(history.ViaggiNonConclusi.FindIndex(v => v.Id == id), null);
            });
            harness.WaitFor<BookingConfermaPage>();
            return harness.ViewModel<BookingConfermaViewModel>();
        }

        /// <summary>A tap on the shown page's visible button with that text.</summary>
        private static void Press(Harness harness, string textKey)
        {
            harness.Run(() =>
            {
                // Exactly one visible button may carry the text, or Single throws; hidden buttons
                // with the same text are skipped.
                var button = harness.Phone.ShownPage.Descendants().OfType<Button>().Single(b => b.Text == Text(textKey) && IsShown(b));
                button.SendClicked();
            });
        }

        /// <summary>
        /// An element counts as hidden when it or any parent is an invisible visual element.
        /// </summary>
        private static bool IsShown(Element element)
        {
            for (; element != null; element = element.Parent)
            {
                if (element is VisualElement view && !view.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>A tap on the summary's date and time, as the finger gives it.</summary>
        private static void TapDateField(Harness harness)
        {
            harness.Run(() =>
            {
                // The first date and time field of the summary, tapped through its one tap
                // recognizer.
                var field = harness.Phone.ShownPage.Descendants().OfType<ConfermaDateTimeField>().First();
                field.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(field);
            });
        }

        /// <summary>
        /// The home's floating button opens the voucher scanner page.
        /// </summary>
        private static ScanQRInfoViewModel OpenScanner(Harness harness)
        {
            var home = Home(harness);
            harness.Tap(() => home.TapFabCommand);
            harness.WaitFor<ScanQRInfoPage>();
            return harness.ViewModel<ScanQRInfoViewModel>();
        }
    }
}
