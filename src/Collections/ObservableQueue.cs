/*
 * Wraps Queue<T> so that enqueue, dequeue and clear raise collection-change notifications after
 * the base operation completes. These members hide the base ones with new, so calls made through a
 * Queue<T> reference raise no event.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace BRARETEC.Collections
{
    [Serializable]
    public class ObservableQueue<T> : Queue<T>, INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public new void Enqueue(T item)
        {
            base.Enqueue(item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        public new T Dequeue()
        {
            // On an empty queue the base call throws, so no Remove event is raised.
            var item = base.Dequeue();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,item));
            return item;
        }

        public new void Clear()
        {
            base.Clear();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

    }
}
