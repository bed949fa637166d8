using System;
using System.Collections.ObjectModel;

namespace SOLRELIO.Data
{
    /// <summary>
    /// The data items a widget has created, keyed by item name.
    /// </summary>
    public class DynamicItemCollection : KeyedCollection<string, DataItem>, IDisposable
    {
        protected override string GetKeyForItem(DataItem item)
        {
            return item.Name;
        }

        /// <summary>
        /// Disposes the items and empties the collection.
        /// </summary>
        public void Dispose()
        {
            foreach (DataItem item in this)
            {
                if (item != null)
                    item.Dispose();
            }
            Clear();
        }
    }
}
