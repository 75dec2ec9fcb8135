/*
 * Code-behind for a XAML page, marked with ViewFor for EmitReceiptViewModel, that only loads its
 * compiled markup.
 */
using Nostromo;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Melbetra.ViewModels;

namespace Melbetra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ViewFor(typeof(EmitReceiptViewModel))]
    public partial class EmitReceiptViewPage : ViewPage
    {
        public EmitReceiptViewPage()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
