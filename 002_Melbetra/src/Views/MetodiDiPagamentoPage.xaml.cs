/*
 * Shows payment methods from its view model and forwards the user's choices back to it. When the
 * binding context changes, the page picks a close-icon or titled header based on the view model's
 * ShowCloseIcon and starts watching the credit card count. The header's icon is wired to the view
 * model's CloseCommand each time the page appears. List picks and combo box changes pass straight
 * to view model methods and properties, and the count subscription is disposed when the page
 * disappears.
 */
using System;
using Melbetra.Components;
using Melbetra.Models;
using Melbetra.ViewModels;
using Nostromo;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ReactiveUI;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(MetodiDiPagamentoPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MetodiDiPagamentoPage : ViewPage
    {
        #region "Private Fields"
        
        CloseTitleView closeTitleView;
        CustomTitleView titleView;
        MetodiDiPagamentoPageViewModel MetodiDiPagamentoPageViewModel;
        
        IDisposable token;

        #endregion
        #region "Constructor"

        public MetodiDiPagamentoPage()
        {
            InitializeComponent();
            // The default back arrow is hidden, so the header icon bound in OnAppearing is the
            // page's way out.
            NavigationPage.SetHasBackButton(this, false);
        }

        #endregion
        #region "Overrides"

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            MetodiDiPagamentoPageViewModel = BindingContext as MetodiDiPagamentoPageViewModel;

            if (MetodiDiPagamentoPageViewModel?.ShowCloseIcon == true)
            {
                closeTitleView = new CloseTitleView();
                NavigationPage.SetTitleView(this, closeTitleView);
            }
            else
            {
                titleView = new CustomTitleView();
                titleView.Title = Title;
                NavigationPage.SetTitleView(this, titleView);
            }
            
            // The expander stays open for short lists: a count of 3 opens it, while 4 collapses
            // it.
            token = this.WhenAnyValue(view => view.MetodiDiPagamentoPageViewModel.CreditCardsNumber).Subscribe(cc =>
            {
                expander.IsExpanded = cc <= 3;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (closeTitleView != null)
                closeTitleView.IconTapCommand = MetodiDiPagamentoPageViewModel.CloseCommand;
            else
                titleView.IconTapCommand = MetodiDiPagamentoPageViewModel.CloseCommand;
        }

        #endregion
        #region "Events"

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises ItemSelected again with null, which this check
            // ignores; it also lets the same item be picked again.
            if (e.SelectedItem is not null)
            {
                (sender as ListView).SelectedItem = null;
                MetodiDiPagamentoPageViewModel.SelectPaymentMethod(e.SelectedItem as MetodoPagamentoModel);
            }
        }

        #endregion

        protected override void OnDisappearing()
        {
            token?.Dispose();
            token = null;
            base.OnDisappearing();
        }

        private void cbCdc_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // A cleared combo box has a null value, which sets the cost centre to null.
            MetodiDiPagamentoPageViewModel.CentroDiCosto = e.Value?.ToString();
        }

        private void cbCommessa_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            MetodiDiPagamentoPageViewModel.CodiceCommessa = e.Value?.ToString();
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
            // Tapping forwards only the item's ID to the view model.
            MetodiDiPagamentoPageViewModel.SelectNexiPayment((e.Item as NexiPagamentiAppModel).ID);
        }
    }
}
