/*
 * Adds in-place sorting to an observable collection, so bound views follow each step. Sort uses a
 * selection sort built on Move. SortV2 is an insertion sort that writes through the indexer and
 * raises Replace notifications instead.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BRARETEC.Collections
{
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {


        public void Sort()
        {
            this.SelectionSort();
        }

        public void Sort(IComparer<T> comparer)
        {
            this.SelectionSort(comparer);
        }

        public void SelectionSort()
        {
            this.SelectionSort(Comparer<T>.Default);
        }

        /// <summary>
        /// Each pass picks the first smallest item (strict less-than) and moves it to position i,
        /// which shifts the others right. For example, [3,1,2] becomes [1,3,2] and then [1,2,3],
        /// with one Move event per pass.
        /// </summary>
        public void SelectionSort(IComparer<T> comparer)
        {
            for (int i = 0; i < this.Count - 1; ++i)
            {
                var min = i;
                for (int j = i + 1; j < this.Count; ++j)
                {
                    if (comparer.Compare(this[j], this[min]) < 0)
                    {
                        min = j;
                    }
                }

                if (min != i)
                {
                    this.Move(min, i);
                }
            }
        }

        public void SortV2()
        {
            this.SortV2(Comparer<T>.Default);
        }

        public void SortV2(IComparer<T> comparer)
        {
            for (int i = 1; i < this.Count; i++)
            {
                var item = this[i];
                var j = i;
                while (j > 0 && comparer.Compare(this[j - 1], item) > 0)
                {
                    this[j] = this[j - 1];
                    --j;
                }
                this[j] = item;
            }
        }

    }
}
