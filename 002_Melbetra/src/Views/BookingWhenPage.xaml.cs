/*
 * Shows a booking page with a custom title view and an embedded map web view, and passes a route
 * read from the map by script to the view model once the map finishes loading. The view model is
 * cached whenever the binding context changes. Each time the page appears, its passenger text,
 * commands and icon colour are copied into the title view, so the binding context must be set
 * before the page first appears.
 */
using System;
using Melbetra.Components;
using Melbetra.Effects;
using Melbetra.ViewModels;
using Nostromo;
using Syncfusion.DataSource.Portable;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(BookingWhenPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingWhenPage : ViewPage
    {
        BookingWhenPageViewModel BookingWhenPageViewModel { get; set; }
        private BookingMapPageTitleView bookingMapPageTitleView { get; set; }
        private IDisposable token;

        public BookingWhenPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);

            bookingMapPageTitleView = new BookingMapPageTitleView();
            NavigationPage.SetTitleView(this, bookingMapPageTitleView);

            double CalendarHeight = (double)Application.Current.Resources["rcm_BookingWhenPageCalendarHeight"];

            map.Navigated += Map_Navigated;
        }
        /// <summary>
        /// Runs after each completed map navigation. The script result is forwarded only when it is
        /// non-empty, and any exception from the evaluation or the update is discarded.
        /// </summary>
        private async void Map_Navigated(object sender, WebNavigatedEventArgs e)
        {
            try
            {
                var directions = await map.EvaluateJavaScriptAsync("shortestroute");
                if (!string.IsNullOrEmpty(directions))
                {
                    BookingWhenPageViewModel.UpdateViaggioWithDirections(directions);
                }
            }
            catch
            {
            }
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            this.BookingWhenPageViewModel = BindingContext as BookingWhenPageViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // These are one-time assignments, not bindings, so later view model changes reach the
            // title view only on the next appearance.
            bookingMapPageTitleView.PasseggeroText = BookingWhenPageViewModel.CurrentPasseggero;
            bookingMapPageTitleView.PasseggeroTapCommand = BookingWhenPageViewModel.ListaPasseggeriCommand;
            bookingMapPageTitleView.IconTapCommand = BookingWhenPageViewModel.BackCommand;
            bookingMapPageTitleView.IconColor = BookingWhenPageViewModel.IconColor;
        }

        protected override void OnDisappearing()
        {
            token?.Dispose();
            token = null;
            base.OnDisappearing();
        }
    }
}
