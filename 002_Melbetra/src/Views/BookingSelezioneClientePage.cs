/*
 * Code-behind for a client-selection page: it hides the new-client fields and save button at
 * start, and passes focus and tap events to the page's view model to search clients or associates
 * or to clear the client. Another tap shows or hides the new-client fields. Handlers that use the
 * view model do nothing unless ViewModel is a BookingSelezioneClientePageViewModel.
 */
using System;
using Melbetra.ViewModels;
using Melbetra.Views;
using Nostromo;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Xamarin.Forms;

namespace Melbetra.Views
{
	[ViewFor(typeof(BookingSelezioneClientePageViewModel))]
	public partial class BookingSelezioneClientePage
		: BaseRegistrationPage
	{
		public BookingSelezioneClientePage()
		{
			// Hiding must come after this call, which assigns the named fields.
			InitializeComponent();
			(ragioneSociale as VisualElement).IsVisible = false;
			(cellulare as VisualElement).IsVisible = false;
			(email as VisualElement).IsVisible = false;
			(btnSalvaClienteProsegui as VisualElement).IsVisible = false;
		}

		private void Entry_Focused(object sender, FocusEventArgs e)
		{
			if (ViewModel is BookingSelezioneClientePageViewModel bscvm)
			{
				// The search is not awaited, so the entry loses focus at once and never takes
				// typed input.
				bscvm.SearchCliente();
			}

			(sender as Entry).Unfocus();
		}

		private void Entry_Focused_1(object sender, FocusEventArgs e)
		{
			if (ViewModel is BookingSelezioneClientePageViewModel bscvm)
			{
				bscvm.SearchAssociato();
			}

			(sender as Entry).Unfocus();
		}

		void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
		{
			if (ViewModel is BookingSelezioneClientePageViewModel bscvm)
			{
				// The CanExecute check skips the command while it is disabled.
				if (bscvm.CleanClienteCommand.CanExecute(null))
				{
					bscvm.CleanClienteCommand.Execute(null);
				}
			}
		}

		void ShowInsertCliente_Tapped(object sender, System.EventArgs e)
        {
			// Each element flips on its own, but all four start hidden, so they stay in step:
			// shown after odd taps and hidden after even ones.
			ragioneSociale.IsVisible = !ragioneSociale.IsVisible;
			cellulare.IsVisible = !cellulare.IsVisible;
			email.IsVisible = !email.IsVisible;
			btnSalvaClienteProsegui.IsVisible = !btnSalvaClienteProsegui.IsVisible;
        }

		async void TapGestureRecognizer_Tapped_1(System.Object sender, System.EventArgs e)
		{
			if (ViewModel is BookingSelezioneClientePageViewModel bscvm)
			{
				// Awaiting here lets an error from the search reach this handler.
				await bscvm.SearchCliente();
			}
		}

		void TapGestureRecognizer_Tapped_2(System.Object sender, System.EventArgs e)
		{
			if (ViewModel is BookingSelezioneClientePageViewModel bscvm)
			{
				bscvm.SearchAssociato();
			}
		}
	}
}
