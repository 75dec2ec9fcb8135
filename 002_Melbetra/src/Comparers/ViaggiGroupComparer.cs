/*
 * Orders Syncfusion group results by the ComparerDate of each group's first AdminViaggioModel
 * item, earliest first. A group that is null or has no item list sorts after the other group.
 */
using System.Collections.Generic;
using System.Linq;
using Melbetra.Models;
using Syncfusion.DataSource.Extensions;

namespace Melbetra.Comparers
{
    public class ViaggiGroupComparer : IComparer<GroupResult>
    {
        public int Compare(GroupResult x, GroupResult y)
        {
            if (x == null || x.Items == null)
            {
                return 1;
            }

            if (y == null || y.Items == null)
            {
                return -1;
            }

            if (x == null || x.Items == null)
            {
                if (y == null || y.Items == null)
                {
                    return 0;
                }
            }

            // Each group must hold at least one item here, because ElementAt(0) reads the first
            // one.
            var m1 = x.Items.ToList<AdminViaggioModel>().ElementAt(0);
            var m2 = y.Items.ToList<AdminViaggioModel>().ElementAt(0);
            int result = m1.ComparerDate.CompareTo(m2.ComparerDate);

            return result;
        }
    }
}
