/*
 * Connects a Xamarin.Forms page to its view model through a custom navigation title view created
 * in the constructor. OnBindingContextChanged stores the view model. Each OnAppearing subscribes
 * the title's passenger text to the view model and copies its commands and icon colour.
 * OnDisappearing disposes that subscription.
 */
using System;
using System.Reactive.Linq;
using Autofac;
using Melbetra.ViewModels;
using Nostromo;
using ReactiveUI;
using Xamarin.Forms;

namespace Melbetra.Views
{
    [ViewFor(typeof(BookingWherePageViewModel))]
    public partial class BookingWherePage : ViewPage
    {
        private IDisposable token;
        private IDisposable tokenpasseggero;

        private BookingWherePageViewModel BookingWherePageViewModel { get; set; }

        private Components.BookingMapPageTitleView bookingMapPageTitleView { get; set; }

        public BookingWherePage()
        {
            try
            {
                InitializeComponent();
                NavigationPage.SetHasBackButton(this, false);

                bookingMapPageTitleView = new Components.BookingMapPageTitleView();

                NavigationPage.SetTitleView(this, bookingMapPageTitleView);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (Exception)
            {
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // WhenAnyValue emits the current value at once and again whenever the view model or
            // its CurrentPasseggero changes. A new subscription is made on every appearance, so
            // OnDisappearing must dispose it.
            tokenpasseggero = this.WhenAnyValue(view => view.BookingWherePageViewModel.CurrentPasseggero).Subscribe(
                p =>
                {
                    bookingMapPageTitleView.PasseggeroText = p;
                });

            // These are one-time copies, refreshed only on the next OnAppearing. The binding
            // context must already hold a BookingWherePageViewModel here.
            bookingMapPageTitleView.IconTapCommand = BookingWherePageViewModel.BackCommand;
            bookingMapPageTitleView.PasseggeroTapCommand = BookingWherePageViewModel.ListaPasseggeriCommand;

            bookingMapPageTitleView.IconColor = BookingWherePageViewModel.IconColor;
        }

        protected override void OnDisappearing()
        {
            token?.Dispose();
            tokenpasseggero?.Dispose();
            token = null;
            base.OnDisappearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The `as` cast leaves null for any other binding context type.
            BookingWherePageViewModel = BindingContext as BookingWherePageViewModel;
        }
    }
}
