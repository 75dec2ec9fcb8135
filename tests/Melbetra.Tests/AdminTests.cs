/*
 * Drives the app's admin flows end to end through a test harness: each test signs in, waits for
 * pages, taps commands or raises view handlers, and then checks both the view-models and the trips
 * stored on the server. UI reads and changes go through harness.Run, and conditions that settle
 * later are polled with harness.Until rather than asserted at once. The helpers at the end build
 * on one another: Board waits for the loaded home board, Open switches to the right tab before
 * raising a row tap, Touch, Press and Choose act as a finger would, and Stored and Change read or
 * edit server trips under the data's Sync lock. BookTransfer walks the whole booking wizard and
 * serves two tests. The tests rely on seeded trip ids (1003, 1005, 1006, 1008, 1009, 1011, 2001,
 * 2002) and customers 100 to 102, and dialog answers must be queued before the tap that shows the
 * dialog.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Melbetra.Components;
using Melbetra.Models;
using Melbetra.ViewModels;
using Melbetra.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;

namespace Melbetra.Tests
{
    /// <summary>A company admin's jobs: the trip board, new trips for a customer, pending and past trips, driver assignment.</summary>
    public class AdminTests
    {
        /// <summary>
        /// The account every test signs in with, except the shared-trip test, which uses the
        /// sharing company's admin.
        /// </summary>
        private const string Admin = "anna.neri@limo.example";

        [Fact]
        public void TheBoardGroupsTheTripsByDayAndOpensOneInAdminMode()
        {
            // Declared with using, so the harness is disposed when the test ends, even when an
            // assertion fails.
            using var harness = Harness.SignedIn(Admin);
            var home = harness.WaitFor<HomePage>();
            var vm = harness.ViewModel<HomePageViewModel>();
            Assert.True(vm.IsAdmin);
            // The board fills in after the page appears, so its count is polled rather than
            // asserted straight away.
            harness.Until(() => vm.ViaggiNonConclusiAdmin.Count > 0, "the board");

            // The received trip waits on the to-accept tab, which opens first.
            var board = harness.Run(() => home.Descendants().OfType<AdminViaggiListView>().Single());
            Assert.True(vm.ViaggiDaAccettareSelected);
            // In the seeded data only trip 1009 waits to be accepted, so the to-accept list holds
            // exactly that one id.
            Assert.Equal(new[] { 1009 }, harness.Run(() => board.FindByName<SfListView>("adminListDaAccettare").ItemsSource.Cast<AdminViaggioModel>().Select(v => v.Id)));

            // All trips, grouped by day, the days in order.
            harness.Tap(() => vm.ViaggiTuttiDaAccettareCommand);
            var all = harness.Run(() => board.FindByName<SfListView>("adminList"));
            // Each group must hold trips of one date only: Single throws if a group mixes two
            // days, so this line checks the grouping as well as collecting one date per group.
            var days = harness.Run(() => all.DataSource.Groups.Select(g => g.Items.Cast<AdminViaggioModel>().Select(v => v.ComparerDate.Date).Distinct().Single()).ToList());
            Assert.Equal(days.OrderBy(d => d), days);
            // As many groups as distinct dates on the board, so no day is split across two groups.
            Assert.Equal(vm.ViaggiNonConclusiAdmin.Select(v => v.ComparerDate.Date).Distinct().Count(), days.Count);

            // The tap is raised on the all-trips list with the view-model's own row for trip 1006.
            harness.Run(() => all.RaiseItemTapped(vm.ViaggiNonConclusiAdmin.Single(v => v.Id == 1006)));
            harness.WaitFor<BookingConfermaPage>();
            var trip = harness.ViewModel<BookingConfermaViewModel>();
            Assert.True(trip.AdminMode);
            // The booking code shown on the summary is the stored trip's progressive number.
            Assert.Equal(Stored(harness, 1006).NumeroProgressivo, trip.CodicePrenotazione);
            // The stored 60 without VAT shows as 66 with it.
            Assert.Equal("€ 66.00", trip.Importo);
            // The taxable amount is shown without VAT and with two decimals.
            Assert.Equal("60.00", trip.Imponibile);
        }

        [Fact]
        public void TheBoardWarnsOfSharedTripsStartingWithinFourHoursAndOfOverdueTrips()
        {
            using var harness = Harness.SignedIn(Admin);
            harness.WaitFor<HomePage>();
            var vm = harness.ViewModel<HomePageViewModel>();
            // Toast texts come from the app's catalog, so the assertions follow its wording rather
            // than a literal.
            string soon = harness.Run(() => Catalog("WarningViaggiInScadenzaToastMessage"));
            string overdue = harness.Run(() => Catalog("WarningViaggiNonChiusiToastMessage"));

            void Refresh()
            {
                // The log is cleared before each refresh, so the checks below see only the toasts
                // raised by that refresh.
                DialogAnswers.Clear();
                harness.Tap(() => vm.RefreshAdminViaggiCommand);
                // Idle lets the refresh finish before the log is read.
                harness.Idle();
            }

            // The shared trip 1008, not yet bought, starts a day and two hours from now.
            Change(harness, 1008, t => t.Data = DateTime.Now.AddDays(1).AddHours(2));
            // Twenty-six hours ahead is outside the four-hour window, and the seeded trips raise
            // no overdue warning either, so neither toast appears.
            Refresh();
            Assert.DoesNotContain($"[toast] {soon}", DialogAnswers.Log);
            Assert.DoesNotContain($"[toast] {overdue}", DialogAnswers.Log);

            // Two hours ahead falls inside the four-hour window.
            Change(harness, 1008, t => t.Data = DateTime.Now.AddHours(2));
            // Trip 1005, set two days in the past and not closed, makes the overdue warning
            // appear.
            Change(harness, 1005, t => t.Data = DateTime.Now.AddDays(-2));
            Refresh();
            Assert.Contains($"[toast] {soon}", DialogAnswers.Log);
            Assert.Contains($"[toast] {overdue}", DialogAnswers.Log);
        }

        [Fact]
        public void AnAdminBooksATripForASubCustomer()
        {
            using var harness = Harness.SignedIn(Admin);
            var home = Board(harness);
            harness.Tap(() => home.NuovoViaggioAdminCommand);
            harness.WaitFor<BookingSelezioneClientePage>();
            var customer = harness.ViewModel<BookingSelezioneClientePageViewModel>();
            harness.Until(() => customer.IsSearchActive, "the customers");
            // This handler opens the customer search list; choosing key 102 picks a sub-customer.
            Touch(harness, "TapGestureRecognizer_Tapped_1");
            Choose(harness, "102");
            harness.WaitFor<BookingSelezioneClientePage>();
            // Another customer chosen after a sub-customer leaves no sub-customer chosen.
            Touch(harness, "TapGestureRecognizer_Tapped_1");
            Choose(harness, "101");
            harness.WaitFor<BookingSelezioneClientePage>();
            // After choosing customer 101, the earlier sub-customer is cleared.
            Assert.Equal(101, customer.SelectedCliente.IdCliente);
            Assert.Null(customer.SelectedAssociato);
            Touch(harness, "TapGestureRecognizer_Tapped_1");
            Choose(harness, "102");
            harness.WaitFor<BookingSelezioneClientePage>();
            // Choosing sub-customer 102 sets the customer to 100 and the sub-customer to 102, the
            // id the trip is saved under below.
            Assert.Equal(100, customer.SelectedCliente.IdCliente);
            Assert.Equal(102, customer.SelectedAssociato.IdCliente);
            harness.Tap(() => customer.NavigateNextCommand);

            DateTime tomorrow = BookTransfer(harness);
            // Seeded trips have ids below 3000, so the only trip above that is the one just saved.
            var saved = harness.Run(() => harness.Server.Data.Trips.Single(t => t.IDViaggio > 3000));
            Assert.Equal(102, saved.ID_Cliente);
            Assert.Equal(1, saved.ID_Azienda);
            // BookTransfer books tomorrow at 10:00, which comes back here as the day plus ten
            // hours.
            Assert.Equal(tomorrow.AddHours(10), saved.Data);
            Assert.Contains("Linate", saved.Destinazione);
            Assert.Equal("s.png", saved.Categoria);
            Assert.Equal("Conto aziendale", saved.ModalitaPagamento);
            // Trips booked through the admin flow carry "app_admin" as their source in the extra
            // data.
            Assert.Equal("app_admin", saved.Extra["Source"].ToString());

            // Its summary opens from the confirmation, in admin mode.
            harness.Tap(() => harness.ViewModel<ViaggioConfermatoPageViewModel>().ReturnToHomeCommand);
            harness.WaitFor<BookingConfermaPage>();
            Assert.True(harness.ViewModel<BookingConfermaViewModel>().AdminMode);
            Assert.Equal(saved.NumeroProgressivo, harness.ViewModel<BookingConfermaViewModel>().CodicePrenotazione);
        }

        [Fact]
        public void ANewTripNeedsACustomerAndACertifiedCompany()
        {
            using var harness = Harness.SignedIn(Admin);
            var home = Board(harness);
            harness.Tap(() => home.NuovoViaggioAdminCommand);
            harness.WaitFor<BookingSelezioneClientePage>();
            var customer = harness.ViewModel<BookingSelezioneClientePageViewModel>();

            // No customer picked, or a new one with a name only: no way on.
            Assert.False(harness.Run(() => customer.NavigateNextCommand.CanExecute(null)));
            harness.Run(() => customer.RagioneSocialeCliente = "Studio Ferri");
            harness.Idle();
            // A name alone is not enough to save a new customer.
            Assert.False(harness.Run(() => customer.SalvaClienteEProseguiCommand.CanExecute(null)));
            harness.Run(() => customer.TelefonoCliente = "+393401234999");
            // The save command becomes available only after the phone number is in, so its
            // CanExecute is polled.
            harness.Until(() => customer.SalvaClienteEProseguiCommand.CanExecute(null), "the new customer's save");
            harness.Tap(() => customer.SalvaClienteEProseguiCommand);

            harness.WaitFor<BookingSelezioneServizioPage>();
            var created = harness.Run(() => harness.Server.Data.Customers.Single(c => c.RagioneSociale == "Studio Ferri"));
            // The new customer is created under the admin's company, id 1.
            Assert.Equal(1, created.ID_Azienda);
            Assert.Equal("Studio Ferri", harness.ViewModel<BookingSelezioneServizioPageViewModel>().CurrentPasseggero);
            // The stored draft trip already carries the new customer's id before any trip is
            // booked.
            Assert.Equal(created.IDCliente, harness.Run(() => Nostromo.Container.Default.Resolve<Interfaces.IViaggioPersistence>().GetStoredViaggio().ID_Cliente));
            // With no e-mail, the trip is still booked and stored for the new customer.
            BookTransfer(harness);
            // The day BookTransfer returns is not needed here; only the customer the trip was
            // saved for is checked.
            Assert.Equal(created.IDCliente, harness.Run(() => harness.Server.Data.Trips.Single(t => t.IDViaggio > 3000)).ID_Cliente);

            // A company that is not certified gets the Oops page instead.
            harness.Run(() =>
            {
                // The company is edited inside harness.Run and under the data's Sync lock, as
                // Stored and Change do.
                lock (harness.Server.Data.Sync)
                {
                    harness.Server.Data.Company(1).Certified = false;
                }
            });
            // The app is restarted before trying again, so the new-trip check runs against the
            // changed company.
            harness.Restart();
            home = Board(harness);
            harness.Tap(() => home.NuovoViaggioAdminCommand);
            harness.WaitFor<OopsPage>();
        }

        [Fact]
        public void PastTripsAreFilteredAndMarkedReadyToInvoiceAndInvoiced()
        {
            using var harness = Harness.SignedIn(Admin);
            var home = harness.WaitFor<HomePage>();
            Menu(harness, home, Models.MenuItem.StoricoViaggi);
            harness.WaitFor<StoricoViaggiAdminPage>();
            var history = harness.ViewModel<StoricoViaggiAdminPageViewModel>();
            // Three past trips are seeded; the list loads after the page appears.
            harness.Until(() => history.ViaggiNonConclusi?.Count == 3, "the past trips");

            harness.Tap(() => history.CercaViaggiCommand);
            harness.WaitFor<FiltriViaggiPage>();
            var filters = harness.ViewModel<FiltriViaggiPageViewModel>();
            // The passenger filter "giulia" keeps only trip 1011, and an active filter shows the
            // reset button.
            harness.Run(() => filters.PasseggeroFilter = "giulia");
            harness.Tap(() => filters.FiltraViaggiCommand);
            harness.WaitFor<StoricoViaggiAdminPage>();
            Assert.Equal(new[] { 1011 }, history.ViaggiNonConclusi.Select(v => v.Id));
            Assert.True(history.ShowResetViaggiButton);

            // From yesterday to yesterday: the trip at 19:00 that day is kept.
            harness.Tap(() => history.CercaViaggiCommand);
            harness.WaitFor<FiltriViaggiPage>();
            filters = harness.ViewModel<FiltriViaggiPageViewModel>();
            // Both ends are set to the same day, and each date picker's OK is confirmed before
            // filtering.
            harness.Run(() => filters.DateFrom = filters.DateTo = DateTime.Today.AddDays(-1));
            harness.Tap(() => filters.OnOkFromButtonClickedCommand);
            harness.Tap(() => filters.OnOkToButtonClickedCommand);
            harness.Tap(() => filters.FiltraViaggiCommand);
            harness.WaitFor<StoricoViaggiAdminPage>();
            // The list reloads after returning from the filters, so the result is polled.
            harness.Until(() => history.ViaggiNonConclusi.Select(v => v.Id).SequenceEqual(new[] { 1011 }), "yesterday's trip");

            // The command receives the trip id, as a row tap would pass it.
            harness.Tap(() => history.NavigateToRiepilogoViaggioCommand, 1011);
            harness.WaitFor<BookingConfermaPage>();
            var trip = harness.ViewModel<BookingConfermaViewModel>();
            Assert.True(trip.ShowProntoDaFatturare);
            // Marked ready to invoice first, then invoiced; each is polled on the server because
            // the save finishes later.
            harness.Tap(() => trip.CambiaStatusProntoDaFatturareCommand);
            harness.Until(() => Stored(harness, 1011).ProntoFattura, "ready to invoice");
            harness.Tap(() => trip.CambiaStatusFatturatoCommand);
            harness.Until(() => Stored(harness, 1011).Fatturato, "invoiced");
            // Invoicing leaves the stored amount at 62.
            Assert.Equal(62m, Stored(harness, 1011).Importo);
            // An invoice record lists trip 1011 among its trips.
            Assert.Contains(harness.Run(() => harness.Server.Data.Invoices.ToList()), i => i.Viaggi.Contains(1011));
        }

        [Fact]
        public void TheSummaryInAdminModeSavesAmountsAndPaymentAcceptsChangesAndDeletes()
        {
            using var harness = Harness.SignedIn(Admin);
            var vm = Board(harness);

            // Amounts and payment method of an own trip.
            Open(harness, vm, 1006);
            var trip = harness.ViewModel<BookingConfermaViewModel>();
            // Focusing the payment field opens the search list, and the row described as
            // "Bonifico" is chosen by its key.
            Touch(harness, "Entry_Focused_MetodiDiPagamento");
            Choose(harness, harness.Run(() => harness.ViewModel<SearchListPageViewModel>().ListItemCells.Single(c => c.Description == "Bonifico").Key));
            harness.WaitFor<BookingConfermaPage>();
            Assert.Equal("Bonifico", trip.ModalitaPagamento);
            harness.Run(() => trip.Imponibile = "70.00");
            harness.Tap(() => trip.SaveViaggioAdminCommand);
            harness.WaitFor<ViaggioConfermatoPage>();
            // The 70 entered as the taxable amount is stored as is, without VAT, as the 60 shown
            // as 66 in the first test.
            Assert.Equal(70m, Stored(harness, 1006).Importo);
            Assert.Equal("Bonifico", Stored(harness, 1006).ModalitaPagamento);
            harness.Tap(() => harness.ViewModel<ViaggioConfermatoPageViewModel>().ReturnToHomeCommand);
            // Returning home from the confirmation leads back to this trip's summary, which shows
            // the saved amount.
            harness.WaitFor<BookingConfermaPage>();
            var again = harness.ViewModel<BookingConfermaViewModel>();
            Assert.Equal("70.00", again.Imponibile);

            // Home through the title's icon; the changes to a received trip, accepted.
            harness.Tap(() => again.AnnullaViaggioCommand);
            vm = Board(harness);
            Open(harness, vm, 1009);
            var received = harness.ViewModel<BookingConfermaViewModel>();
            // The received trip is marked as waiting to be accepted.
            Assert.True(received.DaAccettare);
            harness.Tap(() => received.AccettaCommand);
            harness.WaitFor<ConfermaPage>();
            // Accepting clears the shared state both on the received trip 1009 and on the sharing
            // company's trip 2001.
            Assert.Equal((int)StatoConDiviso.Nessuno, Stored(harness, 1009).StatoCondiviso);
            Assert.Equal((int)StatoConDiviso.Nessuno, Stored(harness, 2001).StatoCondiviso);
        }

        [Fact]
        public void AnOwnTripIsDeletedAfterTheConfirm()
        {
            using var harness = Harness.SignedIn(Admin);
            var vm = Board(harness);
            Open(harness, vm, 1005);
            var trip = harness.ViewModel<BookingConfermaViewModel>();
            Assert.True(trip.ShowEliminaViaggioAdmin);

            // A "cancel" answer declines the confirm, and the trip stays as it was.
            DialogAnswers.Enqueue("cancel");
            harness.Tap(() => trip.DeleteViaggioCommand);
            harness.Idle();
            Assert.False(Stored(harness, 1005).Annullato);

            DialogAnswers.Enqueue("ok");
            harness.Tap(() => trip.DeleteViaggioCommand);
            harness.WaitFor<HomePage>();
            var deleted = Stored(harness, 1005);
            // The deletion marks the trip cancelled and frees its driver but keeps its amount of
            // 62.
            Assert.True(deleted.Annullato);
            Assert.Null(deleted.ID_Autista);
            Assert.Equal(62m, deleted.Importo);
        }

        [Fact]
        public void ASharedTripIsTakenBackButNotWhileInProgress()
        {
            // Signs in as the admin of the company that shared trips 2001 and 2002.
            using var harness = Harness.SignedIn("sara.conti@torinocar.example", "TORO");
            var home = harness.WaitFor<HomePage>();
            Menu(harness, home, Models.MenuItem.ViaggiPending);
            harness.WaitFor<AdminViaggiPendingViewPage>();
            var pending = harness.ViewModel<AdminViaggiPendingViewModel>();
            harness.Until(() => pending.ViaggiPending?.Any() == true, "the pending trips");
            Assert.Equal(new[] { 2001, 2002 }, pending.ViaggiPending.Select(v => v.Id).OrderBy(i => i));

            // In progress: not taken back.
            Change(harness, 2001, t => t.InCorso = true);
            harness.Tap(() => pending.NavigateToRiepilogoViaggioCommand, 2001);
            harness.WaitFor<BookingConfermaPage>();
            var trip = harness.ViewModel<BookingConfermaViewModel>();
            Assert.True(trip.Trasferito);
            harness.Tap(() => trip.RiprendiViaggioCommand);
            harness.WaitFor<OopsPage>();
            // Refused while in progress, the trip stays transferred.
            Assert.True(Stored(harness, 2001).Trasferito);

            // The Oops page goes back by itself once the connection is checked.
            Change(harness, 2001, t => t.InCorso = false);
            harness.WaitFor<BookingConfermaPage>();
            harness.Tap(() => trip.BackCommand);
            harness.WaitFor<AdminViaggiPendingViewPage>();
            harness.Tap(() => pending.NavigateToRiepilogoViaggioCommand, 2001);
            // A new summary view-model is waited for, so the old one, still bound to the earlier
            // visit, is not tapped.
            harness.Until(() => harness.Phone.ShownPage?.BindingContext is BookingConfermaViewModel again && again != trip, "the trip again");
            harness.Idle();
            harness.Tap(() => harness.ViewModel<BookingConfermaViewModel>().RiprendiViaggioCommand);
            harness.WaitFor<ConfermaPage>();
            var taken = Stored(harness, 2001);
            // Taken back, the trip is neither transferred nor shared, and the received copy 1009
            // no longer exists on the server.
            Assert.False(taken.Trasferito);
            Assert.False(taken.Condiviso);
            Assert.Null(harness.Run(() => harness.Server.Data.Trip(1009)));
        }

        [Fact]
        public void ADriverAndVehicleAreAssignedWithTheDriverPaymentAllowed()
        {
            using var harness = Harness.SignedIn(Admin);
            var vm = Board(harness);
            Open(harness, vm, 1003);
            var trip = harness.ViewModel<BookingConfermaViewModel>();
            harness.Tap(() => trip.AssegnaAutistaCommand);

            harness.WaitFor<AssegnaAutistaPage>();
            var assign = harness.ViewModel<AssegnaAutistaPageViewModel>();
            // Trip 1003 is paid by card, and the driver payment starts off not allowed.
            harness.Until(() => assign.IsNexiPayment, "the card payment");
            Assert.False(assign.AllowNexiTransaction);
            // The first handler opens the driver list (driver 11), the second the vehicle list
            // (vehicle 201).
            Touch(harness, "TapGestureRecognizer_Tapped");
            Choose(harness, "11");
            harness.WaitFor<AssegnaAutistaPage>();
            Touch(harness, "TapGestureRecognizer_Tapped_1");
            Choose(harness, "201");
            harness.WaitFor<AssegnaAutistaPage>();
            // The buttons show once both a driver and a vehicle are chosen.
            Assert.True(assign.ShowButtons);
            harness.Run(() => assign.AllowNexiTransaction = true);
            // The log is cleared so the toast check below sees only this save.
            DialogAnswers.Clear();
            harness.Tap(() => assign.NavigateNextCommand);

            harness.Until(() => harness.Phone.ShownPage is BookingConfermaPage, "the summary again");
            Assert.Contains($"[toast] {harness.Run(() => Catalog("AssegnazioneViaggioSaved"))}", DialogAnswers.Log);
            var assigned = Stored(harness, 1003);
            Assert.Equal(11, assigned.ID_Autista);
            Assert.Equal(201, assigned.ID_Mezzo);
            Assert.True(assigned.notifica);
            // Assignment leaves the amount at 60 and sets the notification flag.
            Assert.Equal(60m, assigned.Importo);
            // The allowed driver payment is stored on the trip's card payment record.
            Assert.True(harness.Run(() => harness.Server.Data.NexiPayments.Single(n => n.IdViaggio == 1003).AllowDriverTransaction));
        }

        /// <summary>From the service page: a transfer to Linate tomorrow at 10:00 in a Luxury Class car, for two,
        /// on the company account, saved from the billing page to the confirmation. Gives back the day.</summary>
        private static DateTime BookTransfer(Harness harness)
        {
            // DateTime.Today, so the day has no time part and 10:00 is added by the hour picker.
            DateTime tomorrow = DateTime.Today.AddDays(1);
            harness.WaitFor<BookingSelezioneServizioPage>();
            harness.Tap(() => harness.ViewModel<BookingSelezioneServizioPageViewModel>().Features.Single(f => f.Type == "Transfer").Command);
            harness.WaitFor<BookingWherePage>();
            var where = harness.ViewModel<BookingWherePageViewModel>();
            harness.Tap(() => where.ArrivalAddressEntryFocusedCommand);
            // The address text is sent through the text-changed command, and the first suggestion
            // that comes back is tapped.
            harness.Tap(() => where.ArrivalAddressEntryTextChangedCommand, "Linate");
            harness.Until(() => where.Suggestions.Any(), "the suggestions");
            harness.Tap(() => where.ArrivalAddressSuggestionsItemTappedCommand, where.Suggestions.First());

            harness.WaitFor<BookingWhenPage>();
            var when = harness.ViewModel<BookingWhenPageViewModel>();
            // Date and hour are set together inside one Run before moving on.
            harness.Run(() =>
            {
                when.BookingDate = tomorrow;
                when.BookingHour = new TimeSpan(10, 0, 0);
            });
            harness.Tap(() => when.NavigateNextCommand);

            harness.WaitFor<BookingSelezioneMezzoPage>();
            var mezzo = harness.ViewModel<BookingSelezioneMezzoPageViewModel>();
            harness.Until(() => mezzo.TipologiaMezzi?.Any() == true, "the priced vehicles");
            // The vehicle is picked by its image name, the category the saved trip keeps.
            harness.Tap(() => mezzo.SelectMezzoCommand, mezzo.TipologiaMezzi.First(m => m.Image == "s.png"));
            harness.Tap(() => mezzo.NavigateNextCommand);

            harness.WaitFor<BookingConfermaPage>();
            var summary = harness.ViewModel<BookingConfermaViewModel>();
            // The summary in the booking wizard is not in admin mode, even for an admin.
            Assert.False(summary.AdminMode);
            harness.Run(() => summary.NumeroPersone = "2");
            // The button is found by its catalog text, since its label is not a fixed string.
            Press(harness, "ConfermaButtonSaveViaggioText");

            harness.WaitFor<MetodiDiPagamentoPage>();
            var payment = harness.ViewModel<MetodiDiPagamentoPageViewModel>();
            harness.Until(() => payment.MetodiDiPagamento?.Any() == true, "the company's payment methods");
            harness.Tap(() => payment.MetodoDiPagamentoSelezionatoCommand, payment.MetodiDiPagamento.Single(m => m.Description == "Conto aziendale"));
            harness.Tap(() => payment.NavigateStep2Command);

            harness.WaitFor<DettagliFatturazioneAdminPage>();
            var billing = harness.ViewModel<DettagliFatturazioneAdminPageViewModel>();
            // The VAT rate loads after the page appears, and the amount is edited only once it is
            // there.
            harness.Until(() => billing.AliquotaIVA != null, "the VAT rate");
            // A cleared amount is not saved: the error page tells the user, and back on the billing page the save goes on.
            string imponibile = harness.Run(() => billing.Imponibile);
            harness.Run(() => billing.Imponibile = "");
            harness.Tap(() => billing.SalvaViaggioCommand);
            harness.WaitFor<OopsPage>();
            // Going back from the Oops page returns to the billing page with its data.
            harness.Phone.Back();
            harness.WaitFor<DettagliFatturazioneAdminPage>();
            harness.Run(() => billing.Imponibile = imponibile);
            harness.Tap(() => billing.SalvaViaggioCommand);

            harness.WaitFor<ViaggioConfermatoPage>();
            return tomorrow;
        }

        /// <summary>The admin's home once its board is loaded.</summary>
        private static HomePageViewModel Board(Harness harness)
        {
            harness.WaitFor<HomePage>();
            var vm = harness.ViewModel<HomePageViewModel>();
            // The board loads asynchronously, so callers get the view-model only once it has
            // trips.
            harness.Until(() => vm.ViaggiNonConclusiAdmin.Count > 0, "the board");
            return vm;
        }

        /// <summary>Opens a trip of the board (the all-trips tab) as a tap on its row does.</summary>
        private static void Open(Harness harness, HomePageViewModel vm, int id)
        {
            // The to-accept tab must be selected only for trip 1009; the command switches tabs
            // when the current one is wrong. For id 1006 with the to-accept tab on, true equals
            // true and the tab is switched; for 1009 with it off, false equals false and it is
            // switched too.
            if (harness.Run(() => vm.ViaggiDaAccettareSelected) == (id != 1009))
            {
                harness.Tap(() => vm.ViaggiTuttiDaAccettareCommand);
            }
            var board = harness.Run(() => harness.Phone.ShownPage.Descendants().OfType<AdminViaggiListView>().Single());
            string list = id == 1009 ? "adminListDaAccettare" : "adminList";
            // The row is found in the chosen list's own items and its tap is raised on that list.
            harness.Run(() => board.FindByName<SfListView>(list).RaiseItemTapped(board.FindByName<SfListView>(list).ItemsSource.Cast<AdminViaggioModel>().Single(v => v.Id == id)));
            harness.Until(() => harness.Phone.ShownPage?.BindingContext is BookingConfermaViewModel, $"the summary of {id}");
            // Idle lets the summary finish loading before the caller reads it.
            harness.Idle();
        }

        /// <summary>Picks a menu entry as a tap on its row does.</summary>
        private static void Menu(Harness harness, HomePage home, Models.MenuItem section)
        {
            // Setting the menu list's selected item to the entry for the section acts as a tap on
            // that row.
            harness.Run(() => home.FindByName<ListView>("menu").SelectedItem = ((HomePageViewModel)home.BindingContext).MenuItems.Single(m => m.Section == section));
        }

        /// <summary>Raises a tap or focus handler of the shown page, as a finger does.</summary>
        private static void Touch(Harness harness, string handler)
        {
            // The first touchable element of the shown page with that handler name is raised.
            harness.Run(() => global::Phone.Screen.Touchable(harness.Phone.ShownPage).First(t => t.Handler == handler).Raise());
        }

        /// <summary>Presses the shown button with that text, as a finger does.</summary>
        private static void Press(Harness harness, string key)
        {
            // An element counts as shown only if it and every ancestor are visible; a null parent
            // ends the walk. A visible button inside a hidden layout is therefore not shown.
            static bool Shown(Element e) => e == null || ((e as VisualElement)?.IsVisible != false && Shown(e.Parent));
            // Single requires exactly one shown button with that catalog text, so hidden copies of
            // the same button do not interfere.
            harness.Run(() => harness.Phone.ShownPage.Descendants().OfType<Button>().Single(b => b.Text == Catalog(key) && Shown(b)).SendClicked());
        }

        /// <summary>Picks the row with that key on the search list and confirms it.</summary>
        private static void Choose(Harness harness, string key)
        {
            // Waits for the search list, taps the row with that key, then confirms the choice.
            var page = harness.WaitFor<SearchListPage>();
            var search = harness.ViewModel<SearchListPageViewModel>();
            harness.Run(() => page.FindByName<SfListView>("listView").RaiseItemTapped(search.ListItemCells.Single(c => c.Key == key)));
            harness.Tap(() => search.Confirm);
        }

        /// <summary>
        /// Returns the server's own trip object, read under the Sync lock inside Run; pollers call
        /// it again each time to see later changes.
        /// </summary>
        private static global::Server.Trip Stored(Harness harness, int id) => harness.Run(() =>
        {
            lock (harness.Server.Data.Sync)
            {
                return harness.Server.Data.Trips.Single(t => t.IDViaggio == id);
            }
        });

        private static void Change(Harness harness, int id, Action<global::Server.Trip> change)
        {
            // Runs on the calling thread, not through Run, and holds the same Sync lock that
            // Stored takes.
            lock (harness.Server.Data.Sync)
            {
                change(harness.Server.Data.Trips.Single(t => t.IDViaggio == id));
            }
        }

        /// <summary>
        /// Resolves the catalog from the container at each call; the tests call it inside
        /// harness.Run.
        /// </summary>
        private static string Catalog(string key) => Nostromo.Container.Default.Resolve<Interfaces.IAppCatalog>().GetValue(key);
    }
}
