/*
 * Page that hides the navigation back button and shows a custom title view instead; each time it
 * appears, the title view's icon tap runs the view model's close command and its text comes from
 * the catalog.
 */
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;

namespace Melbetra.Views
{
    [ViewFor(typeof(AggiungiRifornimentoPageViewModel))]
    public partial class AggiungiRifornimentoPage : ViewPage
    {
        Components.CustomTitleView titleView;

        public AggiungiRifornimentoPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            titleView = new Components.CustomTitleView();
            NavigationPage.SetTitleView(this, titleView);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            titleView.IconTapCommand = (BindingContext as BaseViewModel).CloseCommand;
            // Chooses between two catalog keys, depending on whether the view model marks the
            // refuel as new.
            titleView.Title = (BindingContext as AggiungiRifornimentoPageViewModel).IsNewRifornimento ? (BindingContext as BaseViewModel).Catalog.GetValue("AggiungiRifornimentoPageTitle") : (BindingContext as BaseViewModel).Catalog.GetValue("RiepilogoRifornimentoPageTitle");
        }
    }
}
