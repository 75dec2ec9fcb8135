/*
 * Code-behind for a page whose switches turn mail, push and per-group notifications on or off. The
 * constructor hides the back button and puts a custom title view in the navigation bar. The view
 * model is cached when the binding context changes, and each switch handler forwards its change to
 * it. Each time the page appears, the title icon is bound to the close command.
 */
using System;

using Melbetra.Models;
using Melbetra.ViewModels;

using Nostromo;

using Syncfusion.XForms.Buttons;

using Xamarin.CommunityToolkit.Extensions;

using Xamarin.Forms;

namespace Melbetra.Views
{
    [ViewFor(typeof(GestioneNotificheAziendaPageViewModel))]
    public partial class GestioneNotificheAziendaPage : ViewPage
    {
        private GestioneNotificheAziendaPageViewModel GestioneNotificheAziendaPageViewModel;
        private Components.CustomTitleView titleView;

        public GestioneNotificheAziendaPage()
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);
            // Title is read after InitializeComponent, so the title view gets the title set in
            // XAML.
            titleView = new Components.CustomTitleView() { Title = Title };
            NavigationPage.SetTitleView(this, titleView);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            GestioneNotificheAziendaPageViewModel = BindingContext as GestioneNotificheAziendaPageViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            titleView.IconTapCommand = (BindingContext as BaseViewModel).CloseCommand;
        }

        private async void SfSwitchMail_StateChanged(object sender, SwitchStateChangedEventArgs e)
        {
            // NewValue is nullable, so an indeterminate (null) state is sent as false.
            await GestioneNotificheAziendaPageViewModel.EnableDisableMailNotifications(e.NewValue == true);
        }

        private async void SfSwitchPush_StateChanged(object sender, SwitchStateChangedEventArgs e)
        {
            await GestioneNotificheAziendaPageViewModel.EnableDisablePushNotifications(e.NewValue == true);
        }

        private async void SfSwitch_Group_StateChanged(object sender, SwitchStateChangedEventArgs e)
        {
            var sfSwitch = sender as SfSwitch;
            // Each group switch is bound to its own PartnerGroupModel row, and the handler sends
            // that model rather than the new switch state.
            var pgm = sfSwitch.BindingContext as PartnerGroupModel;
            await GestioneNotificheAziendaPageViewModel.UpdateGroupNotifications(pgm);
        }
    }
}
