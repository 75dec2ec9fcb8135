/*
 * Xamarin.Forms page code-behind, marked by the ViewFor attribute as the view for
 * MilleMigliaInitialPageViewModel.
 */
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(MilleMigliaInitialPageViewModel))]
    public partial class MilleMigliaInitialPageView : ViewPage
    {
        public MilleMigliaInitialPageView()
        {
            // Builds the page's controls from its XAML markup; they stay unset until this call
            // runs.
            InitializeComponent();
        }
    }
}
