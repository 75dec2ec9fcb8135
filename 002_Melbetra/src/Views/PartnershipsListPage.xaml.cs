/*
 * Code-behind for a Xamarin.Forms page marked by ViewFor as the view for
 * PartnershipsListPageViewModel.
 */
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(PartnershipsListPageViewModel))]
    public partial class PartnershipsListPage
    {
        public PartnershipsListPage()
        {
            // Loads the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
