/*
 * Xamarin.Forms list cell that exposes its binding context as a typed ViewModel property and
 * announces that property whenever the context changes.
 */
using Melbetra.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CaricamentoFotoMezziCell : ViewCell
    {
        public CaricamentoFotoMezziCell()
        {
            InitializeComponent();
        }

        public MezziMediaModel ViewModel
        {
            // Null when the context is null or another type.
            get { return BindingContext as MezziMediaModel; }
            set { BindingContext = value; }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Lets bindings on ViewModel refresh after a new context is set.
            OnPropertyChanged("ViewModel");
        }
    }
}
