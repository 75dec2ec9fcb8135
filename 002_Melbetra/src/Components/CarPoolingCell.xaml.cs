using RalneTra.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    /// <summary>
    /// A shared ride in the car-pooling list: its title, date and time, departure, the stops in
    /// order, the vehicle and the seats. A tap runs the ride's OpenWherePageCommand, which books it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarPoolingCell : ViewCell
    {
        public CarPoolingCell()
        {
            InitializeComponent();
        }

        public CarPooling_Viaggio_Cel ViewModel
        {
            get
            {
                // Null when the context is not a CarPooling_Viaggio_Cel.
                return BindingContext as CarPooling_Viaggio_Cel;
            }
            set
            {
                BindingContext = value;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // ViewModel derives from BindingContext, so bindings on it would not refresh without
            // this notification.
            OnPropertyChanged(nameof(ViewModel));
        }
    }
}
