/*
 * Code-behind for the page bound to StoricoViaggiMezzoPageViewModel: it hides the back button,
 * shows a CustomTitleView whose icon runs the view model's CloseCommand, and clears any list
 * selection.
 */
using Melbetra.Components;
using Melbetra.ViewModels;
using Nostromo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Views
{
    [ViewFor(typeof(StoricoViaggiMezzoPageViewModel))]
    public partial class StoricoViaggiMezzoPage : ViewPage
    {
        CustomTitleView titleView;
        public StoricoViaggiMezzoPage()
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);
            titleView = new CustomTitleView()
            {
                Title = this.Title,
            };

            NavigationPage.SetTitleView(this, titleView);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance; if BindingContext isn't a BaseViewModel, the cast gives
            // null and this line throws.
            titleView.IconTapCommand = (BindingContext as BaseViewModel).CloseCommand;
        }

        /// <summary>
        /// Resetting SelectedItem makes rows never stay highlighted.
        /// </summary>
        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }

        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }
    }
}
