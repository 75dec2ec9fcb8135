/*
 * Code-behind for a trip filter form whose focus and tap handlers all forward to the bound
 * FiltriViaggiPageViewModel, opening its from/to calendar pickers or running SearchCliente,
 * SearchAutista, SearchAzienda or SearchMezzo. The constructor hides the back button and installs
 * a CustomTitleView. Each appearance wires that view's icon tap to the view model's CloseCommand
 * and sets its title from the catalog.
 */
using System;
using Melbetra.Components;
using Melbetra.ViewModels;
using Nostromo;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(FiltriViaggiPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FiltriViaggiPage : ViewPage
    {
        private CustomTitleView titleView;
        /// <summary>
        /// Typed copy of BindingContext used by every handler. The handlers require the context to
        /// be a FiltriViaggiPageViewModel.
        /// </summary>
        private FiltriViaggiPageViewModel FiltriPageViewModel;
        
        public FiltriViaggiPage()
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);
            titleView = new CustomTitleView();
            NavigationPage.SetTitleView(this, titleView);
        }

        protected override void OnAppearing()
        {
            // Moves input focus to the destination entry each time the page is shown.
            entryDestinazione.Focus();
            base.OnAppearing();
            // Read on each appearance, so the title view follows whatever view model is bound at
            // that moment.
            titleView.IconTapCommand = (BindingContext as BaseViewModel).CloseCommand;
            titleView.Title = (BindingContext as BaseViewModel).Catalog.GetValue("FiltraViaggiTitle");
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Refreshed on every context change so the handlers never call a previously bound view
            // model.
            FiltriPageViewModel = BindingContext as FiltriViaggiPageViewModel;
        }

        private void dateFrom_Focused(object sender, FocusEventArgs e)
        {
            FiltriPageViewModel.OpenDateFromCalendarPicker();
        }

        private void dateTo_Focused(object sender, FocusEventArgs e)
        {
            FiltriPageViewModel.OpenDateToCalendarPicker();
        }

        /// <summary>
        /// Async void because it is an event handler; the caller does not await the search.
        /// </summary>
        private async void cliente_Focused(object sender, FocusEventArgs e)
        {
            await FiltriPageViewModel.SearchCliente();
        }

        private async void autista_Focused(object sender, FocusEventArgs e)
        {
            await FiltriPageViewModel.SearchAutista();
        }

        private async void azienda_Focused(object sender, FocusEventArgs e)
        {
            await FiltriPageViewModel.SearchAzienda();
        }

        private async void mezzo_Focused(object sender, FocusEventArgs e)
        {
            await FiltriPageViewModel.SearchMezzo();
        }

        /// <summary>
        /// The tap handlers give each field a second way to the same action as its focus handler:
        /// _Tapped runs SearchCliente, _1 SearchAzienda, _2 SearchMezzo, _3 SearchAutista, _4 and
        /// _5 the from and to date pickers.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await FiltriPageViewModel.SearchCliente();
        }

        private async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            await FiltriPageViewModel.SearchAzienda();
        }

        private async void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            await FiltriPageViewModel.SearchMezzo();
        }

        private async void TapGestureRecognizer_Tapped_3(object sender, EventArgs e)
        {
            await FiltriPageViewModel.SearchAutista();
        }

        private void TapGestureRecognizer_Tapped_4(object sender, EventArgs e)
        {
            FiltriPageViewModel.OpenDateFromCalendarPicker();
        }

        private void TapGestureRecognizer_Tapped_5(object sender, EventArgs e)
        {
            FiltriPageViewModel.OpenDateToCalendarPicker();
        }
    }
}
