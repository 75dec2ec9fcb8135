/*
 * Builds the page marked as the view for MetodiDiPagamentoPageViewModel, and on Android only it
 * turns on the navigation bar and the back button.
 */
using Nostromo;
using Melbetra.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
	[ViewFor(typeof(MetodiDiPagamentoPageViewModel))]
	public partial class MetodiDiPagamentoPage : ViewPage
	{
		public MetodiDiPagamentoPage() : base()
		{
			InitializeComponent();

            // On any other platform these navigation settings are left unchanged.
            if (Device.RuntimePlatform == Device.Android)
            {
                NavigationPage.SetHasBackButton(this, true);
                NavigationPage.SetHasNavigationBar(this, true);
                NavigationPage.SetHasNavigationBar(this, true);
            }
        }
	}
}
