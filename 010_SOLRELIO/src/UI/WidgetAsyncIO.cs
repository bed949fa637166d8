using System;
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;

namespace SOLRELIO.UI
{
    /// <summary>
    /// Asynchronous device I/O of a widget's data items.
    /// </summary>
    public class WidgetAsyncIO
    {
        private readonly IDevice _Device;
        private readonly IEnumerable<DataItem> _Items;

        /// <param name="device">The device written to.</param>
        /// <param name="items">The widget's data items (read when a write starts).</param>
        public WidgetAsyncIO(IDevice device, IEnumerable<DataItem> items)
        {
            _Device = device;
            _Items = items;
        }

        /// <summary>
        /// Writes the values of the hot (user-edited) items with the given priority; the callback
        /// gets the write's response. With nothing hot the callback is called at once with an
        /// empty good response and null is returned.
        /// </summary>
        public IAsyncResult WriteHotItemsAsync(int priority, DeviceWriteCallback callback)
        {
            ItemValueCollection itemsToWrite = new ItemValueCollection();
            foreach (DataItem item in _Items)
            {
                if (item != null && item.IsHot && !itemsToWrite.Contains(item.Name))
                    itemsToWrite.Add(item.GetWritableValue());
            }

            if (itemsToWrite.Count == 0)
            {
                if (callback != null)
                    callback(new WriteResponse(StatusCode.Good, new ItemResultCollection(), new DiagnosticInfoCollection()));
                return null;
            }

            OperationContext context = new OperationContext();
            context.Priority = priority;
            return _Device.WriteAsync(context, itemsToWrite, response =>
            {
                if (callback != null)
                    callback(response);
            });
        }
    }
}
