/*
 * Page for a view model of type ScanQRInfoViewModel that adapts its toolbar and button label. When
 * the view model reports FromRegistration, the toolbar is replaced with a single item labelled
 * from the app catalog that runs SkipCommand. Focus events on the code entry switch ButtonText
 * between "OK" and StandardText.
 */
using Nostromo;
using Melbetra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Melbetra.Interfaces;

namespace Melbetra.Views
{
    [ViewFor(typeof(ScanQRInfoViewModel))]
    public partial class ScanQRInfoPage : ViewPage
    {
        public ScanQRInfoPage()
        {
            InitializeComponent();
            entryCodice.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A null or differently typed BindingContext yields false, leaving the toolbar
            // untouched.
            if ((BindingContext as ScanQRInfoViewModel)?.FromRegistration ?? false)
            {
                // Clearing first keeps repeated appearances from stacking duplicate skip items.
                ToolbarItems.Clear();
                ToolbarItems.Add(new Xamarin.Forms.ToolbarItem
                {
                    Text = Container.Default.Resolve<IAppCatalog>().GetValue("Ignora"),
                    Command = (BindingContext as ScanQRInfoViewModel)?.SkipCommand
                });
            }
        }

        void EntryCodice_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            (ViewModel as ScanQRInfoViewModel).ButtonText = "OK";
        }

        void EntryCodice_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // A null or empty code restores StandardText; any typed code keeps "OK".
            if (!string.IsNullOrEmpty((ViewModel as ScanQRInfoViewModel).CodicePromo))
            {
                (ViewModel as ScanQRInfoViewModel).ButtonText = "OK";
            }
            else
            {
                (ViewModel as ScanQRInfoViewModel).ButtonText = (ViewModel as ScanQRInfoViewModel).StandardText;
            }
        }
    }
}
