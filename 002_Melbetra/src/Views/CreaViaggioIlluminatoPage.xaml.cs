/*
 * Code-behind for the page tagged via ViewFor with CreaViaggioIlluminatoPageViewModel; it loads
 * its compiled XAML, then hides the navigation bar.
 */
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(CreaViaggioIlluminatoPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreaViaggioIlluminatoPage : ViewPage
    {
        public CreaViaggioIlluminatoPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent and only matters when the page sits inside a
            // NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
