/*
 * Replaces the back button with a custom title bar whose icon tap runs the bound view model's
 * close command.
 */
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Melbetra.ViewModels;
using Melbetra.Components;

namespace Melbetra.Views
{
    [ViewFor(typeof(CaricamentoMediaAdminPageViewModel))]
    public partial class CaricamentoMediaAdminViewPage : ViewPage
    {
        private CustomTitleView titleView;
        public CaricamentoMediaAdminViewPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            // Reads Title once, after InitializeComponent has applied the XAML, so later Title
            // changes don't reach the title bar.
            titleView = new CustomTitleView
            {
                Title = Title,
            };
            NavigationPage.SetTitleView(this, titleView);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The binding context must be a BaseViewModel by the time the page appears.
            titleView.IconTapCommand = (BindingContext as BaseViewModel).CloseCommand;
        }
    }
}
