// Replaces the OPC .NET API (only the members this project calls): ISubscription, Subscription,
// SubscriptionState.
using System;
using System.Collections.Generic;
using System.Threading;
using AmsSimulation;

namespace Opc.Da
{
    /// <summary>Name and update settings of a subscription (group). No data-change callbacks are sent.</summary>
    [Serializable]
    public class SubscriptionState
    {
        public string Name { get; set; }
        public bool Active { get; set; }
        public int UpdateRate { get; set; }
    }

    public interface ISubscription : IDisposable
    {
        ItemResult[] AddItems(Item[] items);
        ItemValueResult[] Read(Item[] items);
        IdentifiedResult[] Write(ItemValue[] items);
    }

    /// <summary>
    /// A group of items on the server. Results come back one per requested item, in request order.
    /// Read and Write find each item by its ServerHandle (from AddItems); the ItemName given to
    /// Read or Write is not looked at. A failing item gets its own ResultID; a lost connection
    /// throws ResultIDException (E_NETWORK_ERROR).
    /// </summary>
    public class Subscription : ISubscription
    {
        private static int _lastHandle;

        private readonly Server _server;
        private readonly SimulatedPlant _plant;
        private readonly SubscriptionState _state;
        private readonly Dictionary<int, ServerItem> _items = new Dictionary<int, ServerItem>();
        private bool _closed;

        internal Subscription(Server server, SimulatedPlant plant, SubscriptionState state)
        {
            _server = server;
            _plant = plant;
            _state = state ?? new SubscriptionState();
        }

        public ItemResult[] AddItems(Item[] items)
        {
            CheckOpen();
            if (items == null)
                return new ItemResult[0];
            ItemResult[] results = new ItemResult[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                Item item = items[i];
                ItemResult result = new ItemResult();
                if (item == null)
                {
                    result.ResultID = ResultID.E_UNKNOWN_ITEM_NAME;
                    results[i] = result;
                    continue;
                }
                result.ItemName = item.ItemName;
                result.ClientHandle = item.ClientHandle;
                ServerItem serverItem = _plant.Resolve(item.ItemName);
                if (serverItem == null)
                {
                    result.ResultID = ResultID.E_UNKNOWN_ITEM_NAME;
                }
                else
                {
                    int handle = Interlocked.Increment(ref _lastHandle);
                    lock (_items)
                    {
                        _items[handle] = serverItem;
                    }
                    result.ServerHandle = handle;
                    result.ResultID = ResultID.S_OK;
                }
                results[i] = result;
            }
            return results;
        }

        public ItemValueResult[] Read(Item[] items)
        {
            CheckOpen();
            if (items == null)
                return new ItemValueResult[0];
            ItemValueResult[] results = new ItemValueResult[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                Item item = items[i];
                ItemValueResult result = new ItemValueResult();
                result.Timestamp = DateTime.Now;
                if (item != null)
                {
                    result.ItemName = item.ItemName;
                    result.ClientHandle = item.ClientHandle;
                    result.ServerHandle = item.ServerHandle;
                }
                ServerItem serverItem = Find(item == null ? null : item.ServerHandle);
                if (serverItem == null)
                {
                    result.ResultID = ResultID.E_INVALIDHANDLE;
                    result.Quality = Quality.Bad;
                }
                else
                {
                    object value;
                    ResultID rid = serverItem.Read(out value);
                    result.ResultID = rid;
                    result.Value = rid == ResultID.S_OK ? value : null;
                    result.Quality = rid == ResultID.S_OK ? Quality.Good
                        : rid == ResultID.E_AMS_HART_COMM ? Quality.CommFailure : Quality.Bad;
                }
                results[i] = result;
            }
            return results;
        }

        public IdentifiedResult[] Write(ItemValue[] items)
        {
            CheckOpen();
            if (items == null)
                return new IdentifiedResult[0];
            IdentifiedResult[] results = new IdentifiedResult[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                ItemValue item = items[i];
                IdentifiedResult result = new IdentifiedResult();
                if (item != null)
                {
                    result.ItemName = item.ItemName;
                    result.ClientHandle = item.ClientHandle;
                    result.ServerHandle = item.ServerHandle;
                }
                ServerItem serverItem = Find(item == null ? null : item.ServerHandle);
                result.ResultID = serverItem == null ? ResultID.E_INVALIDHANDLE : serverItem.Write(item.Value);
                results[i] = result;
            }
            return results;
        }

        public void Dispose()
        {
            Close();
        }

        internal void Close()
        {
            lock (_items)
            {
                _closed = true;
                _items.Clear();
            }
        }

        private ServerItem Find(object serverHandle)
        {
            if (!(serverHandle is int))
                return null;
            lock (_items)
            {
                ServerItem item;
                return _items.TryGetValue((int)serverHandle, out item) ? item : null;
            }
        }

        private void CheckOpen()
        {
            if (_closed)
                throw new ObjectDisposedException("Opc.Da.Subscription", "The subscription was cancelled or disposed.");
            if (!_server.IsConnected)
                throw new ResultIDException(ResultID.E_NETWORK_ERROR, "Server is not connected.");
        }
    }
}
