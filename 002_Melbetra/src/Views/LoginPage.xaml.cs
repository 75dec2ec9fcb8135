/*
 * Builds the page from its XAML markup and shows the navigation bar when a NavigationPage hosts
 * it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Nostromo.Helpers.ViewHelpers;
using FFImageLoading.Forms;
using Melbetra.ViewModels;
using Nostromo;


namespace Melbetra.Views
{
	[ViewFor(typeof(LoginPageViewModel))]
	public partial class LoginPage : ViewPage
	{
		public LoginPage()
		{
			InitializeComponent();
			// This attached property only takes effect inside a NavigationPage.
			NavigationPage.SetHasNavigationBar(this, true);
		}
	}
}
