/*
 * Code-behind for the email login page, marked as the view for EmailLoginViewModel; among its
 * focus handlers, only the email entry's focus handler does anything.
 */
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;

namespace Melbetra.Views
{
    [ViewFor(typeof(EmailLoginViewModel))]
    public partial class EmailLoginPage : BaseRegistrationPage
    {
        public EmailLoginPage()
        {
            // Builds the controls declared in XAML, so inputEmail is unset until this runs.
            InitializeComponent();
        }

        private void EntryEmail_Focused(object sender, FocusEventArgs e)
        {
            // Focusing the email entry clears its error state.
            inputEmail.HasError = false;
        }

        private void EntryEmail_Unfocused(object sender, FocusEventArgs e)
        {
        }

        private void EntryPassword_Focused(object sender, FocusEventArgs e)
        {
           
        }
        private void EntryPassword_Unfocused(object sender, FocusEventArgs e)
        {
         
        }
    }
}
