/*
 * Hosts a WebView whose navigations are allowed or cancelled by URL substring; some URLs close the
 * page via the view model after a delay, and back presses are swallowed.
 */
using Melbetra.ViewModels;
using Nostromo;
using Nostromo.ViewModels;
using Nostromo.Views;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using Xamarin.Forms;

namespace Melbetra.Views
{
    [ViewFor(typeof(WebViewNexiWrapperPageViewModel))]
    public partial class WebViewNexiWrapperPage : ViewPage
    {
        public WebViewNexiWrapperPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checks run in order, so a URL containing "nexi.it" is allowed even if it also holds
        /// "Annullo", "Esito" or "noExec=true"; unmatched URLs are allowed.
        /// </summary>
        void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Contains("nexi.it"))
            {
                e.Cancel = false;
            }
            else if (e.Url.Contains("Annullo"))
            {
                // The URL is blocked now; two seconds later CloseCommand runs on the main thread,
                // which needs ViewModel to be a BaseViewModel.
                Observable
                    .Timer(TimeSpan.FromSeconds(2), RxApp.MainThreadScheduler)
                    .Subscribe((_) => (ViewModel as BaseViewModel).CloseCommand.Execute(null));

                e.Cancel = true;
            }
            else if (e.Url.Contains("Esito"))
            {
                Observable
                    .Timer(TimeSpan.FromSeconds(2), RxApp.MainThreadScheduler)
                    .Subscribe((_) => (ViewModel as BaseViewModel).CloseCommand.Execute(null));

                e.Cancel = true;
            }
            else if (e.Url.Contains("noExec=true")) //serve per evitare l'apertura della pagina home di nexi
            {
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        /// <summary>
        /// Returning true marks the press handled, so hardware back never leaves the page.
        /// </summary>
        protected override bool OnBackButtonPressed() //blocco il back button
        {
            return true;
        }
    }
}
