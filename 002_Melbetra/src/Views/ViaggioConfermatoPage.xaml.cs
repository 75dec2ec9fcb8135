/*
 * Code-behind for a compiled XAML page tagged as the view for ViaggioConfermatoPageViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Nostromo;

namespace Melbetra.Views
{
    [ViewFor(typeof(ViewModels.ViaggioConfermatoPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViaggioConfermatoPage : ViewPage
    {
        public ViaggioConfermatoPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
