using System;
using System.Collections.ObjectModel;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Subscriptions keyed by name.
    /// </summary>
    public class DeviceDataSubscriptionCollection : KeyedCollection<string, IDeviceDataSubscription>, IDisposable
    {
        protected override string GetKeyForItem(IDeviceDataSubscription item)
        {
            return item.Name;
        }

        /// <summary>
        /// Stops and disposes the subscriptions and empties the collection.
        /// </summary>
        public void Dispose()
        {
            foreach (IDeviceDataSubscription subscription in this)
            {
                if (subscription != null)
                {
                    subscription.Unsubscribe();
                    subscription.Dispose();
                }
            }
            Clear();
        }
    }
}
