/*
 * Drives this detail page's email field and picker: focusing the email entry clears its error
 * flag, leaving it re-checks a non-empty email through the view model, and tapping opens the
 * picker.
 */
using Melbetra.ViewModels;
using Nostromo;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ViewFor(typeof(PasseggeroDetailPageViewModel))]
    public partial class PasseggeroDetailPage : ViewPage
    {
		private void EntryEmail_Focused(object sender, FocusEventArgs e)
		{
			this.inputEmail.HasError = false;
		}

		private void EntryEmail_Unfocused(object sender, FocusEventArgs e)
		{
			// Focus has already cleared HasError, so an emptied field ends with no error shown.
			if (!string.IsNullOrEmpty((this.ViewModel as PasseggeroDetailPageViewModel).Email))
			{
				this.inputEmail.HasError = !(this.ViewModel as PasseggeroDetailPageViewModel).EmailIsValid();
			}
		}

		private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
            this.picker.IsOpen = true;
		}
	}
}
