/*
 * Shows a popup that passes each tapped list item, as a string, to the view model's ButtonCommand
 * when that command can execute.
 */
using Melbetra.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Nostromo;

namespace Melbetra.Views
{
    [ViewFor(typeof(AskPageViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AskPage : PopUpPage
    {

        #region Constructors

        public AskPage()
        {
            InitializeComponent();
            
            NavigationPage.SetHasNavigationBar(this, false);
        }

        #endregion


        #region Handlers

        void listresponses_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection keeps the tapped row from staying highlighted.
            listresponses.SelectedItem = null;

            var vm = ViewModel as AskPageViewModel;

            // When the view model is absent or of another type, the result is null, which is not
            // equal to true, so nothing runs.
            if (vm?.ButtonCommand.CanExecute(e.Item.ToString()) == true)
            {
                vm.ButtonCommand.Execute(e.Item.ToString());
            }
        }

        #endregion
    }
}
