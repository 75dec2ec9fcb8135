/*
 * Supplies an item template whose factory creates a new AdminViaggiCell each time.
 */
using Xamarin.Forms;

namespace Melbetra.Components;

public partial class AdminViaggiListView : ContentView
{
    private DataTemplate CreateItemTemplate()
    {
        return new DataTemplate(() => new AdminViaggiCell());
    }
}
