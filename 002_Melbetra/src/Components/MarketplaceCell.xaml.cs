/*
 * List cell exposing its binding context as a typed StoricoViaggioModel property, and announcing
 * that property as changed whenever the context changes.
 */
using Melbetra.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarketplaceCell : ViewCell
    {
        public MarketplaceCell()
        {
            InitializeComponent();
        }

        public StoricoViaggioModel ViewModel
        {
            // The as cast yields null for any other context type.
            get => BindingContext as StoricoViaggioModel;
            set => BindingContext = value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Without this, bindings that read ViewModel would keep showing the previous item.
            OnPropertyChanged(nameof(ViewModel));
        }
    }
}
