/*
 * Keeps a list of T behind a ReaderWriterLockSlim and raises WPF-style change notifications after
 * each edit. Most mutators follow one order: take the write lock, run the read-only, index and
 * reentrancy checks, change the inner list, release the lock, then raise Count and Item[] property
 * changes and a CollectionChanged event. The event raisers unhook removed items and hook added
 * ones, mark the shared SimpleMonitor busy while listeners run, and route each listener through
 * ISynchronizeInvoke, its own dispatcher or the application dispatcher. When
 * HandleItemPropertyChanged is set, item property changes come back as Reset or parameterized
 * events. Enumeration works on snapshots taken under the read lock, so it does not see later
 * edits.
 */
using System.ComponentModel;
using System.Diagnostics;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using BRARETEC.Exceptions;
using System.Runtime.InteropServices;
using System.Collections;

namespace BRARETEC.Collections
{
    /// <summary>
    /// Only the item list and the HandleItemPropertyChanged flag are serialized. The lock, sync
    /// root, monitor, view and events are NonSerialized, and the null-coalescing properties rebuild
    /// them on first use after deserialization.
    /// </summary>
    [Serializable, ComVisible(false)]
    [DebuggerDisplay("Count = {Count}")]
    public class ObservableList<T> : SimpleBindableBase, IDisposable, IList<T>, IList, IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        #region Declarations
        /// <summary>
        /// Set in the constructor. After deserialization it is null until DefaultView recreates it.
        /// </summary>
        [NonSerialized]
        private ListCollectionView _view;
        /// <summary>
        /// Hands back the same view on every call once it exists, so sort or filter settings made
        /// on it stay in place between reads.
        /// </summary>
        public ListCollectionView DefaultView => _view ?? (_view = new ListCollectionView(this));

        #region Legacy

        /// <summary>
        /// When true, a property change on an attached item becomes a collection event. A plain
        /// PropertyChanged becomes a Reset, and an extended change becomes a parameterized Reset
        /// carrying sender, name and values. The flag is read when the change fires, so setting it
        /// later also covers items already in the list.
        /// </summary>
        public bool HandleItemPropertyChanged { get; set; }

        /// <summary>
        /// The other constructors chain here, so the inner list is always a List&lt;T&gt; and the
        /// view over this instance is built before any items arrive.
        /// </summary>
        public ObservableList()
        {
            _items = new List<T>();
            _view = new ListCollectionView(this);
        }
        public ObservableList(bool handleItemPropertyChanged) : this()
        {
            this.HandleItemPropertyChanged = handleItemPropertyChanged;
        }
        /// <summary>
        /// Goes through the bulk Add, so the range arrives as one multi-item Add and items that
        /// raise property changes get attached. A null range adds nothing.
        /// </summary>
        public ObservableList(IEnumerable<T> range) : this()
        {
            this.Add(range);
        }

        #endregion Legacy
        /// <summary>
        /// The element storage; members reach it under _itemsLock. It is readonly, so Clear and
        /// LoadFrom empty and refill it instead of replacing it.
        /// </summary>
        private readonly IList<T> _items;
        [NonSerialized]
        private ReaderWriterLockSlim _itemsLockStore;
        /// <summary>
        /// Created lazily because it is not serialized. Count and Clear swap in a fresh lock when
        /// the stored one has been disposed.
        /// </summary>
        private ReaderWriterLockSlim _itemsLock => _itemsLockStore ?? (_itemsLockStore = new ReaderWriterLockSlim());
        [NonSerialized]
        private object _syncRoot;
        [NonSerialized]
        private SimpleMonitor _monitorStore;
        [field: NonSerialized]
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        [field: NonSerialized]
        public event NotifyCollectionChangedParameterizedEventHandler CollectionChangedParameterized;
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// One monitor per list, shared by all three event raisers. CheckReentrancy reads it to
        /// refuse edits made while listeners are running.
        /// </summary>
        private SimpleMonitor _monitor => _monitorStore ?? (_monitorStore = new SimpleMonitor());



        #endregion Declarations

        #region Interfaces

        #region IList<T> Members
        /// <summary>
        /// Reports the inner list's IsFixedSize when it implements the non-generic IList, otherwise
        /// falls back to IsReadOnly. For the List&lt;T&gt; used here both are false.
        /// </summary>
        bool IList.IsFixedSize
        {
            get
            {
                if (_items is IList items)
                {
                    return items.IsFixedSize;
                }
                return _items.IsReadOnly;
            }
        }
        bool ICollection<T>.IsReadOnly => _items.IsReadOnly;
        bool IList.IsReadOnly => _items.IsReadOnly;
        /// <summary>
        /// Returns true; the members of this class take _itemsLock themselves.
        /// </summary>
        bool ICollection.IsSynchronized => true;
        /// <summary>
        /// Except is a set difference, so duplicates in b count once: b = [x, x] against a list
        /// holding one x returns true. An empty b returns true. The list side is read through a
        /// snapshot from GetEnumerator.
        /// </summary>
        public bool ContainsAllItems(IList<T> b)
        {
            return !b.Except(this).Any();
        }
        object ICollection.SyncRoot
        {
            get
            {
                // The null test outside the lock lets later reads skip locking. An ICollection
                // inner list shares its own SyncRoot; otherwise CompareExchange stores a new
                // object only if none is there yet.
                if (_syncRoot == null)
                {
                    _itemsLock.EnterReadLock();
                    try
                    {
                        if (_items is ICollection c)
                        {
                            _syncRoot = c.SyncRoot;
                        }
                        else
                        {
                            Interlocked.CompareExchange(ref _syncRoot, new object(), null);
                        }
                    }
                    finally
                    {
                        _itemsLock.ExitReadLock();
                    }
                }
                return _syncRoot;
            }
        }
        /// <summary>
        /// Read under the read lock. If Dispose has disposed the lock, a new lock is created and
        /// used, so Count keeps working afterwards.
        /// </summary>
        public int Count
        {
            get
            {
                try
                {
                    _itemsLock.EnterReadLock();
                }
                catch (ObjectDisposedException)
                {
                    _itemsLockStore = new ReaderWriterLockSlim();
                    _itemsLock.EnterReadLock();
                }
                try
                {
                    return _items.Count;
                }
                finally
                {
                    _itemsLock.ExitReadLock();
                }
            }
            // The assigned value is ignored. Assigning only raises a Count property change, which
            // makes bindings re-read Count.
            set
            {
                OnPropertyChanged("Count");
            }
        }
        public T this[int index]
        {
            get
            {
                _itemsLock.EnterReadLock();
                try
                {
                    // CheckIndex accepts index == Count, so that case reaches the inner list,
                    // which throws ArgumentOutOfRangeException.
                    CheckIndex(index);
                    return _items[index];
                }
                finally
                {
                    _itemsLock.ExitReadLock();
                }
            }
            set
            {
                T item;
                // Any failed check throws and leaves the list unchanged. This covers a read-only
                // list, a bad index, reentrancy, and index == Count, which passes CheckIndex but
                // fails in the getter.
                CheckIsReadOnly();
                CheckIndex(index);
                CheckReentrancy();
                // The getter takes and releases the read lock before the write lock is entered.
                // The old item becomes the OldItems of the Replace event, so its handlers are
                // detached there.
                item = this[index];
                _itemsLock.EnterWriteLock();
                try
                {
                    _items[index] = value;
                }
                finally
                {
                    _itemsLock.ExitWriteLock();
                }
                // No Count change is raised, because replacing keeps the length.
                OnPropertyChanged("Item[]");
                OnCollectionChanged(NotifyCollectionChangedAction.Replace, item, value, index);
            }
        }
        object IList.this[int index]
        {
            // A value that does not cast to T comes out as ArgumentException, as the non-generic
            // IList contract expects.
            get { return this[index]; }
            set
            {
                try
                {
                    this[index] = (T)value;
                }
                catch (InvalidCastException)
                {
                    throw new ArgumentException("'value' is the wrong type");
                }
            }
        }

        #endregion IList<T> Members

        #endregion Interfaces
        #region Publicators

        #region "Compatible with Windows 8/Python"

        /// <summary>
        /// This will cause GUI elements to refresh their content. ObservableList doesnt support
        /// every kind of linq methods; use all kind of Linq extensions next to sendGUIRefresh
        /// to force controls updating their content.
        /// </summary>
        public void SendGuiRefresh(bool sendReset = false)
        {
            // These property changes do not touch the list. With sendReset, the Reset also goes
            // through OnCollectionChanged, so collection listeners rebuild from the current
            // contents.
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");

            if (sendReset)
            { OnCollectionReset(); }
        }

        #endregion "Compatible with Windows 8/Python"
        /// <summary>
        /// Increments the shared busy count and returns the monitor, whose Dispose decrements it.
        /// Used in a using block, so the count drops even if the loop exits through an exception.
        /// </summary>
        private IDisposable BlockReentrancy()
        {
            _monitor.Enter();
            return _monitor;
        }
        /// <summary>
        /// Accepts 0 through Count inclusive, so an append position passes. With 3 items, indices 0
        /// to 3 pass and -1 or 4 throws. Reading or removing at Count then fails in the inner list.
        /// </summary>
        private void CheckIndex(int index)
        {
            if (index < 0 || index > _items.Count)
            {
                throw new ArgumentOutOfRangeException();
            }
        }
        private void CheckIsReadOnly()
        {
            if (_items.IsReadOnly)
            {
                throw new NotSupportedException("Collection is readonly");
            }
        }
        /// <summary>
        /// Reads the busy count that BlockReentrancy raises. Most mutators call this inside the
        /// write lock, so a refusal still releases the lock through their finally.
        /// </summary>
        private void CheckReentrancy()
        {
            if (_monitor.Busy)
            {
                // we can allow changes if there's only one listener - the problem
                // only arises if reentrant changes make the original event args
                // invalid for later listeners.  This keeps existing code working
                // (e.g. Selector.SelectedItems).
                if ((CollectionChanged != null) && (CollectionChanged.GetInvocationList().Length > 1))
                {
                    throw new InvalidOperationException("SynchronizedObservableCollection reentrancy not allowed");
                }
            }
        }
        /// <summary>
        /// Accepts any T instance, and accepts null only when T is a reference or nullable type,
        /// since default(T) == null holds just for those. For T = int, a null value returns false,
        /// so IList.Contains gives false and IList.IndexOf gives -1 without casting.
        /// </summary>
        private static bool IsCompatibleObject(object value)
        {
            return ((value is T) || ((value == null) && (default(T) == null)));
        }
        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));
        }
        /// <summary>
        /// Move form: the item, its new index, then its old index.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index, int oldIndex)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index, oldIndex));
        }
        /// <summary>
        /// oldItem and newItem are passed in swapped order because the framework's Replace
        /// constructor takes the new item first.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object newItem, int index)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index));
        }
        /// <summary>
        /// Removed items are detached and added items attached before any listener runs. Each
        /// listener is then delivered on its own: ISynchronizeInvoke targets that need it get a
        /// blocking Invoke, DispatcherObject targets run inline on their own thread or get a queued
        /// Reset, and other targets go through the application dispatcher. Exceptions from a
        /// listener go to ExceptionHandler, so one failing listener does not stop the rest.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Reset args carry no items, which is why Clear detaches the items itself before
            // clearing.
            DetachItems(e.OldItems);
            AttachItems(e.NewItems);
            // The copied delegate fixes the listener set for this raise, even if handlers
            // subscribe or unsubscribe during the loop.
            var eh = CollectionChanged;
            if (eh != null)
            {
                // While this block is open the monitor is busy, so CheckReentrancy can refuse
                // edits made from inside a listener.
                using (BlockReentrancy())
                {
                    // The calling thread's dispatcher and the application dispatcher are read once
                    // and reused for every listener.
                    var dispatcher = Dispatcher.CurrentDispatcher;
                    var currentDispatcher = Application.Current?.Dispatcher;


                    foreach (Delegate k in eh.GetInvocationList())
                    {
                        var nh = (NotifyCollectionChangedEventHandler)k;
                        // For targets such as Windows Forms controls, Invoke runs the handler on
                        // the control's thread and waits. The continue skips the dispatcher
                        // routing below.
                        if (nh.Target is ISynchronizeInvoke isync && isync.InvokeRequired)
                        {
                            try
                            {
                                isync.Invoke(nh, new object[] { this, e });
                            }
                            catch (Exception er)
                            {
                                ExceptionHandler.HandleException(er, "Invoker Error 1", this);
                            }
                            continue;
                        }

                        try
                        {
                            if (nh.Target is System.Windows.Threading.DispatcherObject xp)
                            {
                                if (xp.Dispatcher != null)
                                {
                                    // On the target's own thread, the original args are delivered
                                    // at once.
                                    if (xp.Dispatcher.CheckAccess())
                                    {
                                        nh(this, e);
                                    }
                                    else
                                    {
                                        // From another thread, the target gets a Reset at
                                        // Background priority instead of e, so when the queued
                                        // call runs it re-reads the whole list rather than
                                        // receiving the original item and index.
                                        xp.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                        {
                                            try
                                            {
                                                var reset = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                                                nh(this, reset);
                                            }
                                            catch (Exception er)
                                            {
                                                ExceptionHandler.HandleException(er, "Invoker Error 2", this);
                                            }
                                        }
                                        ));
                                    }
                                }
                            }
                            else if (dispatcher != null && dispatcher.CheckAccess() && currentDispatcher != null)
                            {
                                // Dispatcher.CurrentDispatcher creates a dispatcher for the
                                // calling thread if it has none, so the check above passes on any
                                // thread. Handlers whose target is not a DispatcherObject are then
                                // posted to the application dispatcher at Background priority and
                                // run after this method has returned. Without an application they
                                // run at once on this thread.
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    try
                                    {
                                        nh(this, e);
                                    }
                                    catch (Exception ex)
                                    {
                                        ExceptionHandler.HandleException(ex, "Invoker Error 3", this);
                                    }
                                }
                                ));
                            }
                            else if (currentDispatcher != null && currentDispatcher.CheckAccess())
                            {
                                nh(this, e);
                            }
                            else if (currentDispatcher != null && currentDispatcher.Thread != Thread.CurrentThread)
                            {
                                currentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    try
                                    {
                                        nh(this, e);
                                    }
                                    catch (Exception ex)
                                    {
                                        ExceptionHandler.HandleException(ex, "Invoker Error 4", this);
                                    }
                                }
                                ));
                            }
                            else
                            {
                                nh(this, e);
                            }
                        }
                        catch (Exception exx)
                        {
                            // Catches synchronous failures of inline calls and of the queuing
                            // calls. Failures inside queued calls are caught by their own lambdas.
                            ExceptionHandler.HandleException(exx, "Invoker Error 5", this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A Count change is raised first. Listeners are called by the same per-thread rules as
        /// CollectionChanged, except that a DispatcherObject target on another thread gets a
        /// parameterized Reset args without item or values instead of e.
        /// </summary>
        public void OnCollectionChangedParamterized(NotifyCollectionChangedParameterizedEventArgs e)
        {
            // Raised on every call, before any listener runs, even though a parameterized Reset
            // from an item change leaves the length as it is.
            OnPropertyChanged("Count");
            var eh = CollectionChangedParameterized;
            if (eh != null)
            {
                // Uses the same busy count as the CollectionChanged raisers, so an edit made from
                // a parameterized listener is checked against the number of CollectionChanged
                // listeners.
                using (BlockReentrancy())
                {
                    var dispatcher = Dispatcher.CurrentDispatcher;
                    var currentDispatcher = Application.Current?.Dispatcher;
                    foreach (Delegate k in eh.GetInvocationList())
                    {
                        var nh = (NotifyCollectionChangedParameterizedEventHandler)k;
                        if (nh.Target is ISynchronizeInvoke isync && isync.InvokeRequired)
                        {
                            try
                            {
                                isync.Invoke(nh, new object[] { this, e });
                            }
                            catch (Exception er)
                            {
                                ExceptionHandler.HandleException(er, "Invoker Error 1", this);
                            }
                            continue;
                        }

                        try
                        {
                            if (nh.Target is System.Windows.Threading.DispatcherObject xp)
                            {
                                if (xp.Dispatcher != null)
                                {
                                    if (xp.Dispatcher.CheckAccess())
                                    {
                                        nh(this, e);
                                    }
                                    else
                                    {
                                        xp.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                        {
                                            try
                                            {
                                                var reset = new NotifyCollectionChangedParameterizedEventArgs(NotifyCollectionChangedAction.Reset, null, null, null, null);
                                                nh(this, reset);
                                            }
                                            catch (Exception er)
                                            {
                                                ExceptionHandler.HandleException(er, "Invoker Error 2", this);
                                            }
                                        }
                                        ));
                                    }
                                }

                            }
                            else if (dispatcher.CheckAccess() && currentDispatcher != null)
                            {
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    try
                                    {
                                        nh(this, e);
                                    }
                                    catch (Exception er)
                                    {
                                        ExceptionHandler.HandleException(er, "Invoker Error 3", this);
                                    }
                                }
                                ));
                            }
                            else
                            {
                                // With no application dispatcher, the listener runs inline on the
                                // calling thread.
                                if (currentDispatcher == null || currentDispatcher.CheckAccess())
                                {
                                    nh(this, e);
                                }
                                else if (currentDispatcher.Thread != Thread.CurrentThread)
                                {
                                    currentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                    {
                                        try
                                        {
                                            nh(this, e);
                                        }
                                        catch (Exception er)
                                        {
                                            ExceptionHandler.HandleException(er, "Invoker Error 4", this);
                                        }
                                    }
                                    ));
                                }
                                else
                                {
                                    nh(this, e);
                                }
                            }
                        }
                        catch (Exception er)
                        {
                            ExceptionHandler.HandleException(er, "Invoker Error 5", this);
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Reset args have no old or new items, so this call attaches and detaches nothing.
        /// </summary>
        private void OnCollectionReset()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        /// <summary>
        /// The new modifier hides a base member of the same name, so property changes raised inside
        /// this class go to this class's PropertyChanged event.
        /// </summary>
        private new void OnPropertyChanged(string propertyName) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        /// <summary>
        /// Property changes are not routed through dispatchers. ISynchronizeInvoke targets that
        /// need it get a blocking Invoke and all others run inline on the calling thread. An
        /// exception from a handler reaches the caller of the mutating method after the list has
        /// already changed.
        /// </summary>
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var eh = PropertyChanged;
            if (eh != null)
            {
                foreach (PropertyChangedEventHandler i in eh.GetInvocationList())
                {
                    if (i.Target is ISynchronizeInvoke isync && isync.InvokeRequired)
                    {
                        isync.Invoke(i, new object[] { this, e });
                        continue;
                    }
                    i(this, e);
                }
            }
        }
        #region Compatible with Windows 7/C#
        /// <summary>
        /// Removes from the end one item at a time, and each removal raises its own Remove event.
        /// With 5 items and maxcount 3, indices 4 then 3 are removed. A maxcount of zero or below
        /// empties the list.
        /// </summary>
        public void Trim(int maxcount)
        {
            while (this.Count > maxcount)
            {
                RemoveAt(this.Count - 1);
            }
        }
        /// <summary>
        /// Moves the item at the specified index to a new location in the collection.
        /// </summary>
        /// <param name="oldIndex">The old index for the item.</param>
        /// <param name="newIndex">The new index for item.</param>
        protected virtual void MoveItem(int oldIndex, int newIndex)
        {

            // Example: [a, b, c, d] with MoveItem(0, 2) removes a, giving [b, c, d], then inserts
            // at 2, giving [b, c, a, d]. newIndex counts positions after the removal, so it must be
            // below Count.
            _itemsLock.EnterWriteLock();
            T item;
            try
            {
                CheckIsReadOnly();
                // oldIndex == Count passes CheckIndex and then fails when _items[oldIndex] is
                // read, before anything is removed.
                CheckIndex(oldIndex);
                // Checked directly because CheckIndex would accept Count, and once an item is
                // removed Count is past the last valid insert position.
                if (newIndex < 0 || newIndex >= _items.Count)
                {
                    throw new ArgumentOutOfRangeException("newIndex");
                }
                CheckReentrancy();
                item = _items[oldIndex];
                _items.RemoveAt(oldIndex);
                _items.Insert(newIndex, item);

            }
            finally
            {
                _itemsLock.ExitWriteLock();
            }
            // Count is raised although a move keeps the length.
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            // Move args carry the item as both OldItems and NewItems, so its handlers are detached
            // and then attached again, in that order.
            OnCollectionChanged(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex);
        }

        /// <summary>
        /// Move an item from an index to another
        /// </summary>
        /// <param name="oldindex">Old index</param>
        /// <param name="newindex">New index</param>
        public void Move(int oldindex, int newindex)
        {
            // Public entry point. A subclass changes move behaviour by overriding MoveItem.
            MoveItem(oldindex, newindex);
        }

        /// <summary>
        /// Returns a lazy ordering and leaves the list itself as it is. Each enumeration takes a
        /// fresh snapshot and draws new keys from the same Random, so enumerating the result twice
        /// can give two different orders.
        /// </summary>
        public IEnumerable<T> Shuffle(int seed)
        {
            var rnd = new Random(seed);
            return this.OrderBy(item => rnd.Next());
        }

        public IEnumerable<T> Shuffle(Random rnd)
        {
            // Shares the caller's Random, so the order also depends on draws made with it before
            // and after.
            return this.OrderBy(item => rnd.Next());
        }

        public void Sort(IComparer<T> comparer)
        {
            // Sorts a snapshot, then LoadFrom clears and refills the list. Listeners see a Reset
            // and one multi-item Add rather than Move events, and items are detached and attached
            // again along the way.
            var lst = this.ToList();
            lst.Sort(comparer);
            this.LoadFrom(lst);
        }
        public void Sort(Comparison<T> comparison)
        {
            var lst = this.ToList();
            lst.Sort(comparison);
            this.LoadFrom(lst);
        }
        public void Sort()
        {
            // Uses the default comparer for T. List<T>.Sort throws InvalidOperationException when
            // T has none, and that happens before the list is touched.
            var lst = this.ToList();
            lst.Sort();
            this.LoadFrom(lst);
        }

        public void Replace(T olditem, T newitem)
        {
            // Replaces only the first match, at the same position, raising a Remove event and then
            // an Add event. An absent olditem makes newitem append instead. IndexOf, RemoveAt and
            // Insert each take the lock separately.
            var ix = IndexOf(olditem);
            if (ix == -1)
            {
                Add(newitem); return;
            }
            RemoveAt(ix);
            Insert(ix, newitem);
        }

        /// <summary>
        /// Removes all items that matches given expression 
        /// </summary>
        /// <param name="match"></param>
        /// <returns>Removed count</returns>
        public int RemoveAll(Predicate<T> match, bool notificate = true)
        {
            // Walks from the last index down, so removing item i does not shift the indices still
            // to be visited. With [1, 2, 3, 4] and a match on even numbers, index 3 and then index
            // 1 are removed and 2 is returned.
            int k = 0;
            for (int i = Count - 1; i >= 0; i--)
            {
                T item = this[i];
                if (match(item))
                {
                    // With notificate false, the removals raise no events.
                    RemoveAt(i, notificate);
                    k++;
                }
            }
            return k;
        }

        public void AddWithoutNotificationIfNotExists(T item)
        {
            // The check and the add take the lock separately. No events are raised and the item is
            // not attached for property changes.
            if (!this.Contains(item))
            { this.AddWithoutNotification(item); }
        }

        public void AddIfNotExists(T item)
        {
            // Contains uses the default equality of T. Each item that is added raises its own Add
            // event.
            if (!this.Contains(item))
            { this.Add(item); }
        }
        public void AddIfNotExists(IEnumerable<T> items)
        {
            // Each element is checked against the list as it stands at that moment, so an element
            // repeated in items is added only once.
            foreach (var it in items)
            {
                this.AddIfNotExists(it);
            }
        }
        public void Remove(IEnumerable<T> items)
        {
            // Removes the first occurrence of each element and skips elements that are not found.
            // A repeated element removes one more occurrence each time it appears.
            foreach (var it in items)
            {
                this.Remove(it);
            }
        }
        public void LoadFrom(IEnumerable<T> items)
        {
            // Clear raises a Reset before the new items are added. Null or empty items leave the
            // list just cleared.
            this.Clear();
            this.Add(items);
        }

        public void Add(IEnumerable<T> items)
        {
            // Null and empty input return before any lock or event.
            if (items == null) { return; }
            // ToList enumerates a lazy sequence once, and the same list is then the event's
            // NewItems.
            var nitems = items.ToList();
            if (nitems.Count == 0) { return; }
            _itemsLock.EnterWriteLock();
            // co is read once the write lock is held, so the new items go after the last existing
            // item even when other threads are writing.
            var co = _items.Count;
            try
            {
                CheckIsReadOnly();
                CheckReentrancy();
                for (int i = 0; i < nitems.Count; i++)
                {
                    _items.Insert(i + co, nitems[i]);
                }
            }
            finally
            {
                _itemsLock.ExitWriteLock();
            }
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            // WPF collection views do not accept range actions, so this one Add for all items goes
            // through OnCollectionChangedMultiItem, which refreshes views instead of passing them
            // the args.
            OnCollectionChangedMultiItem(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, nitems));

        }

        /// <summary>
        /// Attaches and detaches like OnCollectionChanged. Listeners whose target is a
        /// CollectionView are never handed e: they are refreshed, and any exception from that is
        /// discarded. Other listeners follow the same routing as OnCollectionChanged, including a
        /// queued Reset for a DispatcherObject on another thread.
        /// </summary>
        protected virtual void OnCollectionChangedMultiItem(NotifyCollectionChangedEventArgs e)
        {
            DetachItems(e.OldItems);
            AttachItems(e.NewItems);
            var eh = CollectionChanged;
            if (eh != null)
            {
                using (BlockReentrancy())
                {
                    var dispatcher = Dispatcher.CurrentDispatcher;
                    var currentDispatcher = Application.Current?.Dispatcher;
                    foreach (NotifyCollectionChangedEventHandler nh in eh.GetInvocationList())
                    {
                        var isync = nh.Target as ISynchronizeInvoke;

                        // A CollectionView is a DispatcherObject, so the view is refreshed on its
                        // own thread or queued there at Background priority.
                        if (nh.Target is CollectionView cv)
                        {
                            try
                            {
                                if (nh.Target is System.Windows.Threading.DispatcherObject xp)
                                {
                                    if (xp.Dispatcher != null)
                                    {
                                        if (xp.Dispatcher.CheckAccess())
                                        {
                                            cv.Refresh();
                                        }
                                        else
                                        {
                                            xp.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                            {
                                                try
                                                {
                                                    cv.Refresh();
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }
                                            ));
                                        }
                                    }

                                }
                                else if (dispatcher.CheckAccess())
                                {
                                    dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                    {
                                        cv.Refresh();
                                    }
                                    ));
                                }
                                else
                                {
                                    if (currentDispatcher.CheckAccess())
                                    {
                                        cv.Refresh();
                                    }
                                    else if (currentDispatcher.Thread != Thread.CurrentThread)
                                    {
                                        currentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                        {
                                            cv.Refresh();
                                        }
                                        ));
                                    }
                                    else
                                    {
                                        cv.Refresh();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            continue;
                        }
                        // From here on, non-view listeners are handled as in OnCollectionChanged.
                        if (isync != null && isync.InvokeRequired)
                        {
                            try
                            {
                                isync.Invoke(nh, new object[] { this, e });
                            }
                            catch (Exception er)
                            {
                                ExceptionHandler.HandleException(er, "Invoker Error 1", this);
                            }
                            continue;
                        }

                        try
                        {
                            if (nh.Target is System.Windows.Threading.DispatcherObject xp)
                            {
                                if (xp.Dispatcher != null)
                                {
                                    if (xp.Dispatcher.CheckAccess())
                                    {
                                        nh(this, e);
                                    }
                                    else
                                    {
                                        xp.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                        {
                                            try
                                            {
                                                var reset = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                                                nh(this, reset);
                                            }
                                            catch (Exception er)
                                            {
                                                ExceptionHandler.HandleException(er, "Invoker Error 2", this);
                                            }
                                        }
                                        ));
                                    }
                                }

                            }
                            else if (dispatcher != null && dispatcher.CheckAccess() && currentDispatcher != null)
                            {
                                // As in OnCollectionChanged: a dispatcher made for a worker thread
                                // never runs, so the call goes to the application dispatcher.
                                currentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    nh(this, e);
                                }
                                ));
                            }
                            else
                            {
                                if (currentDispatcher != null && currentDispatcher.CheckAccess())
                                {
                                    nh(this, e);
                                }
                                else if (currentDispatcher != null && currentDispatcher.Thread != System.Threading.Thread.CurrentThread)
                                {
                                    currentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                    {
                                        nh(this, e);
                                    }
                                    ));
                                }
                                else
                                {
                                    nh(this, e);
                                }
                            }
                        }
                        catch (Exception exx)
                        {
                            ExceptionHandler.HandleException(exx, "Invoker Error 5", this);
                        }
                    }


                }
            }
        }

        #endregion Compatible with Windows 7/C#

        #endregion Publicators

        #region IList<T> Members

        #region Terminators

        public void Add(T item)
        {
            _itemsLock.EnterWriteLock();
            // co is read after the write lock is taken. Inserting at co appends, and co is also
            // the index reported in the Add event.
            var co = _items.Count;
            try
            {
                CheckIsReadOnly();
                CheckReentrancy();
                _items.Insert(co, item);
            }
            finally
            {
                _itemsLock.ExitWriteLock();
            }
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, co);
        }

        /// <summary>
        /// Same checks and append as Add, but no property or collection events and no item
        /// attaching. Bound views see the item only after a later notification such as
        /// SendGuiRefresh(true).
        /// </summary>
        public void AddWithoutNotification(T item)
        {
            _itemsLock.EnterWriteLock();
            var co = _items.Count;
            try
            {

                CheckIsReadOnly();
                CheckReentrancy();
                _items.Insert(co, item);
            }
            finally
            {
                _itemsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the index where the item went, as the IList contract requires. The cast runs
        /// inside the write lock. A wrong type is rethrown as ArgumentException, and finally still
        /// releases the lock.
        /// </summary>
        int IList.Add(object value)
        {
            _itemsLock.EnterWriteLock();
            var co = _items.Count;

            T item;
            try
            {
                CheckIsReadOnly();
                CheckReentrancy();
                item = (T)value;
                _items.Insert(co, item);
            }
            catch (InvalidCastException)
            {
                throw new ArgumentException("'value' is the wrong type");
            }
            finally
            {
                _itemsLock.ExitWriteLock();
            }
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, co);
            return co;
        }

        /// <summary>
        /// Like Count, it recovers from a disposed lock by creating a new one, so Clear still works
        /// after Dispose.
        /// </summary>
        public void Clear()
        {
            try
            {
                _itemsLock.EnterWriteLock();
            }
            catch (System.ObjectDisposedException)
            {
                _itemsLockStore = new ReaderWriterLockSlim();
                _itemsLock.EnterWriteLock();
            }
            try
            {
                CheckIsReadOnly();
                CheckReentrancy();
                // Handlers are detached from a copy here because the Reset raised below has no
                // OldItems and would detach nothing.
                DetachItems(_items.ToList());
                _items.Clear();
            }
            finally
            {
                _itemsLock.ExitWriteLock();
            }
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            OnCollectionReset();
        }

        public void CopyTo(T[] array, int index)
        {
            _itemsLock.EnterReadLock();
            try
            {
                // The inner list validates the array, index and free space.
                _items.CopyTo(array, index);
            }
            finally
            {
                _itemsLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Validates in this order: null, rank, lower bound, index, space. It then copies straight
        /// into a T[], or otherwise copies element by element into an object array.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            _itemsLock.EnterReadLock();
            try
            {
                if (array == null)
                    throw new ArgumentNullException("array", "'array' cannot be null");

                if (array.Rank != 1)
                    throw new ArgumentException("Multidimension arrays are not supported", "array");

                if (array.GetLowerBound(0) != 0)
                    throw new ArgumentException("Non-zero lower bound arrays are not supported", "array");

                if (index < 0)
                    throw new ArgumentOutOfRangeException("index", "'index' is out of range");

                // A 5-slot array with index 3 has room for 2 items, so a list of 3 throws here.
                if (array.Length - index < _items.Count)
                    throw new ArgumentException("Array is too small");

                if (array is T[] tArray)
                {
                    _items.CopyTo(tArray, index);
                    return;
                }

                var targetType = array.GetType().GetElementType();
                var sourceType = typeof(T);
                // The element types must be related in one direction or the other. A list of
                // string may copy into object[], and a list of object may copy into string[] as
                // long as each element is a string.
                if (!(targetType.IsAssignableFrom(sourceType) || sourceType.IsAssignableFrom(targetType)))
                {
                    throw new ArrayTypeMismatchException("Invalid array type");
                }

                var objects = array as object[];
                // Value-type arrays are not object[]. A list of object passes the type test
                // against int[], but it throws here.
                if (objects == null)
                {
                    throw new ArrayTypeMismatchException("Invalid array type");
                }
                var count = _items.Count;
                try
                {
                    for (int i = 0; i < count; i++)
                    {
                        objects[index++] = _items[i];
                    }
                }
                catch (ArrayTypeMismatchException)
                {
                    // Thrown partway through a copy when an element does not fit the covariant
                    // array. Elements written before it stay in the array.
                    throw new ArrayTypeMismatchException("Invalid array type");
                }
            }
            finally
            {
                _itemsLock.ExitReadLock();
            }
        }

        public bool Contains(T item)
        {
            _itemsLock.EnterReadLock();
            try
            {
                return _items.Contains(item);
            }
            finally
            {
                _itemsLock.ExitReadLock();
            }

        }

        bool IList.Contains(object value)
        {
            bool result;
            if (IsCompatibleObject(value))
            {
                _itemsLock.EnterReadLock();
                try
                {
                    // The cast is done only after IsCompatibleObject, so a null value type or a
                    // foreign type never reaches it.
                    result = _items.Contains((T)value);
                }
                finally
                {
                    _itemsLock.ExitReadLock();
                }
            }
            else
            {
                return false;
            }
            return result;
        }

        /// <summary>
        /// Returns an enumerator over a copy made under the read lock. The lock is held only while
        /// copying, so a loop body can edit the list without invalidating the enumeration.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            _itemsLock.EnterReadLock();
            try
            {
                return _items.ToList().GetEnumerator();
            }
            finally
            {
                _itemsLock.ExitReadLock();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            _itemsLock.EnterReadLock();
            try
            {
                return _items.ToList().GetEnumerator();
            }
            finally
            {
                _itemsLock.ExitReadLock();
            }
        }

        public int IndexOf(T item)
        {
            _itemsLock.EnterReadLock();
            try
            {
                return _items.IndexOf(item);
            }
            finally
            {
                _itemsLock.ExitReadLock();
            }
        }

        int IList.IndexOf(object value)
        {
            int result;
            if (IsCompatibleObject(value))
            {
                _itemsLock.EnterReadLock();
                try
                {
                    result = _items.IndexOf((T)value);
                }
                finally
                {
                    _itemsLock.ExitReadLock();
                }
            }
            else
            {
                return -1;
            }
            return result;
        }
        public void Insert(int index, T item)
        {
            // The index is checked only when the list has items. On an empty list any index
            // reaches the inner list, which accepts only 0. Because CheckIndex accepts Count,
            // inserting at Count appends.
            _itemsLock.EnterWriteLock();
            try
            {
                CheckIsReadOnly();
                if (_items.Count > 0)
                {
                    CheckIndex(index);
                }
                CheckReentrancy();
                _items.Insert(index, item);
            }
            finally
            {
                _itemsLock.ExitWriteLock();
            }
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
        }

        void IList.Insert(int index, object value)
        {
            try
            {
                Insert(index, (T)value);
            }
            catch (InvalidCastException)
            {
                throw new ArgumentException("'value' is the wrong type");
            }
        }

        /// <summary>
        /// Holds the upgradeable read lock while searching, so no writer can change the list
        /// between IndexOf and RemoveAt. It then upgrades to the write lock for the removal. Only
        /// one thread holds the upgradeable lock at a time, so concurrent Remove calls run one
        /// after another.
        /// </summary>
        public bool Remove(T item)
        {
            _itemsLock.EnterUpgradeableReadLock();
            T rm;
            int k;
            try
            {
                CheckIsReadOnly();
                k = _items.IndexOf(item);
                if (k < 0)
                {
                    // Returning inside try still runs the finally, so the upgradeable lock is
                    // released. A missing item raises no events.
                    return false;
                }
                _itemsLock.EnterWriteLock();
                try
                {
                    CheckReentrancy();
                    rm = _items[k];
                    _items.RemoveAt(k);
                }
                finally
                {
                    _itemsLock.ExitWriteLock();
                }
            }
            finally
            {
                _itemsLock.ExitUpgradeableReadLock();
            }
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            // The removed item is put in OldItems, so its property handlers are detached.
            OnCollectionChanged(NotifyCollectionChangedAction.Remove, rm, k);
            return true;
        }

        /// <summary>
        /// Same locking and search as Remove, but no events are raised and the item's handlers are
        /// not detached.
        /// </summary>
        public bool RemoveWithoutNotification(T item)
        {
            _itemsLock.EnterUpgradeableReadLock();
            try
            {
                CheckIsReadOnly();
                int k = _items.IndexOf(item);
                if (k < 0)
                {
                    return false;
                }
                _itemsLock.EnterWriteLock();
                try
                {
                    CheckReentrancy();
                    _items.RemoveAt(k);
                }
                finally
                {
                    _itemsLock.ExitWriteLock();
                }
            }
            finally
            {
                _itemsLock.ExitUpgradeableReadLock();
            }
            return true;
        }

        void IList.Remove(object value)
        {
            // An incompatible value is ignored without an exception.
            if (IsCompatibleObject(value))
            {
                Remove((T)value);
            }
        }

        public void RemoveAt(int index)
        {
            RemoveAt(index, true);
        }

        public void RemoveAt(int index, bool notificate)
        {
            _itemsLock.EnterWriteLock();
            T item;
            try
            {
                CheckIsReadOnly();
                // index == Count passes CheckIndex and then throws from _items[index] before
                // anything is removed.
                CheckIndex(index);
                CheckReentrancy();
                item = _items[index];
                _items.RemoveAt(index);
            }
            finally
            {
                _itemsLock.ExitWriteLock();
            }
            // With notificate false, nothing is raised and the removed item's handlers stay
            // attached.
            if (notificate)
            {
                OnPropertyChanged("Count");
                OnPropertyChanged("Item[]");
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
            }
        }

        #endregion Terminators

        #endregion IList<T> Members

        #region Event handlers

        /// <summary>
        /// An item implementing both interfaces gets both hooks. Hooks are added per occurrence, so
        /// an item present twice is subscribed twice and raises two events per change.
        /// </summary>
        private void AttachItems(System.Collections.IList items)
        {
            if (items == null) { return; }
            foreach (object i in items)
            {
                if (i is INotifyPropertyChangedExtended pc)
                {
                    pc.PropertyChangedExtended += item_PropertyChangedExtended;
                }

                if (i is System.ComponentModel.INotifyPropertyChanged pc2)
                {
                    pc2.PropertyChanged += item_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Removing a handler that is not subscribed has no effect, so detaching items that were
        /// never attached changes nothing.
        /// </summary>
        private void DetachItems(System.Collections.IList items)
        {
            if (items == null) { return; }
            foreach (object i in items)
            {
                if (i is INotifyPropertyChangedExtended pc)
                {
                    pc.PropertyChangedExtended -= item_PropertyChangedExtended;
                }

                if (i is System.ComponentModel.INotifyPropertyChanged pc2)
                {
                    pc2.PropertyChanged -= item_PropertyChanged;
                }
            }
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (HandleItemPropertyChanged)
            {
                // The sender and property name are dropped. Listeners get only a Reset, and since
                // Reset carries no items nothing is attached or detached.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private void item_PropertyChangedExtended(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (HandleItemPropertyChanged)
            {
                // The same item object appears as sender in the args, so a listener can tell which
                // item and property changed without rereading the list.
                OnCollectionChangedParamterized(new NotifyCollectionChangedParameterizedEventArgs(NotifyCollectionChangedAction.Reset, sender, args.PropertyName, args.OldValue, args.NewValue));
            }
        }

        #endregion Event handlers

        #region Custom list data methods (independent from ArrayList/List)

        #region Compatible with Windows 8

        public int FindIndex(Predicate<T> match)
        {
            // Searches the whole list from index 0.
            return this.FindIndex(0, match);
        }

        /// <summary>
        /// startIndex may equal Count; the loop then does not run and -1 is returned. On an empty
        /// list only 0 is accepted.
        /// </summary>
        public int FindIndex(int startIndex, Predicate<T> match)
        {
            _itemsLock.EnterReadLock();
            try
            {
                this.CheckIndex(startIndex);
                for (int k = startIndex; k < this._items.Count; k++)
                {
                    // match must not edit this list. It runs under the read lock, and a
                    // ReaderWriterLockSlim in its default no-recursion mode throws
                    // LockRecursionException when the same thread asks for the write lock.
                    if (match(_items[k])) { return k; }
                }
                return -1;
            }
            finally
            {
                _itemsLock.ExitReadLock();
            }
        }
        public int FindLastIndex(Predicate<T> match)
        {
            // Searches the whole list from the last item back. On an empty list it passes
            // startIndex -1 and count 0, which returns -1.
            return this.FindLastIndex(this._items.Count - 1, this._items.Count, match);
        }

        public int FindLastIndex(int startIndex, Predicate<T> match)
        {
            // count is startIndex + 1, so the search runs from startIndex back to index 0.
            return this.FindLastIndex(startIndex, startIndex + 1, match);
        }

        /// <summary>
        /// Looks at count items, from startIndex down to startIndex - count + 1. For example,
        /// startIndex 5 and count 3 check 5, 4 and 3, with stop at 2. A count that reaches below
        /// index 0 throws.
        /// </summary>
        public int FindLastIndex(int startIndex, int count, Predicate<T> match)
        {
            _itemsLock.EnterReadLock();
            try
            {
                // On a non-empty list, CheckIndex rejects a negative startIndex and the next test
                // rejects startIndex == Count. On an empty list only -1 is allowed.
                if (this._items.Count > 0)
                {
                    this.CheckIndex(startIndex);
                }
                if (this._items.Count == 0)
                {
                    if (startIndex != -1)
                    {
                        throw new ArgumentOutOfRangeException("startIndex", "Index out of bounds");
                    }
                }
                else if (startIndex >= this._items.Count)
                {
                    throw new ArgumentOutOfRangeException("startIndex", "Index out of bounds");
                }
                if (count < 0 || startIndex - count + 1 < 0)
                {
                    throw new ArgumentOutOfRangeException("startIndex", "Index out of bounds");
                }
                int stop = startIndex - count;
                for (int k = startIndex; k > stop; k--)
                {
                    if (match(this._items[k])) { return k; }
                }
                return -1;
            }
            finally
            {
                _itemsLock.ExitReadLock();
            }
        }

        #endregion

        #endregion Custom list data methods (independent from ArrayList/List)

        /// <summary>
        /// Unhooks item handlers through a snapshot enumeration, then disposes the lock. Afterwards
        /// Count and Clear recreate the lock, while other members throw ObjectDisposedException
        /// from the disposed one.
        /// </summary>
        public void Dispose()
        {
            this.DetachItems(this);
            this._itemsLock.Dispose();
        }

        /// <summary>
        /// A shared counter, not a lock. Enter and Dispose change it atomically through
        /// Interlocked, and Busy is true while any raise is running on any thread, so raises on
        /// different threads subject each other's edits to CheckReentrancy.
        /// </summary>
        private class SimpleMonitor : IDisposable
        {
            public bool Busy => _busyCount > 0;
            public void Dispose()
            {
                Interlocked.Decrement(ref _busyCount);
            }
            public void Enter()
            {
                Interlocked.Increment(ref _busyCount);
            }
            int _busyCount;
        }



    }
}
