/*
 * Code-behind page marked as the view for MarketplaceFilterPageViewModel.
 */
using Melbetra.ViewModels;
using Nostromo;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Melbetra.Views
{
    [ViewFor(typeof(MarketplaceFilterPageViewModel))]
    public partial class MarketplaceFilterPage : ViewPage
    {
        public MarketplaceFilterPage()
        {
            // Loads the controls declared in this page's XAML partial.
            InitializeComponent();
        }
    }
}
