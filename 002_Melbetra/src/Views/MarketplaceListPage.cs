/*
 * Xamarin.Forms page for MarketplaceListPageViewModel that hides the navigation back button and
 * shows a custom title view instead, whose icon tap runs the view model's close command.
 */
using Melbetra.Components;
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{    
    [ViewFor(typeof(MarketplaceListPageViewModel))]
    public partial class MarketplaceListPage : ViewPage
    {
        private CustomTitleView titleView;

        public MarketplaceListPage()
        {
            InitializeComponent();
			NavigationPage.SetHasBackButton(this, false);
            // The title is copied once here, so later changes to the page Title don't reach the
            // title view.
            titleView = new CustomTitleView
            {
                Title = this.Title
            };
        
            NavigationPage.SetTitleView(this, titleView);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance and requires BindingContext to be a BaseViewModel by then.
            titleView.IconTapCommand = (BindingContext as BaseViewModel).CloseCommand;
        }
    }
}
