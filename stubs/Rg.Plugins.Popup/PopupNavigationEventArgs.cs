// Stand-in for Rg.Plugins.Popup's PopupNavigationEventArgs (assembly Rg.Plugins.Popup), written from this app's callers.
using System;

namespace Rg.Plugins.Popup.Events
{
    /// <summary>The arguments of the popup navigation events (Pushing, Pushed, Popping, Popped).</summary>
    public class PopupNavigationEventArgs : EventArgs
    {
    }
}
