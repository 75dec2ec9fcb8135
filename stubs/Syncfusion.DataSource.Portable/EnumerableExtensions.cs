// Stand-in for Syncfusion's ToList<T> extension (namespace Syncfusion.DataSource.Extensions, assembly
// Syncfusion.DataSource.Portable), written from this app's callers: turns an untyped sequence into a List<T>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.DataSource.Extensions
{
    public static class EnumerableExtensions
    {
        public static List<T> ToList<T>(this IEnumerable source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            return new List<T>(source.Cast<T>());
        }
    }
}
