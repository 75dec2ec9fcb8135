/*
 * Code-behind for the page marked as the view for NumberRegistrationPageViewModel; its only
 * behavior is opening the picker whenever the tap handler fires.
 */
using Melbetra.ViewModels;
using Nostromo;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[ViewFor(typeof(NumberRegistrationPageViewModel))]
	public partial class NumberRegistrationPage : BaseRegistrationPage
	{
		public NumberRegistrationPage()
		{
			InitializeComponent();
		}

		private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			// Nothing in this class sets IsOpen back to false.
			picker.IsOpen = true;
		}
	}
}
