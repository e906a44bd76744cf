using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Cyrotor.Extensions
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Sorts the collection in place, ascending by key. Items are moved rather than replaced,
        /// so bound views keep the same objects.
        /// </summary>
        public static void Sort<TSource, TKey>(this ObservableCollection<TSource> collection, Func<TSource, TKey> keySelector)
        {
            var sorted = collection.OrderBy(keySelector).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                // Positions before i already hold their items, so the search starts at i.
                int oldIndex = i;
                while (!EqualityComparer<TSource>.Default.Equals(collection[oldIndex], sorted[i]))
                    oldIndex++;
                if (oldIndex != i)
                    collection.Move(oldIndex, i);
            }
        }
    }
}
