/*
 * Tests the observable collections by recording the CollectionChanged events they raise, and
 * checks sorting in both of its forms. It also tests RelayCommand, the reflection helper that
 * finds the types inheriting from a given type, and the descending list comparer.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Xunit;
using BRARETEC.Collections;
using BRARETEC.Core.Comparer;
using BRARETEC.MVVM;
using BRARETEC.Reflection;

namespace BRARETEC.Tests
{
    public class CollectionTests
    {
        [Fact]
        public void ObservableQueueRaisesAddRemoveAndReset()
        {
            var queue = new ObservableQueue<int>();
            var events = new List<string>();
            // A Reset event carries neither new nor old items, so the empty fallback makes it
            // record "Reset " with nothing after the space.
            queue.CollectionChanged += (s, e) => events.Add(e.Action + " " + string.Join(",", (e.NewItems ?? e.OldItems ?? new int[0]).Cast<int>()));

            queue.Enqueue(1);
            queue.Enqueue(2);
            Assert.Equal(1, queue.Dequeue());
            queue.Clear();
            // Dequeue on an empty queue throws and raises no event; the list below ends at Reset.
            Assert.Throws<InvalidOperationException>(() => queue.Dequeue());

            Assert.Equal(new[] { "Add 1", "Add 2", "Remove 1", "Reset " }, events);
        }

        [Fact]
        public void ObservableDictionaryRaisesAddAndRemove()
        {
            var dictionary = new ObservableDictionary<string, int>();
            var events = new List<string>();
            // Items are key/value pairs, which print as "[a, 1]".
            dictionary.CollectionChanged += (s, e) => events.Add(e.Action + " " + (e.NewItems ?? e.OldItems)[0]);

            dictionary.Add("a", 1);
            dictionary.Remove("a");
            // Removing a key that is absent raises no event.
            dictionary.Remove("zz");

            Assert.Empty(dictionary);
            Assert.Equal(new[] { "Add [a, 1]", "Remove [a, 1]" }, events);
        }

        [Fact]
        public void SortMovesItemsIntoOrder()
        {
            var collection = new SortableObservableCollection<int> { 3, 1, 2 };
            var moves = 0;
            collection.CollectionChanged += (s, e) => moves += e.Action == NotifyCollectionChangedAction.Move ? 1 : 0;
            // 3,1,2 is reordered with Move events; the test expects two of them, the fewest that
            // give 1,2,3.
            collection.Sort();
            Assert.Equal(new[] { 1, 2, 3 }, collection);
            Assert.Equal(2, moves);
            // The overload with a comparer sorts in that comparer's order, here descending.
            collection.Sort(Comparer<int>.Create((a, b) => b.CompareTo(a)));
            Assert.Equal(new[] { 3, 2, 1 }, collection);
        }

        [Fact]
        public void SortV2KeepsEqualItemsInOrder()
        {
            var collection = new SortableObservableCollection<string> { "b1", "a1", "b2", "a2" };
            // The comparer looks only at the first letter, so a1 and a2 tie; the expected result
            // keeps tied items in their input order.
            collection.SortV2(Comparer<string>.Create((x, y) => x[0].CompareTo(y[0])));
            Assert.Equal(new[] { "a1", "a2", "b1", "b2" }, collection);
        }
    }

    public class HelperTests
    {
        [Fact]
        public void RelayCommandRelaysToItsDelegates()
        {
            object executed = null;
            // With no predicate given, CanExecute is true for any parameter.
            var always = new RelayCommand(p => executed = p);
            always.Execute("run");
            Assert.Equal("run", executed);
            Assert.True(always.CanExecute(null));

            var guarded = new RelayCommand(p => { }, p => p is int);
            Assert.False(guarded.CanExecute("x"));
            Assert.True(guarded.CanExecute(1));
            // A null execute delegate is rejected at construction.
            Assert.Throws<ArgumentNullException>(() => new RelayCommand(null));
        }

        [Fact]
        public void GetInheritingTypesFindsTheTypeAndItsDescendants()
        {
            // Each check stops at its match in mscorlib, the first assembly: enumerating every
            // type reaches this library's lists, whose WPF fields can't be loaded here.
            Assert.True(typeof(Stream).GetInheritingTypes().Contains(typeof(Stream)));
            Assert.True(typeof(Stream).GetInheritingTypes().Contains(typeof(MemoryStream)));
            // An interface counts too: Stream implements IDisposable.
            Assert.True(typeof(IDisposable).GetInheritingTypes().Contains(typeof(Stream)));
        }

        [Fact]
        public void ListDescendingComparerOrdersDescendingWithLongerAndNonNullFirst()
        {
            // A larger first element sorts first; with an equal prefix the longer list comes
            // first; null comes after any list; two nulls are equal.
            var comparer = new ListDescendingComparer<int>();
            Assert.True(comparer.Compare(new[] { 5 }, new[] { 3 }) < 0);
            Assert.True(comparer.Compare(new[] { 2, 1 }, new[] { 2 }) < 0);
            Assert.True(comparer.Compare(new[] { 2 }, new[] { 2, 1 }) > 0);
            Assert.Equal(0, comparer.Compare(new[] { 2 }, new[] { 2 }));
            Assert.True(comparer.Compare(null, new[] { 1 }) > 0);
            Assert.True(comparer.Compare(new[] { 1 }, null) < 0);
            Assert.Equal(0, comparer.Compare(null, null));
        }
    }
}
