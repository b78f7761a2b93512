/*
 * Copies any sequence, in order, into a new ObservableCollection, the way ToList copies into a
 * List.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxbeZo.Utils
{
    public static class Extensions
    {
        // ToList()メソッドを拡張して、ObservableCollectionのコレクションを返すメソッドを作る
        public static ObservableCollection<T> ToObservableCollection<T>(
        this IEnumerable<T> col)
        { return new ObservableCollection<T>(col); }
    }
}
