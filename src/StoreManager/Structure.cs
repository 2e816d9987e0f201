/*
 * Sorts a list in place with a caller-supplied comparer and also declares the operation kinds that
 * controller hooks are told of. The public quickSort covers the whole list, and the private one
 * recurses on the two ranges left on either side of each placed pivot.
 */
using System;
using System.Collections.Generic;

namespace StoreManager
{
    public static class Structure
    {
        // the kinds of operation that a controller's hooks are told of
        public enum TrxType { get, qry, set, delete }
    }

    public static class DataStructure
    {
        public enum Compare { less, equal, greater }

        public static class Sort
        {
            // sorts _list in place so that each item stands before those it compares to as _order
            // (greater: the greatest first)
            public static void quickSort<T>(List<T> _list, Compare _order, Func<object, object, Compare> _compare)
            {
                // An empty list passes -1 as _high, so the range check returns at once.
                quickSort(_list, 0, _list.Count - 1, _order, _compare);
            }

            private static void quickSort<T>(List<T> _list, int _low, int _high, Compare _order, Func<object, object, Compare> _compare)
            {
                if (_low >= _high)
                {
                    return;
                }

                // The last item is the pivot, and each item that compares to it as _order is
                // swapped forward to store. For example, [3,1,2] with less moves 1 to the front,
                // giving [1,3,2] with store 1, then the final swap makes [1,2,3].
                T pivot = _list[_high];
                int store = _low;
                for (int n = _low; n < _high; n++)
                {
                    // Items equal to the pivot stay after it unless _order is equal.
                    if (_compare(_list[n], pivot) == _order)
                    {
                        swap(_list, n, store++);
                    }
                }
                swap(_list, store, _high);

                // The pivot at store is in its final place, so neither half includes it.
                quickSort(_list, _low, store - 1, _order, _compare);
                quickSort(_list, store + 1, _high, _order, _compare);
            }

            private static void swap<T>(List<T> _list, int _a, int _b)
            {
                T item = _list[_a];
                _list[_a] = _list[_b];
                _list[_b] = item;
            }
        }
    }
}
