/*
 * Runs a profile page whose name field is edited in place: a tap enables and focuses the entry,
 * and leaving the entry disables it and saves the user through the view model cached on each
 * binding context change. A custom title view replaces the navigation back button.
 */
namespace Melbetra.Views {
    
    
    /// <summary>
    ///The logic for the code-behind related to: <see cref = "Xamarin.Forms.ContentPage" />
    ///</summary>
    [global::Nostromo.ViewForAttribute(typeof(global::Melbetra.ViewModels.ProfiloPageViewModel))]
    public partial class ProfiloPage : global::Melbetra.ViewPage {
        
        private global::Melbetra.ViewModels.ProfiloPageViewModel ProfiloPageViewModel;
        
        private global::Melbetra.Components.CustomTitleView titleView;
        
        public ProfiloPage() {
            this.InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            // The title is read after InitializeComponent, so any title the XAML applies is the
            // one the title view gets.
            titleView = new Melbetra.Components.CustomTitleView { Title = this.Title, };
            Xamarin.Forms.NavigationPage.SetTitleView(this, titleView);
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();
            // This is set again on every appearance, so the title icon runs the close command of
            // whichever view model is bound at that moment.
            titleView.IconTapCommand = (BindingContext as BaseViewModel).CloseCommand;
        }
        
        private void TapGestureRecognizer_Tapped(object sender, global::System.EventArgs e) {
            entryName.IsEnabled = true;
            entryName.Focus();
        }
        
        private void entryName_Unfocused(object sender, global::Xamarin.Forms.FocusEventArgs e) {
            // Disabling the entry here keeps the name read-only until the next tap enables it
            // again.
            entryName.IsEnabled = false;
            ProfiloPageViewModel.SaveUser();
        }
        
        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            ProfiloPageViewModel = BindingContext as global::Melbetra.ViewModels.ProfiloPageViewModel;
        }
        
        private void TapGestureRecognizer_Tapped_1(object sender, System.EventArgs e)
        {
            // The language label opens the picker of the app's languages.
            picker.IsOpen = true;
        }
        
        private void picker_Closed(object sender, System.EventArgs e)
        {
        }
    }
}
