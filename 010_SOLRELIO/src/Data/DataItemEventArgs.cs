using System;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Names the data item an event is about.
    /// </summary>
    public class DataItemEventArgs : EventArgs
    {
        public DataItemEventArgs(DataItem item)
        {
            Item = item;
        }

        public DataItem Item { get; private set; }
    }
}
