using Melbetra.Models;
using Melbetra.ViewModels;
using Xamarin.Forms;

namespace Melbetra.Views {
    
    
    [Nostromo.ViewForAttribute(typeof(Melbetra.ViewModels.StoricoViaggiPageViewModel))]
    public partial class StoricoViaggiPage : ViewPage {
        
        private Melbetra.Components.CustomTitleView titleView;
        
        public StoricoViaggiPage() {
            this.InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            titleView = new Melbetra.Components.CustomTitleView() {Title=this.Title};
            Xamarin.Forms.NavigationPage.SetTitleView(this, titleView);
        }
        
        /// <summary>
        /// Evento della ListView che permette di deselezionare l'elemento cliccato
        /// </summary>
        private void ListView_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            titleView.IconTapCommand = (BindingContext as BaseViewModel).CloseCommand;
        }
        
        private async void ListView_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
            var viewModel = this.BindingContext as StoricoViaggiPageViewModel;
            await viewModel.GoToRiepilogoviaggio((e.Item as StoricoViaggioModel).Id);
        }
    }
}
