/*
 * A Xamarin.Forms page that hides the back button, shows a BookingMapPageTitleView in the
 * navigation bar, and sends list-cell taps to the view model's SelectMezzoCommand.
 * OnBindingContextChanged caches the view model, and OnAppearing copies its passenger text, back
 * command and icon color into the title view.
 */
using Melbetra.Components;
using Melbetra.Helpers;
using Melbetra.Models;
using Melbetra.ViewModels;
using Nostromo;
using System;
using System.Dynamic;
using Xamarin.Forms;

namespace Melbetra.Views
{
    [ViewFor(typeof(BookingSelezioneMezzoPageViewModel))]
    public partial class BookingSelezioneMezzoPage : ViewPage
    {
        private BookingMapPageTitleView bookingMapPageTitleView { get; set; }

        private BookingSelezioneMezzoPageViewModel BookingSelezioneMezzoPageViewModel { get; set; }

        public BookingSelezioneMezzoPage()
        {
            NavigationPage.SetBackButtonTitle(this, string.Empty);
			NavigationPage.SetHasBackButton(this, false);

            bookingMapPageTitleView = new BookingMapPageTitleView();
            NavigationPage.SetTitleView(this, bookingMapPageTitleView);

            InitializeComponent();
        }

        private void ViewCell_Tapped(object o, EventArgs e)
        {
            ViewCell viewCell = o as ViewCell;
            var viewModel     = ViewModel as BookingSelezioneMezzoPageViewModel;
            var jQuote        = viewCell?.BindingContext as SelezioneMezzoModel;

            // The check compares against true because a null view model makes the whole expression
            // null.
            if (viewModel?.SelectMezzoCommand.CanExecute(jQuote) == true)
            {
                viewModel.SelectMezzoCommand.Execute(jQuote);
            }

            // Clearing the selection lets the same row be tapped again.
            listview.SelectedItem = null;
            // Re-measures the cell so the list picks up any size change the command caused.
            viewCell.ForceUpdateSize();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This needs a BookingSelezioneMezzoPageViewModel binding context before the page
            // appears.
            bookingMapPageTitleView.PasseggeroText = BookingSelezioneMezzoPageViewModel.CurrentPasseggero;
            bookingMapPageTitleView.IconTapCommand = BookingSelezioneMezzoPageViewModel.BackCommand;
            bookingMapPageTitleView.IconColor = BookingSelezioneMezzoPageViewModel.IconColor;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other context type gives null here.
            BookingSelezioneMezzoPageViewModel = BindingContext as BookingSelezioneMezzoPageViewModel;
        }
    }
}
