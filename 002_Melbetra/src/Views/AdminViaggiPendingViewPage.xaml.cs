/*
 * Page tagged by ViewFor as the view for AdminViaggiPendingViewModel; it only loads its XAML
 * layout.
 */
using Melbetra.ViewModels;
using Nostromo;

namespace Melbetra.Views
{
    [ViewFor(typeof(AdminViaggiPendingViewModel))]
    public partial class AdminViaggiPendingViewPage : ViewPage
    {
        public AdminViaggiPendingViewPage()
        {
            // Builds the controls declared in the XAML, which must happen before any of them are
            // used.
            InitializeComponent();
        }
    }
}
