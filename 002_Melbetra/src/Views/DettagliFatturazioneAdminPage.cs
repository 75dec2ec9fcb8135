/*
 * Page that replaces the back button with a close title view, binds its icon to the view model's
 * AnnullaViaggioCommand on each appearance, and turns entry focus into a SelectMetodoDiPagamento
 * call.
 */
using Melbetra.Components;
using Melbetra.ViewModels;
using Nostromo;
using Syncfusion.SfAutoComplete.XForms;
using Xamarin.Forms;

namespace Melbetra.Views {
    [ViewFor(typeof(DettagliFatturazioneAdminPageViewModel))]
    public partial class DettagliFatturazioneAdminPage : ViewPage {
        CloseTitleView closeTitleView { get; set; }
        public DettagliFatturazioneAdminPage() {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            //Bottone X di chiusura
            closeTitleView = new CloseTitleView();
            NavigationPage.SetTitleView(this, closeTitleView);
        }
        protected override void OnAppearing() {
            base.OnAppearing();
            // ViewModel is read on every appearance; if it is not a
            // DettagliFatturazioneAdminPageViewModel, the icon's command is left unchanged.
            if (this.closeTitleView != null) {
                if (this.ViewModel is DettagliFatturazioneAdminPageViewModel viewModel) {
                    this.closeTitleView.IconTapCommand = viewModel.AnnullaViaggioCommand;
                }
            }
        }
        /// <summary>
        /// Unfocusing the entry after the call makes it behave as a tap target rather than a text
        /// field.
        /// </summary>
        private void Entry_Focused_MetodiDiPagamento(object sender, FocusEventArgs e) {
			if (this.ViewModel is DettagliFatturazioneAdminPageViewModel viewModel) {
				viewModel.SelectMetodoDiPagamento();
            }
            (sender as Entry).Unfocus();
        }
    }
}
