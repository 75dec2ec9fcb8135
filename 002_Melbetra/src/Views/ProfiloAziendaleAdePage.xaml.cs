/*
 * Shows a view with a custom close title view in place of the navigation back button, and links
 * its icon tap to the bound view model's close-modal command each time the page appears.
 */
using Melbetra.Components;
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// PS Questo è ProfiloAziendaleAdePage
namespace Melbetra.Views
{
    [ViewFor(typeof(ProfiloAziendaleAdePageViewModel))]
    public partial class ProfiloAziendaleAdePage : ViewPage
    {
		CloseTitleView closeTitleView;

		public ProfiloAziendaleAdePage()
        {
            this.InitializeComponent();
            
            NavigationPage.SetHasBackButton(this, false);
            closeTitleView = new CloseTitleView
            {
                Title = Title
            };
            NavigationPage.SetTitleView(this, closeTitleView);
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The bound view model must be a BaseViewModel by this point, since a null or other
			// BindingContext makes this line throw.
			closeTitleView.IconTapCommand = (this.BindingContext as BaseViewModel).CloseModalCommand;
		}
	}
}
