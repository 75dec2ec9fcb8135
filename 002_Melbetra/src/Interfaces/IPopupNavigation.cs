/*
 * Wraps popup navigation from Rg.Plugins.Popup. Pushes take an IPageViewModel rather than a
 * PopupPage, while the stack is exposed read-only as PopupPage instances. Four events bracket push
 * and pop, and both calls animate unless passed false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nostromo.Interfaces;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;

namespace Melbetra.Interfaces
{
    public interface IPopupNavigation
    {
        event EventHandler<PopupNavigationEventArgs> Pushing;
        event EventHandler<PopupNavigationEventArgs> Pushed;
        event EventHandler<PopupNavigationEventArgs> Popping;
        event EventHandler<PopupNavigationEventArgs> Popped;
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PopupPushAsync(IPageViewModel viewmodel, bool animate = true);
        Task PopupPopAsync(bool animate = true);
    } 
}
