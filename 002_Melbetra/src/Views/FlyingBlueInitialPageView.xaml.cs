/*
 * Code-behind for a XAML view, marked via ViewFor with FlyingBlueInitialPageViewModel as its view
 * model type.
 */
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(ViewModels.FlyingBlueInitialPageViewModel))]
    public partial class FlyingBlueInitialPageView : ViewPage
    {
        public FlyingBlueInitialPageView()
        {
            // Loads the XAML markup; named elements are unusable before this call.
            InitializeComponent();
        }
    }
}
