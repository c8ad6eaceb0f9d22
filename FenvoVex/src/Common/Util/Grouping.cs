using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FenvoVex.Common.Util
{
    /// <summary>
    /// One group of a grouped list: the group's key (its header) and its items.
    /// </summary>
    public class Grouping<TKey, TItem> : ObservableCollection<TItem>
    {
        public Grouping(TKey key, IEnumerable<TItem> items) : base(items)
        {
            Key = key;
        }

        public TKey Key { get; }
    }
}
