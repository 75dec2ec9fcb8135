// Stand-in for Rg.Plugins.Popup's PopupPage (assembly Rg.Plugins.Popup), written from this app's callers.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>A page shown as a popup above the current page.</summary>
    public class PopupPage : ContentPage
    {
    }
}
