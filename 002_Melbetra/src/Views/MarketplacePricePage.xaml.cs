/*
 * Code-behind for a non-scrolling registration page, tied to MarketplacePricePageViewModel by the
 * ViewFor attribute.
 */
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor (typeof(MarketplacePricePageViewModel))]
    public partial class MarketplacePricePage : BaseRegistrationPageNoScroll
    {
        public MarketplacePricePage ()
        {
            // Builds the controls declared in the page's XAML, so they exist only after this call.
            InitializeComponent ();
        }
    }
}
