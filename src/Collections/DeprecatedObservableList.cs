/*
 * Extends ObservableCollection so that it also subscribes to change events on the items it holds,
 * and can turn those item changes into collection notifications. OnCollectionChanged is the single
 * point where handlers are attached or detached as items come and go. It then sends each
 * notification to every subscriber, and a subscriber that lives on another dispatcher or
 * synchronizing thread gets it asynchronously through BeginInvoke. SuppressNotifications lets
 * callers batch many edits: events are held back while it is set, and clearing it raises one
 * Reset. The bulk helpers (load, sort, remove-all, trim) work through the ordinary per-item Add,
 * RemoveAt and indexer paths, so every change still passes through OnCollectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;

namespace BRARETEC.Collections
{
    [Serializable]
    public class DeprecatedObservableList<T> : ObservableCollection<T>, IDisposable
    {
        /// <summary>
        /// The view is not serialized. It wraps this list and subscribes to its CollectionChanged,
        /// so it refreshes from the notifications this class raises.
        /// </summary>
        [NonSerialized]
        private ListCollectionView _view;

        /// <summary>
        /// The same view instance serves every binding that uses it, so sorting, filtering or
        /// grouping set on it applies to all of them.
        /// </summary>
        public ListCollectionView DefaultView
        {
            get
            {
                

                return _view;
            }
        }

     

        /// <summary>
        /// Only controls whether item property changes are forwarded as collection events. Item
        /// handlers are attached either way.
        /// </summary>
        public bool HandleItemPropertyChanged { get; set; }

        private bool _suppressNotifications;
        public bool SuppressNotifications
        {
            get { return _suppressNotifications; }
            // Setting false raises a Reset so listeners resynchronize after a batch, even if the
            // flag was already false. Setting true raises nothing.
            set 
            { 
                _suppressNotifications = value;
                if (_suppressNotifications) return;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

   
        public DeprecatedObservableList()
        {
            _view = new ListCollectionView(this);
            _suppressNotifications = false;
        }
        private string parent;
        /// <summary>
        /// parentname is only stored.
        /// </summary>
        public DeprecatedObservableList(bool handleItempropertyChanged, string parentname="")
        {
            _view = new ListCollectionView(this);
            HandleItemPropertyChanged = handleItempropertyChanged;
            this.parent = parentname;
            this._suppressNotifications = false;
        }

        /// <summary>
        /// HandleItemPropertyChanged and the view are set before LoadFrom, so the view sees the
        /// initial items arrive as Add notifications, unless it has not yet subscribed.
        /// </summary>
        public DeprecatedObservableList(IEnumerable<T> list,bool handleItempropertyChanged=false)
        {
            HandleItemPropertyChanged = handleItempropertyChanged;
            _suppressNotifications = false;
            _view = new ListCollectionView(this);
            this.LoadFrom(list);
        }






        /// <summary>
        /// Adds the items one at a time in sequence order, so each one raises its own Add
        /// notification and gets its handlers wired.
        /// </summary>
        public void Add(IEnumerable<T> list)
        {
            foreach(T item in list)
            {
                this.Add(item);
            }
        }

        public void AddIfNotExists(IEnumerable<T> list)
        {
             
            foreach (T item in list)
            {
                this.AddIfNotExists(item);
            }
        }


        /// <summary>
        /// Membership uses Contains, that is the default equality of T. Returns true only when the
        /// item was appended.
        /// </summary>
        public bool AddIfNotExists(T item)
        {
            if (this.Contains(item) ==false)
            {
                this.Add(item);
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Walks from the end so that a removal does not shift the indexes still to be visited. For
        /// [a, b, c] with a match on b: i=2 keeps c, i=1 removes b, i=0 keeps a, and the method
        /// returns 1.
        /// </summary>
        public int RemoveAll(Predicate<T> match)
        {
            int count = 0;
            for (int i = Count - 1; i >= 0; i--)
            {
                T item = Items[i];
                if (match(item))
                {
                    this.RemoveAt(i);
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// Remove takes out only the first equal occurrence, so an item listed once is removed once
        /// even if the list holds it twice.
        /// </summary>
        public void Remove(IEnumerable<T> list)
        {
            foreach (T item in list)
            {
                this.Remove(item);
            }
        }

        /// <summary>
        /// Drops items from the tail until at most maxCount remain and returns how many were
        /// removed. With 5 items and maxCount 3 it removes the last two and returns 2.
        /// </summary>
        public int Trim(int maxCount)
        {
            int i = 0;
            while(this.Count > maxCount)
            {
                this.RemoveAt(this.Count - 1);

                i++;
            }
            return i; 

        }

        /// <summary>
        /// A missing olditem is appended rather than ignored. Only the first equal occurrence is
        /// replaced.
        /// </summary>
        public void Replace(T olditem, T newitem)
        {
            int i = this.IndexOf(olditem);

            if(i == -1)
            {
                this.Add(newitem);
            }
            else
            { 
                // The indexer raises a Replace notification that carries both items, so
                // OnCollectionChanged detaches the old item and wires the new one.
                this[i] = newitem;
            }

        }



        /// <summary>
        /// Leaves the list untouched and returns a lazy sequence. The order is drawn only when the
        /// sequence is enumerated, and each enumeration draws new keys from the same Random.
        /// </summary>
        public System.Collections.Generic.IEnumerable<T> Shuffle()
        {
            Random rnd = new Random();
            return this.OrderBy(item => rnd.Next());
    

        }

        /// <summary>
        /// Sorts a copy, then reloads. Listeners therefore see one Reset followed by one Add per
        /// item, not a Move. List.Sort is not stable, so equal items may change places.
        /// </summary>
        public void Sort(IComparer<T> comparer)
        {
            List<T> tmp = this.ToList();
            tmp.Sort(comparer);
            this.LoadFrom(tmp);
        }

        public void Sort(Comparison<T> comparison)
        {
            List<T> tmp = this.ToList();
            tmp.Sort(comparison);
            this.LoadFrom(tmp);

        }

        public void Sort()
        {
            List<T> tmp = this.ToList();
            tmp.Sort();
            this.LoadFrom(tmp);
        }



        /// <summary>
        /// Clear comes first, so the old items are detached before the new ones are added and
        /// wired.
        /// </summary>
        public void LoadFrom(IEnumerable<T> list)
        {
            this.Clear();
            this.Add(list);

        }

        /// <summary>
        /// The Reset that Clear raises carries no old items, so the item handlers are detached
        /// here, by Dispose, before the items go.
        /// </summary>
        protected override void ClearItems()
        {
            CheckReentrancy();
            this.Dispose();
            base.ClearItems();
        }



        /// <summary>
        /// The event overrides the one in the base class and is kept out of serialization. Base
        /// OnCollectionChanged is never called, so subscribers are reached only through the loop
        /// below.
        /// </summary>
        [field:NonSerialized] public override event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Handler wiring runs before the suppression check. That keeps subscriptions in step with
        /// the contents even while notifications are held back.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            
            #region event wireup
            // Removing a handler that was never attached has no effect, so items detached earlier
            // by Dispose cause no error here.
            if(e.OldItems != null)
            {
                foreach (object oldItem in e.OldItems)
                {
                    if (oldItem is INotifyPropertyChangedExtended)
                    {
                        INotifyPropertyChangedExtended item = (INotifyPropertyChangedExtended)oldItem;
                        item.PropertyChangedExtended -= new PropertyChangedExtendedEventHandler(item_PropertyChangedExtended);
                    }

                    if (oldItem is INotifyPropertyChanged)
                    {
                        INotifyPropertyChanged item = (INotifyPropertyChanged)oldItem;
                        item.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
                    }


                }

            }

            if(e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    
                    // An item that implements both interfaces gets both handlers. If it raises
                    // both events for one change, listeners can receive a Reset and a
                    // parameterized event.
                    if (newItem is INotifyPropertyChangedExtended )
                    {
                        INotifyPropertyChangedExtended item = (INotifyPropertyChangedExtended)newItem;
                        
                        item.PropertyChangedExtended += new PropertyChangedExtendedEventHandler(item_PropertyChangedExtended);
                        

                    }

                    if (newItem is INotifyPropertyChanged)
                    {
                        INotifyPropertyChanged item = (INotifyPropertyChanged)newItem;
                        item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
                    }

                }


            }



            #endregion


            // The return statements inside the using block still dispose it, so the reentrancy
            // block is always released.
            using (BlockReentrancy())
            {
                if (_suppressNotifications) return;
                NotifyCollectionChangedEventHandler eh = CollectionChanged;
                if (eh != null)
                { 
                    try
                    {
                        // Each delegate is called on its own so that the thread of its target can
                        // be checked. A handler that throws is reported and the loop moves on to
                        // the rest.
                        foreach (NotifyCollectionChangedEventHandler d in eh.GetInvocationList())
                        {

                            try
                            {
                                if(d == null)continue;
                                // A DispatcherObject target such as the default view is called
                                // directly on its own thread. From any other thread it is queued
                                // at DataBind priority, so it may run after the list has changed
                                // again.
                                if (d.Target is DispatcherObject)
                                {
                                    var dispObj = (DispatcherObject)d.Target;
                                    if (dispObj.CheckAccess() == false)
                                    {
                                        dispObj.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, d,
                                                                       this, e);
                                    }
                                    else
                                    {
                                        d.Invoke(this, e);
                                    }
                                }
                                else if (d.Target is ISynchronizeInvoke)
                                {
                                    var synchObj = (ISynchronizeInvoke)d.Target;
                                    if (synchObj.InvokeRequired)
                                    {
                                        // Also asynchronous: the target may see a later state of
                                        // the list than the arguments describe.
                                        synchObj.BeginInvoke(d, new object[] { this, e });
                                    }
                                    else
                                    {
                                        d.Invoke(this, e);
                                    }
                                }
                                else
                                {
                                    d.Invoke(this, e);
                                }
                            }
                            catch (Exception exc)
                            {
                                Exceptions.ExceptionHandler.HandleException(exc, "NCC Handler", this);
                            }
                        }
                        return;
                    }
                    catch (Exception exc)
                    {
                        // Catches failures outside a single handler call, such as reading the
                        // invocation list, and reports them instead of letting them reach the code
                        // that changed the list.
                        Exceptions.ExceptionHandler.HandleException(exc, "NCC", this);
                    }
                }  
                 
            }
           


        }


        /// <summary>
        /// A second channel that reports a single item property change, with its name and old and
        /// new values, to subscribers.
        /// </summary>
        [field:NonSerialized()]
        public event NotifyCollectionChangedParameterizedEventHandler CollectionChangedParameterized;
        /// <summary>
        /// Unlike OnCollectionChanged it does no handler wiring, and it returns before doing
        /// anything when notifications are suppressed. Dispatch then follows the same per-delegate
        /// and thread rules.
        /// </summary>
        public void OnCollectionChangedParamterized(NotifyCollectionChangedParameterizedEventArgs e)
        {
            if (_suppressNotifications) return;
            // Raised through the base PropertyChanged event before the parameterized event, even
            // though the count has not changed.
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));

            using (BlockReentrancy())
            {
                NotifyCollectionChangedParameterizedEventHandler eh = CollectionChangedParameterized;
                if (eh != null)
                {
                    try
                    {
                       
                        foreach (NotifyCollectionChangedParameterizedEventHandler d in eh.GetInvocationList())
                        {

                            try
                            {
                                if (d == null) continue;
                                if (d.Target is DispatcherObject)
                                {
                                    var dispObj = (DispatcherObject)d.Target;
                                    if (dispObj.CheckAccess() == false)
                                    {
                                        dispObj.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, d,
                                                                       this, e);
                                    }
                                    else
                                    {
                                        d.Invoke(this, e);
                                    }
                                }
                                else if (d.Target is ISynchronizeInvoke)
                                {
                                    var synchObj = (ISynchronizeInvoke)d.Target;
                                    if (synchObj.InvokeRequired)
                                    {
                                        synchObj.BeginInvoke(d, new object[] { this, e });
                                    }
                                    else
                                    {
                                        d.Invoke(this, e);
                                    }
                                }
                                else
                                {
                                    d.Invoke(this, e);
                                }
                            }
                            catch (Exception exc)
                            {
                                Exceptions.ExceptionHandler.HandleException(exc, "NCC Handler", this);
                            }
                        }
                        return;
                    }
                    catch (Exception exc)
                    {
                        Exceptions.ExceptionHandler.HandleException(exc, "NCC", this);
                    }
                }
            }
        }

        /// <summary>
        /// Every property change of any wired item becomes a full Reset when forwarding is on, so
        /// bound views refresh completely.
        /// </summary>
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (HandleItemPropertyChanged == true)
            {
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private void item_PropertyChangedExtended(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (HandleItemPropertyChanged)
            {
                // The Reset action is required because the base event-args constructor that this
                // passes through accepts only Reset.
                this.OnCollectionChangedParamterized(new NotifyCollectionChangedParameterizedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset, sender, args.PropertyName, args.OldValue, args.NewValue));
            }
        }


        /// <summary>
        /// Detaches this list's handlers from the current items but keeps the items. Items added
        /// afterwards are wired again, and ClearItems relies on this before it empties the list.
        /// </summary>
        public void Dispose()
        {
            

            foreach (T item in this)
            {
                if (item is INotifyPropertyChangedExtended)
                {
                    INotifyPropertyChangedExtended x = (INotifyPropertyChangedExtended)item;
                    x.PropertyChangedExtended -= new PropertyChangedExtendedEventHandler(item_PropertyChangedExtended);
                }
                if (item is INotifyPropertyChanged)
                {
                    INotifyPropertyChanged x = (INotifyPropertyChanged)item;
                    x.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
                }
              }
        }

    }

    /// <summary>
    /// Carries the item that changed (Sender), the property name and the old and new values on top
    /// of the action. Every property is settable after construction.
    /// </summary>
    public class NotifyCollectionChangedParameterizedEventArgs : NotifyCollectionChangedEventArgs
    {
        private string propertyName;
        private object sender;

        private object oldvalue;
        private object newvalue;

        public string PropertyName
        {
            get { return propertyName; }
            set { propertyName = value; }
        }

        public object Sender
        {
            get { return sender; }
            set { sender = value; }
        }

        public object Oldvalue
        {
            get { return oldvalue; }
            set { oldvalue = value; }
        }

        public object Newvalue
        {
            get { return newvalue; }
            set { newvalue = value; }
        }
        public NotifyCollectionChangedParameterizedEventArgs(NotifyCollectionChangedAction action, object sender, string propertyname, object oldvalue, object newvalue) : base(action) {
            this.PropertyName = propertyname;
            this.Sender = sender;
            this.Oldvalue = oldvalue;
            this.Newvalue = newvalue;
        }
    }


}
