using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Symbols.Helpers;

namespace Symbols.Helpers
{
    /// <summary>
    /// ObservableCollection that adds or replaces many items with a single change notification
    /// instead of one per item.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        #region Constructors: ObservableRangeCollection()

        /// <summary>
        ///     Initializes a new instance of the ObservableRangeCollection class.
        /// </summary>
        public ObservableRangeCollection()
            : base()
        { }

        #endregion

        #region Constructors: ObservableRangeCollection(IEnumerable<T> collection)

        /// <summary>
        ///     Initializes a new instance of the ObservableRangeCollection class that contains
        ///     elements copied from the specified collection.
        /// </summary>
        /// <param name="collection">The collection from which the elements are copied.</param>
        /// <exception cref="System.ArgumentNullException">The collection parameter cannot be null.</exception>
        public ObservableRangeCollection(IEnumerable<T> collection)
            : base(collection)
        { }

        #endregion

        #region Methods: AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)

        /// <summary>
        ///     Adds the elements of the specified collection to the end of the ObservableCollection(Of T).
        /// </summary>
        /// <param name="collection">
        ///     The collection whose elements should be added to the end of the ObservableCollection(Of T).
        ///     The collection itself cannot be null, but it can contain elements that are null, if type T is a reference type.
        /// </param>
        /// <param name="notificationMode">Mode of notification for change events.</param>
        /// <exception cref="System.ArgumentNullException">collection is null.</exception>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            // Throws if a CollectionChanged handler tries to change the collection while the event
            // is being raised.
            CheckReentrancy ();
            
            // Reset mode adds the items without a list of changes and tells listeners to reread
            // everything. ReplaceRange uses this after clearing.
            if (notificationMode == NotifyCollectionChangedAction.Reset)
            {
                foreach (T i in collection)
                {
                    Items.Add(i);
                }

                // "Count" and "Item[]" are the property names that ObservableCollection itself
                // raises, and bindings listen for them.
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

                return;
            }
            
            // The old Count is the start index: adding 3 items to a list of 5 reports them at
            // index 5.
            int startIndex = Count;
            // The Add event needs an item list, and the source may only be enumerable once, so a
            // non-list source is copied first.
            var changedItems = collection is List<T> ? (List<T>)collection : new List<T>(collection);
            foreach (var item in changedItems)
            {
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, changedItems, startIndex));
        }

        #endregion

        #region Methods: RemoveRange(IEnumerable<T> collection)

        /// <summary>
        ///     Removes the first occurence of each item in the specified collection from ObservableCollection(Of T).
        /// </summary>
        /// <param name="collection">IEnumerable<typeparamref name="T" /> collection of items to remove.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="collection" /> is null.</exception>
        public void RemoveRange(IEnumerable<T> collection)
        {
            // Only the first match of each item is removed, and items not present are skipped. A
            // single Reset is raised even when nothing was removed.
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            foreach (var i in collection)
            {
                Items.Remove(i);
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #endregion
        
        #region Methods: Replace(T item)
        /// <summary>
        ///     Clears the current collection and replaces it with the specified item.
        /// </summary>
        public void Replace(T item)
        {
            // Leaves exactly one item, with a single Reset.
            ReplaceRange (new[] { item });
        }
        #endregion

        #region Methods: ReplaceRange(IEnumerable<T> collection)

        /// <summary>
        ///     Clears the current collection and replaces it with the specified collection.
        /// </summary>
        /// <param name="collection">IEnumerable<typeparamref name="T" /> of items to add.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="collection" /> is null.</exception>
        public void ReplaceRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            // Items.Clear raises nothing. The one Reset from AddRange covers both the clear and
            // the adds, so an empty input leaves an empty collection and one Reset.
            Items.Clear();
            
            AddRange(collection, NotifyCollectionChangedAction.Reset);
        }

        #endregion
    }
}
