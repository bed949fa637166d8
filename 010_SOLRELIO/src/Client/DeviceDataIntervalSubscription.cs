using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using DPI;
using DPI.Util;

namespace SOLRELIO.Client
{
    /// <summary>
    /// A subscription read every Interval milliseconds (asynchronously, under its own session, so
    /// CancelRequests(SessionID) drops its pending reads). The subscription thread of the device
    /// calls Execute whenever IsActive and IsExpired hold.
    /// </summary>
    public class DeviceDataIntervalSubscription : IDeviceDataSubscription
    {
        public const int DefaultInterval = 1000;

        /// <summary>
        /// Guards _Items, _PendingRead and the timer.
        /// </summary>
        private readonly object _Lock = new object();
        private readonly HiPerfTimer _Timer = new HiPerfTimer();
        private IDevice _Device;
        private ItemCollection _Items = new ItemCollection();
        private IAsyncResult _PendingRead;
        /// <summary>
        /// Volatile: read without the lock by Execute and by the read callback.
        /// </summary>
        private volatile bool _IsActive;
        private volatile bool _UpdatedOnce;
        private int _Interval = DefaultInterval;

        public event EventHandler<SubscriptionEvent> SubscriptionUpdated;

        public DeviceDataIntervalSubscription(string name, IDevice device)
            : this(name, device, Guid.NewGuid())
        {
        }

        public DeviceDataIntervalSubscription(string name, IDevice device, Guid sessionID)
        {
            Guard.ArgumentNotNull(device, "device");
            Name = name;
            SessionID = sessionID;
            _Device = device;
        }

        public string Name { get; private set; }

        public Guid SessionID { get; private set; }

        public int Interval
        {
            get { return _Interval; }
            // A new interval takes effect when Execute next restarts the timer.
            set { _Interval = value; }
        }

        /// <summary>
        /// A copy of the items read.
        /// </summary>
        public ItemCollection Items
        {
            get
            {
                lock (_Lock)
                {
                    // Copied under the lock so callers can iterate while AddItem and RemoveItem go
                    // on.
                    ItemCollection copy = new ItemCollection();
                    foreach (Item item in _Items)
                        copy.Add(item);
                    return copy;
                }
            }
        }

        public bool IsActive
        {
            get { return _IsActive; }
        }

        public bool IsExpired
        {
            get
            {
                lock (_Lock)
                {
                    // Not expired while a read is pending, so no new read is due until it
                    // completes.
                    if (_PendingRead != null && !_PendingRead.IsCompleted)
                        return false;
                    return _Timer.IsExpired;
                }
            }
        }

        public bool isUpdateOnce { get; set; }

        public bool UpdatedOnce
        {
            get { return _UpdatedOnce; }
        }

        public void AddItem(string name)
        {
            Guard.StringNotNullOrEmpty(name, "name");
            lock (_Lock)
            {
                // A name already present is ignored.
                if (!_Items.Contains(name))
                    _Items.Add(new Item(name));
            }
        }

        public void RemoveItem(string name)
        {
            lock (_Lock)
            {
                if (_Items.Contains(name))
                    _Items.Remove(name);
            }
        }

        /// <summary>
        /// Activates the subscription; the first read is due at once.
        /// </summary>
        public void Subscribe()
        {
            lock (_Lock)
            {
                _Timer.Start(0);
                _IsActive = true;
            }
        }

        /// <summary>
        /// Deactivates the subscription and drops a read still pending.
        /// </summary>
        public void Unsubscribe()
        {
            // Cleared first, so a read finishing during the cancel raises no event.
            _IsActive = false;
            // Local copy: Dispose may set _Device to null meanwhile.
            IDevice device = _Device;
            if (device != null)
            {
                try
                {
                    // Failures are logged, not thrown, so Unsubscribe always leaves the
                    // subscription inactive.
                    device.CancelRequests(SessionID);
                }
                catch (Exception ex)
                {
                    Log.Error("DeviceDataIntervalSubscription->Unsubscribe: " + Name, ex);
                }
            }
        }

        public void Execute()
        {
            IDevice device = _Device;
            if (device == null || !_IsActive)
                return;

            ItemCollection items;
            lock (_Lock)
            {
                if (_PendingRead != null && !_PendingRead.IsCompleted)
                    return;
                // The timer restarts before the empty check, so an empty subscription waits a full
                // interval before trying again: with Interval 1000, one second.
                _Timer.Start(_Interval);
                if (_Items.Count == 0)
                    return;
                // Items takes _Lock again, which a Monitor allows on the same thread.
                items = Items;
            }

            OperationContext context = new OperationContext();
            context.SessionID = SessionID;
            // Called outside the lock so the device call does not hold it.
            IAsyncResult result = device.ReadAsync(context, items, OnReadCompleted);
            lock (_Lock)
            {
                _PendingRead = result;
            }
        }

        private void OnReadCompleted(ReadResponse response)
        {
            // Completions arriving after Unsubscribe or Dispose are dropped.
            if (!_IsActive)
                return;

            // Set on the first completion while active, before the handlers run.
            _UpdatedOnce = true;
            EventHandler<SubscriptionEvent> handler = SubscriptionUpdated;
            if (handler != null)
            {
                // Handler exceptions are logged so one subscriber cannot break the completion
                // callback.
                try
                {
                    handler(this, new ResultValueItemsEventArgs(Name, response));
                }
                catch (Exception ex)
                {
                    Log.Error("DeviceDataIntervalSubscription->OnReadCompleted: handler failed for " + Name, ex);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// No finalizer: with disposing false nothing is done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _IsActive = false;
                // Dropping the handlers and the device releases the references the subscription
                // held.
                SubscriptionUpdated = null;
                _Device = null;
                lock (_Lock)
                {
                    _Items = new ItemCollection();
                    _PendingRead = null;
                }
            }
        }
    }
}
