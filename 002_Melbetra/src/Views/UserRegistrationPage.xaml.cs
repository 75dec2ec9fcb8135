/*
 * Code-behind for the registration page that adjusts its navigation bar and reacts to taps and
 * focus changes. When it appears and its view model allows logout, the back button is hidden and a
 * close title view is shown that runs the logout command. The email field clears its error on
 * focus and sets it again on blur from the view model's check.
 */
using System;
using Melbetra.Components;
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(UserRegistrationPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRegistrationPage : ViewPage
    {
        bool bound;

        public UserRegistrationPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A binding context of another type gives null, and `== true` then skips the block.
            var vm = BindingContext as UserRegistrationPageViewModel;
            if (vm?.AllowLogout == true)
            {
                bound = true;
                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetHasNavigationBar(this, true);
                var ctv = new Components.CloseTitleView();
                // Tapping the close icon runs logout, which stands in for the hidden back button.
                ctv.IconTapCommand = vm.LogoutCommand;
                NavigationPage.SetTitleView(this, ctv);
            }
        }

        private void EntryEmail_Focused(object sender, FocusEventArgs e)
        {
            inputEmail.HasError = false;
        }

        private void EntryEmail_Unfocused(object sender, FocusEventArgs e)
        {
            // The error flag is the inverse of the view model's email check, so a valid address
            // clears it.
            inputEmail.HasError = !((ViewModel as UserRegistrationPageViewModel).EmailIsValid());
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await (ViewModel as BaseViewModel).NavigateToPrivacy();
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            // Opening is done by setting the picker's IsOpen property.
            picker.IsOpen = true;
        }
    }
}
