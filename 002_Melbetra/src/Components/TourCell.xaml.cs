/*
 * A list cell that exposes its binding context as a typed TipoServizi property and raises a change
 * notification for that property whenever the context changes.
 */
using Melbetra;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TourCell : ViewCell
    {
        public TourCell()
        {
            InitializeComponent();
        }

        public TipoServizi ViewModel
        {
            get
            {
                // Yields null when the context is unset or of another type.
                return BindingContext as TipoServizi;
            }
            set
            {
                BindingContext = value;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // ViewModel has no backing field, so only this notification tells bindings on it to
            // refresh.
            OnPropertyChanged(nameof(ViewModel));
        }
    }
}
