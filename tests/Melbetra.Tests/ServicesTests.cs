/*
 * Signs in from a fresh app and walks the booking flows behind the home tiles, checking prices,
 * the stored current trip and what the simulated server keeps. Each test starts from
 * SignInFromStart, and the helpers below drive view models and on-screen controls through the
 * harness. Tap runs a command, Until waits on a condition described by its text, WaitFor waits for
 * a page type, and Run executes a lambda inside the harness. StoredTrip reads back the trip that
 * the app writes to its persistence service as a flow moves on.
 */
using System;
using System.Linq;
using Melbetra.Components;
using Melbetra.Interfaces;
using Melbetra.ViewModels;
using Melbetra.Views;
using Nostromo;
using Syncfusion.SfAutoComplete.XForms;
using Xamarin.Forms;
using Xunit;

namespace Melbetra.Tests
{
    /// <summary>
    /// The company's extra services on the customer's home: tours, car rental and car pooling.
    /// </summary>
    public class ServicesTests
    {
        /// <summary>
        /// The tour is chosen among Roma's departures, and its start is the first address suggested
        /// for "Colosseo". The trip is checked at the vehicle step, before any car is chosen.
        /// </summary>
        [Fact]
        public void ATourChosenByDepartureCityIsBookedFromItsProvinceAtNoonForItsHours()
        {
            using var harness = SignInFromStart("mario.rossi@example.com");
            BookingWherePageViewModel where = OpenTour(harness, "Roma");
            PickStart(harness, where, "Colosseo");

            harness.WaitFor<BookingWhenPage>();
            var when = harness.ViewModel<BookingWhenPageViewModel>();
            // No date is set here, so the date checked below is the one the page fills in for a
            // tour: a day after today, at 12:00.
            harness.Until(() => when.IsTour, "the tour's date");
            harness.Tap(() => when.NavigateNextCommand);

            harness.WaitFor<BookingSelezioneMezzoPage>();
            var mezzi = harness.ViewModel<BookingSelezioneMezzoPageViewModel>();
            harness.Until(() => mezzi.TipologiaMezzi.Count > 0, "the priced vehicles");
            // Roma Antica lasts five hours; a Business Class car costs 55 an hour.
            Assert.Equal(275m, mezzi.TipologiaMezzi.Single(m => m.Image == "e.png").BasePrice);
            // The app has already stored the trip at this step, so its fields can be read without
            // finishing the booking.
            ViaggiModel trip = StoredTrip();
            Assert.Equal((int)BookingMode.Tour, trip.TD);
            Assert.Equal("Colosseo, Piazza del Colosseo, Roma, RM, Italia", trip.Partenza);
            Assert.Equal(402, trip.ID_Tipo_Servizio);
            Assert.Equal(new TimeSpan(12, 0, 0), trip.Data.TimeOfDay);
            Assert.True(trip.Data.Date > DateTime.Today);
        }

        [Fact]
        public void ATourCannotStartOutsideItsProvince()
        {
            using var harness = SignInFromStart("mario.rossi@example.com");
            BookingWherePageViewModel where = OpenTour(harness, "Roma");
            // The first suggestion for "Scala" lies outside Roma's province, so the flow stops on
            // the error page instead of reaching the date page.
            PickStart(harness, where, "Scala");

            harness.WaitFor<OopsPage>();
            Assert.Equal("Address outside the tour area", harness.ViewModel<OopsPageViewModel>().TitleFirstLine);
        }

        [Fact]
        public void ARentalFromItsTileGoesThroughTheStationsTheDatesAndAVehicleToATripInTheHistory()
        {
            using var harness = SignInFromStart("mario.rossi@example.com");
            var home = harness.ViewModel<HomePageViewModel>();
            // The tile is found by its Type string. Single fails unless the home shows exactly one
            // rental tile.
            harness.Tap(() => home.Features.Single(f => f.Type == "CarRental").Command);
            harness.WaitFor<BookingWherePage>();
            var where = harness.ViewModel<BookingWherePageViewModel>();
            PickStation(harness, where, where.StartCarRentalAddressFocusedCommand, "Stazione di Milano Centrale");
            PickStation(harness, where, where.ArrivalCarRentalAddressFocusedCommand, "Aeroporto di Milano Linate");
            harness.Tap(() => where.NavigateNextCommand);

            DateTime day = DateTime.Today.AddDays(7);
            // StartRental sets the start to 10:00 on the day and returns the view model of the
            // return page that follows.
            var back = StartRental(harness, day);
            // Date and hour are both set inside one Run before Next is tapped.
            harness.Run(() =>
            {
                back.BookingDate = day.AddDays(3);
                back.BookingHour = new TimeSpan(10, 0, 0);
            });
            harness.Tap(() => back.NavigateNextCommand);

            // Three days of a Business Class car at 180 a day.
            Assert.Equal(540m, ChooseBusinessClass(harness));

            harness.WaitFor<BookingConfermaPage>();
            var summary = harness.ViewModel<BookingConfermaViewModel>();
            Assert.True(summary.IsCarRental);
            // With the argument "4", the summary's edit command leads here to the payment methods
            // page.
            harness.Tap(() => summary.EditViaggioCommand, "4");
            harness.WaitFor<MetodiDiPagamentoPage>();
            var payment = harness.ViewModel<MetodiDiPagamentoPageViewModel>();
            harness.Until(() => payment.MetodiDiPagamento?.Any() == true, "the payment methods");
            harness.Tap(() => payment.MetodoDiPagamentoSelezionatoCommand, payment.MetodiDiPagamento.Single(m => m.Description == "Contanti"));
            harness.Tap(() => payment.NavigateStep2Command);

            harness.WaitFor<ViaggioConfermatoPage>();
            // The test expects exactly one server trip with an id above 3000, and takes it to be
            // the booking just made.
            var trip = harness.Run(() => harness.Server.Data.Trips.Single(t => t.IDViaggio > 3000));
            Assert.Equal(((int)BookingMode.CarRental, "Stazione di Milano Centrale", "Aeroporto di Milano Linate"), (trip.TD, trip.Partenza, trip.Destinazione));
            // For example, with the day as D, the start is D at 10:00 and the end is D+3 at 10:00.
            // These are the three days priced above.
            Assert.Equal((day.AddHours(10), day.AddDays(3).AddHours(10)), (trip.Data, trip.dtfine));
            harness.Tap(() => harness.ViewModel<ViaggioConfermatoPageViewModel>().ReturnToHomeCommand);
            harness.WaitFor<HomePage>();
            OpenHistory(harness);
            var history = harness.ViewModel<StoricoViaggiPageViewModel>();
            // The new rental must appear among the trips to come (ViaggiNonConclusi), looked up by
            // its server id.
            harness.Until(() => history.ViaggiNonConclusi?.Any(v => v.Id == trip.IDViaggio) == true, "the rental among the trips to come");
        }

        [Fact]
        public void ARentalReachedFromTheHistoryMovesItsPickUpToAnotherRentalStation()
        {
            using var harness = SignInFromStart("mario.rossi@example.com");
            // OpenRental opens rental 1058 from the history. That rental exists in the simulated
            // server's data before the test runs.
            BookingConfermaViewModel summary = OpenRental(harness);
            Assert.Equal("1800", summary.KmInclusi);
            // The first ConfermaField on the rental form opens the place page for the pick-up.
            TapField<ConfermaField>(harness, 0);

            harness.WaitFor<BookingWherePage>();
            var where = harness.ViewModel<BookingWherePageViewModel>();
            PickStation(harness, where, where.StartCarRentalAddressFocusedCommand, "Aeroporto di Milano Linate");
            // Picking a station also moves Origin to the station's position, here checked by its
            // latitude.
            Assert.Equal(45.4451, where.Origin?.Latitude);
            harness.Tap(() => where.NavigateNextCommand);

            harness.WaitFor<BookingConfermaPage>();
            summary = harness.ViewModel<BookingConfermaViewModel>();
            harness.Until(() => summary.Partenza == "Aeroporto di Milano Linate", "the new pick-up on the summary");
            harness.Tap(() => summary.SaveViaggioCommand);
            // The save is checked on the server's copy of trip 1058, and Until waits until the
            // copy shows the new pick-up.
            harness.Until(() => harness.Server.Data.Trip(1058).Partenza == "Aeroporto di Milano Linate", "the stored rental");
        }

        [Fact]
        public void ARentalsReturnMustComeAfterItsStart()
        {
            using var harness = SignInFromStart("mario.rossi@example.com");
            OpenRental(harness);
            // The second date-time field on the rental form opens the date flow again, starting
            // from the rental's start.
            TapField<ConfermaDateTimeField>(harness, 1);

            DateTime day = DateTime.Today.AddDays(7);
            var back = StartRental(harness, day);
            Assert.Equal("do you return the car?", back.SecondPartTitleText);
            // A return at 9:00 on the start's own day falls one hour before the 10:00 start, so
            // Next must not leave the return page.
            harness.Run(() => back.BookingHour = new TimeSpan(9, 0, 0));
            harness.Run(() => back.BookingDate = day);
            harness.Tap(() => back.NavigateNextCommand);
            // The command is back to executable once its check is done. The same view model still
            // shown proves the page stayed.
            harness.Until(() => back.NavigateNextCommand.CanExecute(null), "the return checked");
            Assert.Same(back, harness.ViewModel<BookingWhenPageViewModel>());

            // Two days later at 9:00 comes after the start and is accepted.
            harness.Run(() => back.BookingDate = day.AddDays(2));
            harness.Tap(() => back.NavigateNextCommand);
            harness.WaitFor<BookingSelezioneMezzoPage>();
            ViaggiModel trip = StoredTrip();
            Assert.Equal(day.AddHours(10), trip.Data);
            Assert.Equal(day.AddDays(2).AddHours(9), trip.DataFine);

            // Saved, the changed rental is priced as the summary showed it: two days at 180, with VAT.
            ChooseBusinessClass(harness);
            harness.WaitFor<BookingConfermaPage>();
            var summary = harness.ViewModel<BookingConfermaViewModel>();
            // Worked: 2 × 180 = 360, and 360 × 1.10 = 396.00.
            Assert.Equal("€ 396.00", summary.Importo);
            harness.Tap(() => summary.SaveViaggioCommand);
            // The server keeps the price without VAT, 360, and Until waits until the save reaches
            // it.
            harness.Until(() => harness.Server.Data.Trip(1058).Importo == 360m, "the rental priced again");
        }

        [Fact]
        public void ASharedRideFilteredByItsStopsIsBookedBetweenTwoStopsAtTheFareOfItsLegs()
        {
            using var harness = SignInFromStart("mario.rossi@example.com");
            var home = harness.ViewModel<HomePageViewModel>();
            harness.Tap(() => home.Features.Single(f => f.Type == "CarPooling").Command);

            harness.WaitFor<CarPoolingPage>();
            var list = harness.ViewModel<CarPoolingViewModel>();
            // Before any filter the list holds two shared rides.
            harness.Until(() => list.ListCarPoolingCell?.Count == 2, "the two shared rides");
            harness.Tap(() => list.OpenFiltersCommand);
            CarPoolingFiltersPage filters = harness.WaitFor<CarPoolingFiltersPage>();
            var filter = harness.ViewModel<CarPoolingFiltersViewModel>();
            // Choose raises each auto-complete's selection change. Going back to the list then
            // applies the filter and leaves one ride.
            Choose(harness, filters, filter.CitiesPartenza, "Bari");
            Choose(harness, filters, filter.CitiesArrivo, "Bologna");
            harness.Phone.Back();

            harness.WaitFor<CarPoolingPage>();
            harness.Until(() => list.ListCarPoolingCell.Count == 1, "the one ride from Bari to Bologna");
            Assert.Equal("CARPOOLING ADRIATICA", list.ListCarPoolingCell[0].Titolo);
            harness.Tap(() => list.ListCarPoolingCell[0].OpenWherePageCommand);

            harness.WaitFor<BookingWherePage>();
            var where = harness.ViewModel<BookingWherePageViewModel>();
            harness.Tap(() => where.StartCarPoolingAddressFocusedCommand);
            // The pick-up choices stop before Bologna, the last stop.
            Assert.Equal(new[] { "Lecce", "Brindisi", "Bari", "Barletta", "Pescara", "Ancona", "Rimini" }, where.TratteCarPooling);
            harness.Tap(() => where.DropDownItemTappedCommand, "Bari");
            harness.Until(() => where.FirstEntry.Text == "Bari" && where.DropDownItemTappedCommand.CanExecute("Bari"), "the pick-up");
            harness.Tap(() => where.OkButtonClickedCommand);
            harness.Tap(() => where.ArrivalCarPoolingAddressFocusedCommand);
            // Once Bari is picked, the drop-off choices start at the stop after it and run to
            // Bologna.
            Assert.Equal(new[] { "Barletta", "Pescara", "Ancona", "Rimini", "Bologna" }, where.TratteCarPooling);
            harness.Tap(() => where.DropDownItemTappedCommand, "Ancona");
            // Waiting for Destination makes sure the stop's position is set before the choice is
            // confirmed.
            harness.Until(() => where.SecondEntry.Text == "Ancona" && where.Destination != null, "the drop-off's position");
            harness.Tap(() => where.OkButtonClickedCommand);
            harness.Tap(() => where.NavigateNextCommand);

            harness.WaitFor<BookingWhenPage>();
            ViaggiModel trip = StoredTrip();
            Assert.Equal(("Bari", "Ancona"), (trip.Partenza, trip.Destinazione));
            // The leg that reaches Ancona costs 120 plus its 22% VAT.
            Assert.Equal(146.40m, trip.Importo);
            var when = harness.ViewModel<BookingWhenPageViewModel>();
            harness.Until(() => when.IsCarPooling, "the ride's departure time");
            harness.Tap(() => when.NavigateNextCommand);

            harness.WaitFor<BookingConfermaPage>();
            var summary = harness.ViewModel<BookingConfermaViewModel>();
            Assert.True(summary.IsCarPooling);
            // The summary adds the company's 10% VAT; the customer's credit of 25 comes off.
            Assert.Equal("€ 161.04", summary.Importo);
            // Worked: (161.04 − 25) / 1.10 = 123.673..., stored as 123.67.
            harness.Until(() => StoredTrip().Importo == 123.67m, "the fare less the credit, without VAT");
        }

        /// <summary>A fresh app from its first page: the company by its code, then the email and the one-time code, to the home.</summary>
        private static Harness SignInFromStart(string email)
        {
            // The caller owns the harness and disposes of it, as the tests do with using.
            var harness = new Harness();
            harness.WaitFor<ScegliAziendaPage>();
            // Setting the company code is enough to move on to the login page, with no command
            // tapped.
            harness.Run(() => harness.ViewModel<ScegliAziendaPageViewModel>().AziendaCode = "LIMO");
            harness.WaitFor<LoginPage>();
            harness.Tap(() => harness.ViewModel<LoginPageViewModel>().CmdNavToLogin);
            harness.WaitFor<EmailLoginPage>();
            var login = harness.ViewModel<EmailLoginViewModel>();
            harness.Run(() => login.Email = email);
            harness.Tap(() => login.NavigateNextCommand);
            harness.WaitFor<OTPPage>();
            var otp = harness.ViewModel<OTPPageViewModel>();
            // The code comes from the simulated server's last one-time code sent to that address.
            harness.Run(() => otp.OtpCode = harness.Server.LastOneTimeCode(email));
            harness.Tap(() => otp.NavigateNextCommand);
            harness.WaitFor<HomePage>();
            var home = harness.ViewModel<HomePageViewModel>();
            // Waiting for all five tiles lets callers look up any tile by Type at once.
            harness.Until(() => home.Features?.Count == 5, "the company's five tiles");
            return harness;
        }

        /// <summary>The Tour tile, the tours leaving from the city, the first one's page, its booking.</summary>
        private static BookingWherePageViewModel OpenTour(Harness harness, string city)
        {
            var home = harness.ViewModel<HomePageViewModel>();
            harness.Tap(() => home.Features.Single(f => f.Type == "Tour").Command);
            TourPage page = harness.WaitFor<TourPage>();
            var tours = harness.ViewModel<TourViewModel>();
            // Before the city filter, the company's two tours are listed.
            harness.Until(() => tours.ListTourCells?.Count == 2, "the company's two tours");
            // Choosing the city must leave one tour, whose departure is that city. Single fails
            // otherwise.
            Choose(harness, page, tours.CitiesPartenza, tours.CitiesPartenza.Single(c => c.City == city));
            Assert.Equal(city, tours.ListTourCells.Single().Partenza);
            harness.Tap(() => tours.ListTourCells[0].OpenTourDetail);

            harness.WaitFor<TourDettaglioPage>();
            var detail = harness.ViewModel<TourDettaglioViewModel>();
            harness.Tap(() => detail.NavigateNextCommand);
            harness.WaitFor<BookingWherePage>();
            return harness.ViewModel<BookingWherePageViewModel>();
        }

        /// <summary>Types the text into the pick-up field and taps the first address suggested.</summary>
        private static void PickStart(Harness harness, BookingWherePageViewModel where, string text)
        {
            // Passing the text to the text-changed command stands for typing it. The address used
            // is whatever comes first among the suggestions.
            harness.Tap(() => where.StartAddressEntryTextChangedCommand, text);
            harness.Until(() => where.Suggestions.Any(), "the suggested addresses");
            harness.Tap(() => where.StartAddressSuggestionsItemTappedCommand, where.Suggestions.First());
        }

        /// <summary>Opens the rental stations of a field, taps the one with that name and confirms it.</summary>
        private static void PickStation(Harness harness, BookingWherePageViewModel where, System.Windows.Input.ICommand field, string name)
        {
            harness.Tap(() => field);
            // Three rental stations are offered for either field.
            harness.Until(() => where.DropDownMenuItems.Count == 3, "the three rental stations");
            harness.Tap(() => where.DropDownItemTappedCommand, where.DropDownMenuItems.Single(s => s.Name == name));
            // The tapped command becomes executable again once the station's position has been
            // loaded, as the wait's description says.
            harness.Until(() => where.DropDownItemTappedCommand.CanExecute(null), "the station's position");
            harness.Tap(() => where.OkButtonClickedCommand);
        }

        /// <summary>The rental's start on the day at 10:00, on the date page shown; gives back the return page that follows.</summary>
        private static BookingWhenPageViewModel StartRental(Harness harness, DateTime day)
        {
            harness.WaitFor<BookingWhenPage>();
            var start = harness.ViewModel<BookingWhenPageViewModel>();
            harness.Until(() => start.IsCarRental, "the rental's start");
            harness.Run(() =>
            {
                start.BookingDate = day;
                start.BookingHour = new TimeSpan(10, 0, 0);
            });
            harness.Tap(() => start.NavigateNextCommand);
            // The return page is also a BookingWhenPage, so WaitFor cannot tell it apart. The wait
            // is on a new binding context instead.
            harness.Until(() => harness.Phone.ShownPage.BindingContext != start, "the return page");
            var back = harness.ViewModel<BookingWhenPageViewModel>();
            harness.Until(() => back.IsCarRental, "the rental's return");
            return back;
        }

        /// <summary>Picks the Business Class car on the vehicle page and goes on; gives back its price.</summary>
        private static decimal ChooseBusinessClass(Harness harness)
        {
            harness.WaitFor<BookingSelezioneMezzoPage>();
            var mezzi = harness.ViewModel<BookingSelezioneMezzoPageViewModel>();
            harness.Until(() => mezzi.TipologiaMezzi.Count > 0, "the priced vehicles");
            // The car the tests call Business Class is found by its image name.
            var business = mezzi.TipologiaMezzi.Single(m => m.Image == "e.png");
            harness.Tap(() => mezzi.SelectMezzoCommand, business);
            harness.Tap(() => mezzi.NavigateNextCommand);
            // The price is read from the item chosen, so callers can check it against the number
            // of rental days.
            return business.BasePrice;
        }

        /// <summary>The menu's trip history.</summary>
        private static void OpenHistory(Harness harness)
        {
            var home = harness.ViewModel<HomePageViewModel>();
            // The history is opened through a tap on the menu row whose section is StoricoViaggi.
            TapRow(harness, home.MenuItems, home.MenuItems.Single(m => m.Section == Models.MenuItem.StoricoViaggi));
            harness.WaitFor<StoricoViaggiPage>();
        }

        /// <summary>The menu's trip history, then the rental among the trips to come.</summary>
        private static BookingConfermaViewModel OpenRental(Harness harness)
        {
            OpenHistory(harness);
            var history = harness.ViewModel<StoricoViaggiPageViewModel>();
            harness.Until(() => history.ViaggiNonConclusi?.Any(v => v.Id == 1058) == true, "the rental among the trips to come");
            TapRow(harness, history.ViaggiNonConclusi, history.ViaggiNonConclusi.Single(v => v.Id == 1058));
            harness.WaitFor<BookingConfermaPage>();
            var summary = harness.ViewModel<BookingConfermaViewModel>();
            // A non-null KmInclusi marks the rental's summary as loaded. The test that follows
            // checks it as "1800".
            harness.Until(() => summary.IsCarRental && summary.KmInclusi != null, "the rental's summary");
            return summary;
        }

        /// <summary>A tap on the row that shows the item, in the shown page's list of those items.</summary>
        private static void TapRow(Harness harness, System.Collections.IEnumerable items, object item)
        {
            harness.Run(() =>
            {
                // The list is found by the same collection instance as its ItemsSource, and the
                // row index comes from that collection's order. Single fails if no list, or more
                // than one, shows those items.
                var list = harness.Phone.ShownPage.Descendants().OfType<ListView>().Single(l => l.ItemsSource == items);
                list.NotifyRowTapped(items.Cast<object>().ToList().IndexOf(item), null);
            });
        }

        /// <summary>A tap on a field of the rental's summary form (the index-th of that kind).</summary>
        private static void TapField<TField>(Harness harness, int index) where TField : View
        {
            harness.Run(() =>
            {
                var form = harness.Phone.ShownPage.Descendants().OfType<ConfermaCarRentalForm>().Single();
                // The index counts only children of type TField, in the form's child order. For
                // example, 1 is the second date-time field.
                TField field = form.Children.OfType<TField>().ElementAt(index);
                // The field must carry exactly one tap recognizer, and a tap is sent to it as if
                // the field were touched.
                field.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(field);
            });
        }

        /// <summary>Picks an item from the page's auto-complete that offers those items.</summary>
        private static void Choose(Harness harness, Page page, System.Collections.IEnumerable items, object item)
        {
            // The auto-complete is found by its DataSource being the same collection, and the
            // selection-changed event is raised directly with the item.
            harness.Run(() => page.Descendants().OfType<SfAutoComplete>().Single(a => a.DataSource == items).RaiseSelectionChanged(item));
        }

        /// <summary>
        /// Reads the current trip that the app has stored, through the container's trip
        /// persistence.
        /// </summary>
        private static ViaggiModel StoredTrip() => Container.Default.Resolve<IViaggioPersistence>().GetStoredViaggio();
    }
}
