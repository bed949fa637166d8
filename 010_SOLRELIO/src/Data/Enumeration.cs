using System;
using System.Collections.ObjectModel;

namespace SOLRELIO.Data
{
    /// <summary>
    /// The choices of an enumerated data item, in display order (observable, so bound lists follow).
    /// </summary>
    public class Enumeration : ObservableCollection<EnumItem>, IDisposable
    {
        /// <summary>
        /// The first item of that name, or null.
        /// </summary>
        public EnumItem GetEnumItem(string name)
        {
            foreach (EnumItem item in this)
            {
                if (item != null && item.Name == name)
                    return item;
            }
            return null;
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
