using Rg.Plugins.Popup.Pages;

namespace Melbetra
{
    /// <summary>The base of the app's popups: a popup whose view-model is its binding context.</summary>
    public class PopUpPage : PopupPage
    {
        public object ViewModel => BindingContext;
    }
}
