/*
 * Code-behind for a marketplace page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views.Marketplace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarketplaceOkPage : ContentPage
    {
        public MarketplaceOkPage()
        {
            // Loads the page's XAML; elements named there stay null until this runs.
            InitializeComponent();
        }
    }
}
