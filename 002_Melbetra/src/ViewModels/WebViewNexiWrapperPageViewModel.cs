/*
 * Holds the URL, set once through the constructor, that a web-view page loads.
 */
namespace Melbetra.ViewModels
{
    public class WebViewNexiWrapperPageViewModel : BaseViewModel
    {
        public string Url { get; set; }

        public WebViewNexiWrapperPageViewModel(string url) : base()
        {
            Url = url;
        }
    }
}
