/*
 * Code-behind for the page shown for GenericWebViewWrapperPageViewModel; it only loads its XAML
 * layout and adds no logic of its own.
 */
using Melbetra.ViewModels;
using Nostromo;
using Nostromo.ReactiveUI;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(GenericWebViewWrapperPageViewModel))]
    public partial class GenericWebViewWrapperPage : ViewPage
    {
        public GenericWebViewWrapperPage()
        {
            InitializeComponent();
        }
    }
}
