/*
 * Holds a URL string given to the constructor in a settable Url property and adds no behaviour of
 * its own.
 */
using System.Reactive;
using ReactiveUI;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http;
using Melbetra.Authentication;

namespace Melbetra.ViewModels
{
    public class GenericWebViewWrapperPageViewModel : BaseViewModel
    {
        public string Url { get; set; }

        public GenericWebViewWrapperPageViewModel(string url)
        {
            Url = url;
        }
    }
}
