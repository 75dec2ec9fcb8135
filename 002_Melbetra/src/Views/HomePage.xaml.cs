/*
 * Code-behind for a master-detail page bound to a HomePageViewModel. The constructor sets item
 * templates on the menu, features and two listViaggi lists and hides the navigation bar. Selection
 * handlers clear the highlight, and the menu and trip-tap handlers pass the chosen section or item
 * Id to the view model. The scroll handler blanks the rilPresenzeBtn text when scrolling down past
 * a quarter of the screen height and restores it when scrolling back above that point.
 */
using Melbetra.ViewModels;
using Nostromo;
using System;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(HomePageViewModel))]
    public partial class HomePage : Xamarin.Forms.MasterDetailPage
    {
        private HomePageViewModel homePageViewModel;
        private IDisposable token;
        /// <summary>
        /// Last ScrollY seen, compared with each new offset to tell scroll direction; starts at the
        /// top.
        /// </summary>
        private double oldListPosition = 0;
        /// <summary>
        /// Button text saved when the scroll handler blanks it, written back on the way up.
        /// </summary>
        private string btnText;

        public HomePage()
        {
            // Any exception during setup is caught and ignored, so later setup steps are skipped
            // without failing page creation.
            try
            {
                InitializeComponent();
                menu.ItemTemplate = CreateMenuItemTemplate();
                features.ItemTemplate = CreateHomeMenuItemTemplate();
                listViaggiNonConclusi.ItemTemplate = CreateStoricoViaggioTemplate();
                // Both trip lists get their templates from the same factory method.
                listViaggiConclusi.ItemTemplate = CreateStoricoViaggioTemplate();
                Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
                ((Xamarin.Forms.Page)this).On<iOS>().SetUseSafeArea(true);
                Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (Exception)
            {
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.token?.Dispose();
            // Cleared after disposal so a second OnDisappearing does not dispose it again.
            this.token = null;
            base.OnDisappearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Null when the context is not a HomePageViewModel.
            this.homePageViewModel = this.BindingContext as HomePageViewModel;
        }

        public async void menu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null in ViewCell_Tapped raises this event again with null;
            // the check ignores that call.
            if (e.SelectedItem != null)
            {
                var section = e.SelectedItem as Models.HomePageMenuItem;
                var vm = this.BindingContext as HomePageViewModel;
                await vm.GoToMenuItemVm(section.Section);
            }
        }

        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            this.menu.SelectedItem = null;
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (sender as Xamarin.Forms.ListView).SelectedItem = null;
        }

        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as Xamarin.Forms.ListView).SelectedItem = null;
            var vm = this.BindingContext as HomePageViewModel;
            await vm.GoToRiepilogoviaggio((e.Item as Models.StoricoViaggioModel).Id);
        }

        void ListView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // A larger offset than last time means scrolling down.
            if (e.ScrollY > oldListPosition)
            {
                // With DisplayScreenHeight 800 the threshold is 200: scrolling down to 250 while
                // the text is non-blank saves and clears it; scrolling back up to 150 while it is
                // blank restores it.
                if (e.ScrollY > App.DisplayScreenHeight / 4 && !string.IsNullOrWhiteSpace(rilPresenzeBtn.Text))
                {
                    btnText = (this.BindingContext as HomePageViewModel).RilevazionePresenzeButtonText;
                    (this.BindingContext as HomePageViewModel).RilevazionePresenzeButtonText = string.Empty;
                }
            }
            else
            {
                if (e.ScrollY < App.DisplayScreenHeight / 4 && string.IsNullOrWhiteSpace(rilPresenzeBtn.Text))
                {
                    (this.BindingContext as HomePageViewModel).RilevazionePresenzeButtonText = btnText;
                }
            }

            // Stored for the direction check on the next event.
            oldListPosition = e.ScrollY;
        }

        void features_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            features.SelectedItem = null;
        }
    }
}
