/*
 * Shows a tour's details under a custom title bar instead of the back button, wiring the bar's
 * icon tap to the view model's close command and its title to the tour description.
 */
using Melbetra.Components;
using Melbetra.ViewModels;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
	[Nostromo.ViewFor(typeof(TourDettaglioViewModel))]
	public partial class TourDettaglioPage : ViewPage
	{
		private CustomTitleView titleView = null;

		public TourDettaglioPage()
		{
			InitializeComponent();

			//TOP BAR
			NavigationPage.SetHasBackButton(this, false);

			titleView = new CustomTitleView();
			NavigationPage.SetTitleView(this, titleView);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Set on each appearance, not in the constructor, because both values come from the
			// BindingContext.
			titleView.IconTapCommand = (BindingContext as BaseViewModel).CloseCommand;
			titleView.Title = (BindingContext as TourDettaglioViewModel).Tour.Desc;
		}
	}
}
