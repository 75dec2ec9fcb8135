/*
 * Code-behind for a list page: the constructor hides the back button and installs a custom title
 * view, OnAppearing wires that view's icon and new-entry taps to view-model commands, and tapping
 * a row navigates by the item's Id.
 */
using System;
using Melbetra.Models;
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Melbetra.Components;
using Melbetra;

namespace Melbetra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ViewFor(typeof(RifornimentiListPageViewModel))]
    public partial class RifornimentiListPage : ViewPage
    {
        private RifornimentiTitleView titleView;

        public RifornimentiListPage()
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);

            titleView = new RifornimentiTitleView();
            NavigationPage.SetTitleView(this, titleView);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Both casts require BindingContext to be set before the page appears; a null or other
            // type makes these lines throw.
            titleView.IconTapCommand = (this.BindingContext as BaseViewModel).CloseCommand;

            titleView.NuovoRifornimentoCommand = (this.BindingContext as RifornimentiListPageViewModel).NavigateToAddRifornimentoCommand;
        }

        /// <summary>
        /// Clears the selection first so the same row can be tapped again, then awaits navigation
        /// with the tapped model's Id.
        /// </summary>
        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
            RifornimentiListPageViewModel viewModel = (this.BindingContext as RifornimentiListPageViewModel);
            await viewModel.NavigateToRifornimento((e.Item as StoricoRifornimentiModel).Id);
        }
    }
}
