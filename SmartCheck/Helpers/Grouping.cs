using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace SmartCheck.Helpers
{
    /// <summary>
    /// Observable collection tagged with a group Key for grouped list binding; items are copied in
    /// once, while Item keeps the source sequence as it was passed.
    /// </summary>
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; }
        public IEnumerable<T> Item { get; }

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            Item = items;
            foreach (var item in items)
                this.Items.Add(item);
        }
    }
}
