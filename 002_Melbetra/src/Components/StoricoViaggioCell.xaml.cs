/*
 * List cell that exposes its binding context as a typed StoricoViaggioModel and announces that
 * property whenever the context changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Melbetra.Models;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;

namespace Melbetra.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoricoViaggioCell : ViewCell
    {
        public StoricoViaggioCell() => InitializeComponent();

        public StoricoViaggioModel ViewModel
        {
            // Yields null when the context is unset or of another type.
            get => BindingContext	as StoricoViaggioModel;
            set => BindingContext	= value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Raised after the base call so bindings on ViewModel re-read the new context.
            OnPropertyChanged(nameof(ViewModel));
        }
    }
}
