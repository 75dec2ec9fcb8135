/*
 * Keeps the last marketplace trip list in memory for the life of this instance: Save stores the
 * given sequence by reference, and Get hands it back or an empty list.
 */
using Melbetra.Interfaces;
using Melbetra.Models;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Melbetra.Services
{
    public class CacheService: ICacheService
    {
        IEnumerable<ViaggiCondivisiCellModel> viaggiMarketplaceCached;

        public CacheService()
        {
        }

        public IEnumerable<ViaggiCondivisiCellModel> GetViaggiMarketplace()
        {
            // A null or empty cache both yield a fresh empty list, so callers never receive null.
            if (viaggiMarketplaceCached?.Any() == true)
                return this.viaggiMarketplaceCached;

            return new List<ViaggiCondivisiCellModel>();
        }

        public void SaveViaggiMarketplace(IEnumerable<ViaggiCondivisiCellModel> viaggi) => this.viaggiMarketplaceCached = viaggi;
    }
}
