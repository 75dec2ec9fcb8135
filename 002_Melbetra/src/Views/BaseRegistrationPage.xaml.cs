/*
 * Registration page shell that lets callers place any view inside its XAML-declared container.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseRegistrationPage : ViewPage
    {
        public BaseRegistrationPage()
        {
            InitializeComponent();
        }

        public View ViewContainer
        {
            // Returns the container itself, not the view last assigned.
            get => viewContainer;
            set => viewContainer.Content = value;
        }
    }
}
