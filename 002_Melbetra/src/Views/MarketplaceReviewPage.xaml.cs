/*
 * Xamarin.Forms page marked as the view for MarketplaceReviewPageViewModel; its constructor only
 * loads the XAML layout.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(MarketplaceReviewPageViewModel))]
    public partial class MarketplaceReviewPage : BaseRegistrationPageNoScroll
    {
        public MarketplaceReviewPage()
        {
            // Named XAML elements stay null until this runs, so any later setup belongs after it.
            InitializeComponent();
        }
    }
}
