// Stand-in for Syncfusion's GroupDescriptor (assembly Syncfusion.DataSource.Portable), written from this app's callers.
// Names the item property that a DataSource groups by, and optionally the comparer that orders the groups.
using System.Collections.Generic;
using Syncfusion.DataSource.Extensions;

namespace Syncfusion.DataSource
{
    public class GroupDescriptor
    {
        public string PropertyName { get; set; }

        public IComparer<GroupResult> Comparer { get; set; }
    }
}
