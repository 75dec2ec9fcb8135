/*
 * List cell that exposes its binding context as a typed AziendaModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AziendaCell : ViewCell
    {
        public AziendaCell()
        {
            InitializeComponent();
        }

        public AziendaModel ViewModel
        {
            // Yields null when the context is unset or of another type.
            get { return BindingContext as AziendaModel; }
            set { BindingContext = value; }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Without this, bindings on ViewModel would miss context replacements.
            OnPropertyChanged(nameof(ViewModel));
        }
    }
}
