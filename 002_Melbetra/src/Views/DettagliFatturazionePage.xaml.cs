/*
 * Xamarin.Forms page that loads its XAML layout in the constructor and keeps a typed copy of its
 * binding context each time that context changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Melbetra.Views {
    [global::Nostromo.ViewForAttribute(typeof(global::Melbetra.ViewModels.DettagliFatturazioneTypeForView))]
    public partial class DettagliFatturazionePage : ViewPage {
        
        global::Melbetra.ViewModels.MetodiDiPagamentoPageViewModel MetodiDiPagamentoPageViewModel;
        
        public DettagliFatturazionePage()
        {
            InitializeComponent();
        }
        
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The as cast sets the field to null, rather than throwing, when the new context is
            // not a MetodiDiPagamentoPageViewModel.
            MetodiDiPagamentoPageViewModel = this.BindingContext as global::Melbetra.ViewModels.MetodiDiPagamentoPageViewModel;
        }
    }
}
