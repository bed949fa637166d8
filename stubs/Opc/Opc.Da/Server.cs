// Replaces the OPC .NET API (only the members this project calls): Opc.Da.Server.
using System;
using System.Collections.Generic;
using AmsSimulation;

namespace Opc.Da
{
    /// <summary>
    /// A Data Access server connection. There is no COM or DCOM here: Connect attaches in-process
    /// to the simulated AMS OPC server of the URL's host (the plant server), which serves the
    /// devices listed in its data file. An unknown or unreachable plant throws ResultIDException
    /// (E_NETWORK_ERROR); a server name other than AMS.OPCServer.1 throws E_CLASSNOTREG.
    /// </summary>
    public class Server : IDisposable
    {
        private readonly OpcCom.Factory _factory;
        private readonly URL _url;
        private readonly List<Subscription> _subscriptions = new List<Subscription>();
        private SimulatedPlant _plant;
        private bool _disposed;

        public Server(OpcCom.Factory factory, URL url)
        {
            _factory = factory;
            _url = url;
        }

        public bool IsConnected
        {
            get { return _plant != null; }
        }

        public void Connect(ConnectData connectData)
        {
            if (_disposed)
                throw new ObjectDisposedException("Opc.Da.Server");
            if (_url == null)
                throw new ResultIDException(ResultID.E_NETWORK_ERROR, "No server URL.");
            if (_plant != null)
                return;
            // The licence key is accepted as given (the project sets a placeholder).
            _plant = SimulatedAmsServer.Connect(_url);
        }

        public void Disconnect()
        {
            List<Subscription> open;
            lock (_subscriptions)
            {
                open = new List<Subscription>(_subscriptions);
                _subscriptions.Clear();
            }
            foreach (Subscription s in open)
                s.Close();
            _plant = null;
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            Disconnect();
            _disposed = true;
        }

        public ISubscription CreateSubscription(SubscriptionState state)
        {
            SimulatedPlant plant = CheckConnected();
            Subscription subscription = new Subscription(this, plant, state);
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
            return subscription;
        }

        /// <summary>Removes the subscription from the server; a subscription not (or no longer) held is ignored.</summary>
        public void CancelSubscription(ISubscription subscription)
        {
            CheckConnected();
            Subscription s = subscription as Subscription;
            if (s == null)
                return;
            lock (_subscriptions)
            {
                if (!_subscriptions.Remove(s))
                    return;
            }
            s.Close();
        }

        /// <summary>
        /// Children of a node of the plant's address space: "" → networks, network → "Device",
        /// network/Device → the devices (Name = AMS tag). The whole list is returned at once, so
        /// position is always null. An unknown node throws ResultIDException.
        /// </summary>
        public BrowseElement[] Browse(ItemIdentifier itemID, BrowseFilters filters, out BrowsePosition position)
        {
            position = null;
            SimulatedPlant plant = CheckConnected();
            return plant.Browse(itemID == null ? null : itemID.ItemName);
        }

        private SimulatedPlant CheckConnected()
        {
            if (_disposed)
                throw new ObjectDisposedException("Opc.Da.Server");
            SimulatedPlant plant = _plant;
            if (plant == null)
                throw new ResultIDException(ResultID.E_NETWORK_ERROR, "Server is not connected.");
            return plant;
        }
    }
}
