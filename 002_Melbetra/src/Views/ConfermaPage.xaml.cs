/*
 * Xamarin.Forms page built from its XAML markup, marked with ViewFor naming ConfermaPageViewModel.
 */
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(ConfermaPageViewModel))]
    public partial class ConfermaPage : ViewPage
    {
        public ConfermaPage()
        {
            // Loads the XAML layout; controls named there stay null until this runs.
            InitializeComponent();
        }
    }
}
