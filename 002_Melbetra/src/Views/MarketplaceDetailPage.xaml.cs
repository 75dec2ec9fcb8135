/*
 * Shows a marketplace detail in a page with no back button, where a custom title view takes the
 * title from the view model's catalog and its icon runs the close command. While the page is
 * visible, two subscriptions wrap the view model's description and train or flight number as HTML
 * and load them into two web views. They are created on appearing and disposed on disappearing.
 */
using System;
using Xamarin.Forms;
using ReactiveUI;
using Melbetra.ViewModels;
using Nostromo;

namespace Melbetra.Views
{
    [ViewFor(typeof(MarketplaceDetailPageViewModel))]
    public partial class MarketplaceDetailPage : ViewPage
    {
        private Components.CustomTitleView titleView;
        private MarketplaceDetailPageViewModel vm;
        private IDisposable tokenDescrizioneViaggio, tokenNumeroTrenoVolo;
        public MarketplaceDetailPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            titleView = new Components.CustomTitleView();
            NavigationPage.SetTitleView(this, titleView);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The binding context must be a BaseViewModel here, or the cast gives null and this
            // line throws.
            titleView.IconTapCommand = (BindingContext as BaseViewModel).CloseCommand;
            titleView.Title = (BindingContext as BaseViewModel).Catalog.GetValue("AcquistaTitle");
            tokenDescrizioneViaggio = this.WhenAnyValue(view => view.vm.DescrizioneViaggio).Subscribe((p) =>
            {
                webviewDescrizione.Source = new HtmlWebViewSource() { Html = FillHtmlWithViewport(p) };
            });
            tokenNumeroTrenoVolo = this.WhenAnyValue(view => view.vm.NumeroTrenoVolo).Subscribe((p) =>
            {
                webviewNumeroTrenoVolo.Source = new HtmlWebViewSource() { Html = FillHtmlWithViewport(p) };
            });
        }

        protected override void OnDisappearing()
        {
            // Setting the fields to null lets a repeated disappearance skip the dispose calls.
            tokenDescrizioneViaggio?.Dispose();
            tokenDescrizioneViaggio = null;
            tokenNumeroTrenoVolo?.Dispose();
            tokenNumeroTrenoVolo = null;
            base.OnDisappearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // This stays null when the context is another type.
            vm = BindingContext as MarketplaceDetailPageViewModel;
        }

        private string FillHtmlWithViewport(string testo)
        {
            // The text is inserted as-is, so any markup in it renders. The viewport fits the page
            // to the device width and keeps the scale at 1.
            string html = "<html><head><meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1' ></head><body>" + testo + "</body></html>";
            return html;
        }
    }
}
