/*
 * Builds a data template whose factory creates a new MetodoDiPagamentoCell each time it is
 * instantiated.
 */
namespace Melbetra.Views {
    using Xamarin.Forms;
    
    
    public partial class MetodiDiPagamentoPage : global::Melbetra.ViewPage {
        private static DataTemplate CreateMetodoDiPagamentoTemplate() {
            // The lambda defers construction until Xamarin.Forms asks the template for content.
            return new DataTemplate(() => new Melbetra.Components.MetodoDiPagamentoCell());
        }
    }
}
