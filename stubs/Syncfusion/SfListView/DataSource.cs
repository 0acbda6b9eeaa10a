// Stand-in for Syncfusion.DataSource and Syncfusion.DataSource.Extensions (Syncfusion Essential Studio for Xamarin, not served here):
// sorts and groups a source collection into the displayed item list used by SfListView.
namespace Syncfusion.DataSource
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using Syncfusion.DataSource.Extensions;

    public enum ListSortDirection
    {
        Ascending,
        Descending
    }

    public class SortDescriptor
    {
        public string PropertyName { get; set; }

        public ListSortDirection Direction { get; set; }
    }

    public class GroupDescriptor
    {
        public string PropertyName { get; set; }

        /// <summary>Group key of an item; when null the value of PropertyName is the key.</summary>
        public Func<object, object> KeySelector { get; set; }

        /// <summary>Order of the groups; when null groups keep the order of their first item.</summary>
        public IComparer<GroupResult> Comparer { get; set; }
    }

    public class DataSource : IDisposable
    {
        IEnumerable source;

        public DataSource()
        {
            SortDescriptors.CollectionChanged += (s, e) => Refresh();
            GroupDescriptors.CollectionChanged += (s, e) => Refresh();
        }

        /// <summary>Raised after DisplayItems was rebuilt.</summary>
        public event EventHandler DisplayItemsChanged;

        public ObservableCollection<SortDescriptor> SortDescriptors { get; } = new ObservableCollection<SortDescriptor>();

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();

        /// <summary>The sorted items; when grouped, each GroupResult followed by its items.</summary>
        public IList DisplayItems { get; private set; } = new List<object>();

        public IEnumerable Source
        {
            get => source;
            set
            {
                if (source is INotifyCollectionChanged oldSource)
                {
                    oldSource.CollectionChanged -= OnSourceChanged;
                }
                source = value;
                if (source is INotifyCollectionChanged newSource)
                {
                    newSource.CollectionChanged += OnSourceChanged;
                }
                Refresh();
            }
        }

        public void Refresh()
        {
            IEnumerable<object> items = source?.Cast<object>().ToList() ?? new List<object>();
            IOrderedEnumerable<object> sorted = null;
            foreach (var sort in SortDescriptors.ToList())
            {
                Func<object, object> key = o => Value(o, sort.PropertyName);
                var descending = sort.Direction == ListSortDirection.Descending;
                sorted = sorted == null
                    ? (descending ? items.OrderByDescending(key, Comparer<object>.Default) : items.OrderBy(key, Comparer<object>.Default))
                    : (descending ? sorted.ThenByDescending(key, Comparer<object>.Default) : sorted.ThenBy(key, Comparer<object>.Default));
            }
            items = sorted ?? items;

            // Only the first group descriptor is used, so any further ones add no nested levels
            // here; Syncfusion's DataSource groups by each descriptor in turn.
            var group = GroupDescriptors.FirstOrDefault();
            if (group == null)
            {
                DisplayItems = items.ToList();
            }
            else
            {
                var groups = items.GroupBy(group.KeySelector ?? (o => Value(o, group.PropertyName)))
                    .Select(g => new GroupResult { Key = g.Key, Items = g.ToList() }).ToList();
                if (group.Comparer != null)
                {
                    groups.Sort(group.Comparer);
                }
                DisplayItems = groups.SelectMany(g => new object[] { g }.Concat(g.Items)).ToList();
            }
            DisplayItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Source = null;
            DisplayItemsChanged = null;
        }

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        static object Value(object item, string propertyName) =>
            item == null || string.IsNullOrEmpty(propertyName) ? null : item.GetType().GetProperty(propertyName)?.GetValue(item);
    }
}

namespace Syncfusion.DataSource.Extensions
{
    using System.Collections.Generic;

    /// <summary>One group of displayed items: its key and its (sorted) items.</summary>
    public class GroupResult
    {
        public object Key { get; set; }

        public List<object> Items { get; set; } = new List<object>();

        public int Count => Items.Count;
    }
}
