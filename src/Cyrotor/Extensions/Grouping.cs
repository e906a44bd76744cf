using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cyrotor.Extensions
{
    /// <summary>
    /// A group of items with its key, for grouped list views.
    /// </summary>
    public class Grouping<TKey, TItem> : ObservableCollection<TItem>
    {
        public TKey Key { get; private set; }

        public Grouping(TKey key, IEnumerable<TItem> items)
            : base(items)
        {
            Key = key;
        }
    }
}
