/*
 * A page tagged with its view model type, built from XAML.
 */
namespace Melbetra.Views
{
    [global::Nostromo.ViewFor(typeof(global::Melbetra.ViewModels.VolareInitialPageViewModel))]
    public partial class VolareInitialPageView : global::Melbetra.ViewPage
    {
        public VolareInitialPageView()
        {
            // Loads the page's XAML content; named elements are unset before this runs.
            InitializeComponent();
        }
    }
}
