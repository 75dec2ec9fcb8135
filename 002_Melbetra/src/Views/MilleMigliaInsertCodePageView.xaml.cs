/*
 * Page code-behind, marked by ViewFor as the view for MilleMigliaInsertCodePageViewModel, whose
 * constructor loads its build-time-compiled XAML.
 */
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(MilleMigliaInsertCodePageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MilleMigliaInsertCodePageView : BaseRegistrationPage
    {
        public MilleMigliaInsertCodePageView()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
