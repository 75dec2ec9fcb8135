/*
 * Builds a page with no navigation back button and a custom title bar, then on each appearance
 * points the title bar's icon tap at the bound view model's close command, so closing goes through
 * the view model.
 */
namespace Melbetra.Views {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [Nostromo.ViewForAttribute(typeof(Melbetra.ViewModels.GestioneAbbonamentoAziendaPageViewModel))]
    public partial class GestioneAbbonamentoAziendaPage : ViewPage {
        Melbetra.Components.CustomTitleView titleView;
        public GestioneAbbonamentoAziendaPage() {
            try {
                this.InitializeComponent();
                global::Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
                // Reads the title after InitializeComponent so a title set in XAML is carried
                // over.
                titleView = new Components.CustomTitleView {Title = base.Title};
                global::Xamarin.Forms.NavigationPage.SetTitleView(this, titleView);
            }
            catch(Exception ex) {
            }
        }
        protected override void OnAppearing() {
            base.OnAppearing();
            // Needs a BaseViewModel as BindingContext by the time the page appears, since the cast
            // otherwise yields null and the dereference throws.
            titleView.IconTapCommand = (base.BindingContext as BaseViewModel).CloseCommand;
        }
    }
}
