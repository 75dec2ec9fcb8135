/*
 * Xamarin.Forms page, marked as the view for OopsPageViewModel, with its XAML compiled at build
 * time.
 */
using Nostromo;
using Melbetra.ViewModels;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(OopsPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OopsPage : ViewPage
    {
        public OopsPage()
        {
            // Builds the controls declared in the page's XAML; without it the page is empty.
            InitializeComponent();
        }
    }
}
