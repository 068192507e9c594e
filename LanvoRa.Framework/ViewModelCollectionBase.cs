/*
 * A view model that is itself a list, so it can be bound directly as an items source. Every
 * IList<T>, IList and ICollection member forwards to a private ObservableCollection. That
 * collection's change notices are raised again from this object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using System.Collections;

namespace LanvoRa.Framework
{
    public abstract class ViewModelCollectionBase<T> : ViewModelBase, IList<T>, IList, INotifyCollectionChanged
    {
        /// <summary>
        /// Raised for each add, remove, replace, move or reset of the wrapped collection, with this
        /// object as sender.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Created in the constructor and never replaced, so the one subscription below stays
        /// valid.
        /// </summary>
        private ObservableCollection<T> _collection;

        /// <summary>
        /// Derived types must pass a parent, which may be null.
        /// </summary>
        protected ViewModelCollectionBase(ViewModelBase parent) : base(parent)
        {
            _collection = new ObservableCollection<T>();
            // This one subscription is what feeds CollectionChanged. The event is raised on
            // whichever thread changes the collection.
            _collection.CollectionChanged += Collection_CollectionChanged;
        }

        #region IList<T> Members

        public int IndexOf(T item)
        {
            return _collection.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            _collection.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _collection.RemoveAt(index);
        }

        public T this[int index]
        {
            get { return _collection[index]; }
            set { _collection[index] = value; }
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            _collection.Add(item);
        }

        public void Clear()
        {
            _collection.Clear();
        }

        public bool Contains(T item)
        {
            return _collection.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _collection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _collection.Count; }
        }

        public bool IsReadOnly
        {
            // Reported by the wrapped collection through its non-generic IList view.
            get { return ((IList)_collection).IsReadOnly; }
        }

        public bool Remove(T item)
        {
            return _collection.Remove(item);
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)_collection).GetEnumerator();
        }

        #endregion

        #region IList Members

        /// <summary>
        /// Non-generic members serve binding code that only knows IList. The wrapped collection
        /// rejects values of the wrong type.
        /// </summary>
        public int Add(object value)
        {
            return ((IList)_collection).Add(value);
        }

        public bool Contains(object value)
        {
            return ((IList)_collection).Contains(value);
        }

        public int IndexOf(object value)
        {
            return ((IList)_collection).IndexOf(value);
        }

        public void Insert(int index, object value)
        {
            ((IList)_collection).Insert(index, value);
        }

        public bool IsFixedSize
        {
            get { return ((IList)_collection).IsFixedSize; }
        }

        public void Remove(object value)
        {
            ((IList)_collection).Remove(value);
        }

        /// <summary>
        /// Declared explicitly, so the typed indexer stays the public one while IList callers get
        /// object access.
        /// </summary>
        object IList.this[int index]
        {
            get { return ((IList)_collection)[index]; }
            set { ((IList)_collection)[index] = value; }
        }

        #endregion

        #region ICollection Members

        public void CopyTo(Array array, int index)
        {
            ((ICollection)_collection).CopyTo(array, index);
        }

        /// <summary>
        /// Reports the wrapped collection's value, and this class adds no locking of its own.
        /// </summary>
        public bool IsSynchronized
        {
            get { return ((ICollection)_collection).IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return ((ICollection)_collection).SyncRoot; }
        }

        #endregion

        /// <summary>
        /// Replaces the sender with this object, so listeners see the view model and not the inner
        /// collection as the source.
        /// </summary>
        void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var handler = CollectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
