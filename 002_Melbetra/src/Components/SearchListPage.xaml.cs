/*
 * Code-behind for a page bound to SearchListPageViewModel. When the view model asks for a close
 * icon, it replaces the back button with a CloseTitleView and wires that view's tap to the view
 * model's close command on appearing. Taps in the two lists and edits to the filter text are
 * passed to the view model by item key or text.
 */
using Melbetra.Models;
using Melbetra.ViewModels;
using Nostromo;
using Plugin.Media;
using Syncfusion.ListView.XForms;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melbetra.Components
{
    [ViewForAttribute(typeof(SearchListPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchListPage : ViewPage
    {

        SearchListPageViewModel SearchListPageViewModel { get; set; }
        CloseTitleView closeTitleView { get; set; }
        public SearchListPage()
        {
            InitializeComponent();

            if (SearchListPageViewModel?.ShowCloseIcon ?? false)
            {
                NavigationPage.SetHasBackButton(this, false);
                closeTitleView = new CloseTitleView();
                NavigationPage.SetTitleView(this, closeTitleView);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A binding context of another type gives null here, which skips the close-icon setup.
            SearchListPageViewModel = BindingContext as SearchListPageViewModel;

            if (SearchListPageViewModel?.ShowCloseIcon ?? false)
            {
                NavigationPage.SetHasBackButton(this, false);
                // Each qualifying context change builds a fresh title view that replaces the
                // previous one.
                closeTitleView = new CloseTitleView();
                NavigationPage.SetTitleView(this, closeTitleView);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view exists only after a close-icon setup, so a view model was present then.
            if (closeTitleView != null)
            {
                closeTitleView.IconTapCommand = SearchListPageViewModel.CloseCommand;
                closeTitleView.SetBinding(CloseTitleView.TitleProperty, "Title");
            }
        }
        /// <summary>
        /// A tap in the main list selects the item by its Key.
        /// </summary>
        private void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            var item = e.ItemData as SearchListCellModel;
            string stuff = item.Key;
            (ViewModel as SearchListPageViewModel).SelectItem(stuff);
        }

        /// <summary>
        /// A tap in the selected list removes that key from the selection.
        /// </summary>
        private void SelectedListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            var item = e.ItemData as SearchListCellModel;
            string stuff = item.Key;
            (ViewModel as SearchListPageViewModel).DeSelectItem(stuff);
        }

        /// <summary>
        /// Each keystroke filters again using the full current text.
        /// </summary>
        private void filterText_TextChanged(object sender, TextChangedEventArgs e)
        {
            (ViewModel as SearchListPageViewModel).FilterList(e.NewTextValue);
        }

    }
}
