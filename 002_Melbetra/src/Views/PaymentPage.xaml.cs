/*
 * Shows a payment form whose back button is replaced by a custom title bar, with the bar's icon
 * tap taken from the binding context's close command each time the page appears. The CCV field's
 * error flag is cleared while it has focus and is recomputed by the view model's IsCcvValid check
 * when focus leaves.
 */
using Melbetra.Components;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Melbetra.ViewModels;

namespace Melbetra.Views
{

    [ViewFor(typeof(PaymentPageViewModel))]
    public partial class PaymentPage : ViewPage
    {
        CustomTitleView titleView;

        public PaymentPage()
        {
            InitializeComponent();

            //cancello back button e aggiungo un titleView (menu)
            NavigationPage.SetHasBackButton(this, false);
            // Title is copied once, after InitializeComponent has applied it, so later Title
            // changes don't reach the title view.
            titleView = new CustomTitleView { Title = Title };
            NavigationPage.SetTitleView(this, titleView);
        }

        private void EntryCcv_Focused(object sender, FocusEventArgs e)
        {
            // Clearing on focus hides a stale error while the user is editing.
            inputCcv.HasError = false;
        }

        private void EntryCcv_Unfocused(object sender, FocusEventArgs e)
        {
            inputCcv.HasError = !(ViewModel as PaymentPageViewModel).IsCcvValid();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Assigned on every appearance, so the icon runs the close command of whichever
            // binding context the page has at that moment.
            titleView.IconTapCommand = (BindingContext as BaseViewModel).CloseCommand;
        }
    }
}
