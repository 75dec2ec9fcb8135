/*
 * Code-behind for the page tagged via ViewFor with HomePageViewModel; its constructor only loads
 * the compiled XAML.
 */
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(HomePageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ViewPage
    {
        public HomePage()
		{
			InitializeComponent();
		}
	}
}
