/*
 * Code-behind for a page bound to CodiceFiscalePageViewModel: it sets the input's error flag from
 * the view model's check when focus leaves, clears it on focus, and swallows the back button.
 */
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(CodiceFiscalePageViewModel))] 
    public partial class CodiceFiscalePage : ViewPage
    {
        public CodiceFiscalePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clearing the flag on focus hides the error while the user edits.
        /// </summary>
        private void EntryCf_Focused(object sender, FocusEventArgs e)
        {
            inputCf.HasError = false;
        }

        private void EntryCf_Unfocused(object sender, FocusEventArgs e)
        {
            inputCf.HasError = !(ViewModel as CodiceFiscalePageViewModel).IsCfValid();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button never
            // leaves this page.
            return true;
        }
    }
}
