// Stand-in for Syncfusion's DataSource (assembly Syncfusion.DataSource.Portable), written from this app's callers.
// It groups the items of its source (the ItemsSource of the list that holds it) by the first GroupDescriptor's
// PropertyName, read by reflection from each item; groups come in order of first appearance, or in the order of the
// descriptor's Comparer when it has one. It regroups when the source, its collection or the descriptors change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Syncfusion.DataSource.Extensions;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        private readonly List<GroupResult> groups = new List<GroupResult>();
        private IEnumerable source;

        public DataSource()
        {
            GroupDescriptors = new ObservableCollection<GroupDescriptor>();
            GroupDescriptors.CollectionChanged += (sender, e) => Regroup();
            Groups = new ReadOnlyCollection<GroupResult>(groups);
        }

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; }

        /// <summary>Whether new groups start expanded.</summary>
        public bool AutoExpandGroups { get; set; } = true;

        /// <summary>The groups of the current source, in display order; empty without descriptors or source.</summary>
        public IReadOnlyList<GroupResult> Groups { get; }

        /// <summary>Called by the list that holds this DataSource when its ItemsSource changes.</summary>
        internal void SetSource(IEnumerable newSource)
        {
            if (source is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnSourceCollectionChanged;
            source = newSource;
            if (source is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnSourceCollectionChanged;
            Regroup();
        }

        internal void CollapseAll()
        {
            foreach (var group in groups)
                group.IsExpand = false;
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Regroup();
        }

        private void Regroup()
        {
            var expanded = groups.ToDictionary(g => g.Key ?? NullKey.Instance, g => g.IsExpand);
            groups.Clear();
            if (source == null || GroupDescriptors.Count == 0)
                return;
            if (GroupDescriptors.Count > 1)
                throw new NotSupportedException("This DataSource stand-in groups by one GroupDescriptor only.");

            var descriptor = GroupDescriptors[0];
            var byKey = new Dictionary<object, List<object>>();
            var keys = new List<object>();
            foreach (var item in source)
            {
                var key = KeyOf(item, descriptor.PropertyName) ?? NullKey.Instance;
                if (!byKey.TryGetValue(key, out var items))
                {
                    items = new List<object>();
                    byKey.Add(key, items);
                    keys.Add(key);
                }
                items.Add(item);
            }

            IEnumerable<GroupResult> results = keys.Select(key => new GroupResult(
                key == NullKey.Instance ? null : key,
                byKey[key],
                expanded.TryGetValue(key, out var isExpand) ? isExpand : AutoExpandGroups));
            if (descriptor.Comparer != null)
                results = results.OrderBy(g => g, descriptor.Comparer);
            groups.AddRange(results);
        }

        private static object KeyOf(object item, string propertyName)
        {
            if (item == null)
                return null;
            var property = item.GetType().GetProperty(propertyName);
            if (property == null)
                throw new InvalidOperationException($"{item.GetType().Name} has no property '{propertyName}' to group by.");
            return property.GetValue(item);
        }

        /// <summary>Stands for a null group key in dictionaries, which take no null keys.</summary>
        private sealed class NullKey
        {
            public static readonly NullKey Instance = new NullKey();
        }
    }
}
