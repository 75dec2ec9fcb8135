using Melbetra.ViewModels;
using Nostromo;
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(FiltriViaggiPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FiltriViaggiPage : ViewPage
    {
        public FiltriViaggiPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Puts the cursor in the destination entry every time the page appears, so typing can
            // start at once.
            entryDestinazione.Focus();
            base.OnAppearing();
        }
    }
}
