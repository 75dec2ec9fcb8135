/*
 * Code-behind for the page of DriverMapPageViewModel: it hides the back button, shows a custom
 * title view whose icon closes the page through the view model, and reloads the map on tap.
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
    [ViewFor(typeof(DriverMapPageViewModel))]
    public partial class DriverMapPage : ViewPage
    {
        CustomTitleView titleView;

        public DriverMapPage()
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);
            titleView = new CustomTitleView();
            titleView.Title = this.Title;
            NavigationPage.SetTitleView(this, titleView);

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The command is wired here rather than in the constructor because the binding context
            // is read on appearing; a context not derived from BaseViewModel makes this line
            // throw.
            titleView.IconTapCommand = (this.BindingContext as BaseViewModel).CloseCommand;
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            mapView.Reload();
        }
    }
}
