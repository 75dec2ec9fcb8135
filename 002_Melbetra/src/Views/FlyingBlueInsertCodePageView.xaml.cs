/*
 * Code-behind for a compiled XAML registration page, tagged through ViewFor as the view of
 * FlyingBlueInsertCodePageViewModel.
 */
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(FlyingBlueInsertCodePageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyingBlueInsertCodePageView : BaseRegistrationPage
    {
        public FlyingBlueInsertCodePageView()
        {
            // Builds the page's elements from its XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
