using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(SyncPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncPage : ViewPage
    {
        /// <summary>
        /// The first page: the logo and a running indicator while the view-model checks the user
        /// and picks the page that follows.
        /// </summary>
        public SyncPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
