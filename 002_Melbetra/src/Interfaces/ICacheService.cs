/*
 * Saves and reads back a sequence of ViaggiCondivisiCellModel, and both calls are synchronous.
 */
using Melbetra.Models;
using System.Collections.Generic;

namespace Melbetra.Interfaces
{
    public interface ICacheService
    {
        void SaveViaggiMarketplace(IEnumerable<ViaggiCondivisiCellModel> viaggi);
        IEnumerable<ViaggiCondivisiCellModel> GetViaggiMarketplace();
    }
}
