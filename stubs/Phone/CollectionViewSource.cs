/*
 * Stand-in for Silverlight's System.Windows.Data.CollectionViewSource: a view over its Source that
 * keeps the items that every Filter handler accepts, sorted by the SortDescriptions (property paths
 * such as "Camera.Name"), with a current position. The view follows the source's collection changes
 * and is built again when a Filter handler or a sort description is added or removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace System.Windows.Data
{
    public delegate void FilterEventHandler(object sender, FilterEventArgs e);

    public class FilterEventArgs : EventArgs
    {
        public FilterEventArgs(object item)
        {
            Item = item;
            Accepted = true;
        }

        public object Item { get; private set; }

        public bool Accepted { get; set; }
    }

    public class CollectionViewSource
    {
        private FilterEventHandler _filter;
        private object _source;

        public CollectionViewSource()
        {
            SortDescriptions = new SortDescriptionCollection();
            ((INotifyCollectionChanged)SortDescriptions).CollectionChanged += (sender, e) => RefreshView();
        }

        public SortDescriptionCollection SortDescriptions { get; private set; }

        public ICollectionView View { get; private set; }

        public object Source
        {
            get { return _source; }
            set
            {
                _source = value;
                var items = value as IEnumerable;
                View = items != null ? new SourceView(this, items) : null;
            }
        }

        public event FilterEventHandler Filter
        {
            add { _filter += value; RefreshView(); }
            remove { _filter -= value; RefreshView(); }
        }

        private void RefreshView()
        {
            if (View != null)
                View.Refresh();
        }

        private bool Accepts(object item)
        {
            if (_filter == null)
                return true;

            var e = new FilterEventArgs(item);
            foreach (FilterEventHandler handler in _filter.GetInvocationList())
            {
                handler(this, e);
                if (!e.Accepted)
                    return false;
            }
            return true;
        }

        private static object GetValue(object item, string propertyPath)
        {
            foreach (string name in propertyPath.Split('.'))
            {
                if (item == null)
                    return null;
                item = item.GetType().GetProperty(name).GetValue(item, null);
            }
            return item;
        }

        private sealed class SourceView : ICollectionView
        {
            private readonly CollectionViewSource _owner;
            private readonly IEnumerable _source;
            private List<object> _items = new List<object>();
            /// <summary>
            /// The view starts with no current item here, while the platform's view makes the first
            /// item current when it has items.
            /// </summary>
            private int _currentPosition = -1;

            public SourceView(CollectionViewSource owner, IEnumerable source)
            {
                _owner = owner;
                _source = source;
                var notifying = source as INotifyCollectionChanged;
                if (notifying != null)
                    notifying.CollectionChanged += (sender, e) => Refresh();
                Refresh();
            }

            public event NotifyCollectionChangedEventHandler CollectionChanged = delegate { };
            public event EventHandler CurrentChanged = delegate { };
            public event CurrentChangingEventHandler CurrentChanging = delegate { };

            public bool CanFilter { get { return true; } }
            public bool CanGroup { get { return false; } }
            public bool CanSort { get { return true; } }
            public CultureInfo Culture { get; set; }
            public Predicate<object> Filter { get; set; }
            public ObservableCollection<GroupDescription> GroupDescriptions { get { return null; } }
            public ReadOnlyObservableCollection<object> Groups { get { return null; } }
            public SortDescriptionCollection SortDescriptions { get { return _owner.SortDescriptions; } }
            public IEnumerable SourceCollection { get { return _source; } }
            public bool IsEmpty { get { return _items.Count == 0; } }
            public int CurrentPosition { get { return _currentPosition; } }
            public object CurrentItem { get { return _currentPosition >= 0 && _currentPosition < _items.Count ? _items[_currentPosition] : null; } }
            public bool IsCurrentBeforeFirst { get { return _currentPosition < 0; } }
            public bool IsCurrentAfterLast { get { return _currentPosition >= _items.Count; } }

            public void Refresh()
            {
                object current = CurrentItem;
                IEnumerable<object> items = _source.Cast<object>().Where(item => _owner.Accepts(item) && (Filter == null || Filter(item)));
                IOrderedEnumerable<object> sorted = null;
                foreach (SortDescription sort in SortDescriptions)
                {
                    string path = sort.PropertyName;
                    Func<object, object> key = item => GetValue(item, path);
                    bool descending = sort.Direction == ListSortDirection.Descending;
                    sorted = sorted == null
                        ? (descending ? items.OrderByDescending(key, Comparer<object>.Default) : items.OrderBy(key, Comparer<object>.Default))
                        : (descending ? sorted.ThenByDescending(key, Comparer<object>.Default) : sorted.ThenBy(key, Comparer<object>.Default));
                }
                _items = (sorted ?? items).ToList();
                _currentPosition = current != null ? _items.IndexOf(current) : -1;
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            public IDisposable DeferRefresh()
            {
                // Throws here, while the platform's view returns an IDisposable that holds off
                // refreshing until it is disposed.
                throw new NotSupportedException();
            }

            public bool Contains(object item)
            {
                return _items.Contains(item);
            }

            public bool MoveCurrentTo(object item)
            {
                return MoveCurrentToPosition(_items.IndexOf(item));
            }

            public bool MoveCurrentToFirst()
            {
                return MoveCurrentToPosition(0);
            }

            public bool MoveCurrentToLast()
            {
                return MoveCurrentToPosition(_items.Count - 1);
            }

            public bool MoveCurrentToNext()
            {
                return MoveCurrentToPosition(_currentPosition + 1);
            }

            public bool MoveCurrentToPrevious()
            {
                return MoveCurrentToPosition(_currentPosition - 1);
            }

            public bool MoveCurrentToPosition(int position)
            {
                // Clamps any position to -1 through Count and raises CurrentChanged without
                // CurrentChanging, whereas the platform's view raises CurrentChanging first and
                // throws ArgumentOutOfRangeException outside that range.
                _currentPosition = Math.Max(-1, Math.Min(_items.Count, position));
                CurrentChanged(this, EventArgs.Empty);
                return CurrentItem != null;
            }

            public IEnumerator GetEnumerator()
            {
                return _items.GetEnumerator();
            }
        }
    }
}
