/*
 * Shows a navigation page whose bar holds a custom title view driven by the view model. The
 * constructor swaps in that title view. OnBindingContextChanged caches the view model. OnAppearing
 * links the title view to the view model, which must already be set as the binding context by
 * then. OnDisappearing ends the passenger subscription.
 */
using System;
using Melbetra.Components;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Nostromo;
using Melbetra.ViewModels;

namespace Melbetra.Views
{
    [ViewFor(typeof(BookingSelezioneServizioPageViewModel))]
    public partial class BookingSelezioneServizioPage : ViewPage
    {
        /// <summary>
        /// Created on each appearance and disposed on disappearance, so repeated visits never leave
        /// more than one active subscription.
        /// </summary>
        IDisposable tokenpasseggero;
        BookingSelezioneServizioPageViewModel bookingSelezioneServizioPageViewModel {
            get;
            set;
        }
        BookingMapPageTitleView bookingMapPageTitleView
        {
            get;
            set;
        }
        public BookingSelezioneServizioPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            bookingMapPageTitleView = new BookingMapPageTitleView();
            NavigationPage.SetTitleView(this, bookingMapPageTitleView);
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // WhenAnyValue pushes the current passenger at once, then on every change, keeping the
            // title text in sync.
            tokenpasseggero = this.WhenAnyValue(view => view.bookingSelezioneServizioPageViewModel.CurrentPasseggero).Subscribe(p =>
            {
                this.bookingMapPageTitleView.PasseggeroText = p;
            });
            // Copied once per appearance, so later view model changes show only after the page
            // reappears.
            this.bookingMapPageTitleView.IconTapCommand = this.bookingSelezioneServizioPageViewModel.BackCommand;
            this.bookingMapPageTitleView.PasseggeroTapCommand = this.bookingSelezioneServizioPageViewModel.ListaPasseggeriCommand;
            this.bookingMapPageTitleView.IconColor = this.bookingSelezioneServizioPageViewModel.IconColor;
        }
        protected override void OnDisappearing()
        {
            tokenpasseggero?.Dispose();
            tokenpasseggero = null;
            base.OnDisappearing();
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // "as" gives null for any other context type.
            this.bookingSelezioneServizioPageViewModel = this.BindingContext as BookingSelezioneServizioPageViewModel;
        }
    }
}
