/*
 * Page marked as the view for ScegliAziendaPageViewModel; its constructor loads compiled XAML,
 * then hides the navigation bar.
 */
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(ScegliAziendaPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScegliAziendaPage : ViewPage
    {
        public ScegliAziendaPage()
        {
            InitializeComponent();

            // Has effect only while a NavigationPage hosts this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
