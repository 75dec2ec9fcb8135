/*
 * Empty view model with no state; its constructor does nothing.
 */
using System.Reactive.Linq;

namespace Melbetra.ViewModels.Marketplace
{
    class MarketplaceOkPageViewModel
    {
        public MarketplaceOkPageViewModel()
        {
        }
    }
}
