/*
 * Shows the passenger list page with its back button hidden and a custom title bar whose icon runs
 * the view model's CloseCommand. Tapping a passenger clears the row highlight and passes that
 * passenger's ID to the cached view model.
 */
using System;
using Nostromo;
using Melbetra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmHelpers;
using Xamarin.Essentials;
using Melbetra.Models;

namespace Melbetra.Views
{
	[ViewFor(typeof(ListaPasseggeriPageViewModel))]

	public partial class ListaPasseggeriPage : ViewPage
	{
		private Melbetra.Components.CloseTitleView closeTitleView;
		private Melbetra.Components.CustomTitleView titleView;

		private ListaPasseggeriPageViewModel ListaPasseggeriPageViewModel;

		public ListaPasseggeriPage()
		{
			InitializeComponent();
			NavigationPage.SetHasBackButton(this, false);
			// Title is copied once here, so later changes to the page Title don't reach this title
			// view.
			titleView = new Components.CustomTitleView()
			{
				Title = Title,
			};
			NavigationPage.SetTitleView(this, titleView);
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Wired here rather than in the constructor because BindingContext must already be
			// set, and it must derive from BaseViewModel.
			titleView.IconTapCommand = (BindingContext as BaseViewModel).CloseCommand;
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			ListaPasseggeriPageViewModel = BindingContext as ListaPasseggeriPageViewModel;
		}

		private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			(sender as ListView).SelectedItem = null;
		}


		private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			(sender as ListView).SelectedItem = null;

			// Uses the view model cached in OnBindingContextChanged, and each item must be a
			// PasseggeriCellModel.
			await ListaPasseggeriPageViewModel.SelectPasseggero((e.Item as PasseggeriCellModel).IDPasseggero);
		}
	}
}
