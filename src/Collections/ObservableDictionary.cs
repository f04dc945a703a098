 
/*
 * A Dictionary whose own Add and Remove raise CollectionChanged with the key/value pair. Because
 * those methods hide the base members rather than override them, calls made through a Dictionary
 * or interface reference raise nothing.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace BRARETEC.Collections
{
    public class ObservableDictionary<TKey,TValue> : Dictionary<TKey,TValue>,INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;


  

        new public void Add(TKey key, TValue value)
        {
            // A duplicate key throws here, before any event is raised.
            base.Add(key, value);
            if(CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
            }
        }


        new public void Remove(TKey obj)
        {
            // The value is read first so the Remove event can carry it. A missing key raises no
            // event.
            bool found = TryGetValue(obj, out TValue value);
            base.Remove(obj) ;
            if (found && CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(obj, value)));
            }
        }


        /// <summary>
        /// Copies the current values, in dictionary enumeration order, into a new list. Later
        /// changes to the dictionary do not reach the list.
        /// </summary>
        public ObservableList<TValue> ToList()
        {
            ObservableList<TValue> list = new ObservableList<TValue>();
            
            foreach(TValue item in Values)
            {
                list.Add(item);
            }

            return list;
        }
    }




    
}
