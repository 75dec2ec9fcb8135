/*
 * View model that only carries a URL, set when constructed and replaceable afterwards.
 */
namespace Melbetra.ViewModels
{    
    public class DriverMapPageViewModel : BaseViewModel
    {
        public string Url { get; set; }
        public DriverMapPageViewModel(string url)
        {
            Url = url;
        }
    }
}
