// Stand-in for Syncfusion's GroupResult (assembly Syncfusion.DataSource.Portable), written from this app's callers.
// One group made by a DataSource: its Key, its Items (in source order), their Count, and whether it is expanded
// (IsExpand, which a group header binds to).
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Syncfusion.DataSource.Extensions
{
    public class GroupResult : INotifyPropertyChanged
    {
        private readonly List<object> items;
        private bool isExpand;

        internal GroupResult(object key, List<object> items, bool isExpand)
        {
            Key = key;
            this.items = items;
            this.isExpand = isExpand;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Key { get; }

        public IEnumerable Items => items.AsReadOnly();

        public int Count => items.Count;

        public bool IsExpand
        {
            get => isExpand;
            internal set
            {
                if (isExpand == value)
                    return;
                isExpand = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpand)));
            }
        }
    }
}
