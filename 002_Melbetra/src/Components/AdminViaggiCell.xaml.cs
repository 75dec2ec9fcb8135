/*
 * A list cell that presents its binding context as an AdminViaggioModel and signals a ViewModel
 * change whenever that context is replaced.
 */
using Melbetra.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminViaggiCell : ViewCell
    {
        public AdminViaggiCell()
        {
            InitializeComponent();
        }

        public AdminViaggioModel ViewModel
        {
            // Yields null when the context is empty or another type.
            get { return BindingContext as AdminViaggioModel; }
            set { BindingContext = value; }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // ViewModel has no backing field, so bindings on it refresh only through this
            // notification.
            OnPropertyChanged("ViewModel");
        }
    }
}
