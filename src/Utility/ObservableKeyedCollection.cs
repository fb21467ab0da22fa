/*
 * Adds collection-change events to KeyedCollection lookup. The base class indexes each item
 * through GetKeyForItem, which forwards to the function given at construction. The InsertItem and
 * RemoveItem overrides raise Add and Remove, with the item and its position, only after the base
 * change has succeeded.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ServeToMe.Utility
{
    /// <summary>
    /// A keyed collection, looked up by the key that the given function reads from each item,
    /// that tells bound views of each item added or removed.
    /// </summary>
    public class ObservableKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>, INotifyCollectionChanged
    {
        readonly Func<TItem, TKey> _keyForItem;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public ObservableKeyedCollection(Func<TItem, TKey> keyForItem)
        {
            // A null function is stored as given and fails with a NullReferenceException once the
            // first item is added.
            _keyForItem = keyForItem;
        }

        protected override TKey GetKeyForItem(TItem item)
        {
            return _keyForItem(item);
        }

        protected override void InsertItem(int index, TItem item)
        {
            // Inserting first means a duplicate key throws an ArgumentException before any event
            // is raised.
            base.InsertItem(index, item);
            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before removal, because afterwards this index holds the next item;
            // the Remove event needs the removed one.
            TItem item = this[index];
            base.RemoveItem(index);
            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        void Notify(NotifyCollectionChangedEventArgs args)
        {
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
