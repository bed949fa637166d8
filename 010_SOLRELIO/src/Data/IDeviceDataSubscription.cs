using System;

namespace SOLRELIO.Data
{
    /// <summary>
    /// A set of items the device's subscription thread reads periodically; every completed read is
    /// reported through SubscriptionUpdated.
    /// </summary>
    public interface IDeviceDataSubscription : IDisposable
    {
        string Name { get; }

        Guid SessionID { get; }

        /// <summary>
        /// Milliseconds between two reads.
        /// </summary>
        int Interval { get; set; }

        ItemCollection Items { get; }

        bool IsActive { get; }

        /// <summary>
        /// True when the interval has passed and no read is pending.
        /// </summary>
        bool IsExpired { get; }

        /// <summary>
        /// Read only until the first update arrives.
        /// </summary>
        bool isUpdateOnce { get; set; }

        bool UpdatedOnce { get; }

        event EventHandler<SubscriptionEvent> SubscriptionUpdated;

        void AddItem(string name);

        void RemoveItem(string name);

        void Subscribe();

        void Unsubscribe();

        /// <summary>
        /// Starts one read of the items.
        /// </summary>
        void Execute();
    }
}
