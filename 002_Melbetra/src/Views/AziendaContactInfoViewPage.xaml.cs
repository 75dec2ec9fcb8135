/*
 * Page built from XAML markup, tagged by attribute with its view model type.
 */
namespace Melbetra.Views {
    [Nostromo.ViewForAttribute(typeof(Melbetra.ViewModels.AziendaContactInfoViewModel))]
    public partial class AziendaContactInfoViewPage : ViewPage {
        public AziendaContactInfoViewPage() {
            // Builds the controls declared in this page's XAML markup.
            InitializeComponent();
        }
    }
}
