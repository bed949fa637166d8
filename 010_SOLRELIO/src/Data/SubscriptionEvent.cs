using System;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Raised by a subscription after it has read its items.
    /// </summary>
    public class SubscriptionEvent : EventArgs
    {
        public SubscriptionEvent(string subscriptionName, ReadResponse response)
        {
            SubscriptionName = subscriptionName;
            Response = response;
        }

        public string SubscriptionName { get; private set; }

        /// <summary>
        /// The read's outcome; Response.ResultCollection holds the values by item name.
        /// </summary>
        public ReadResponse Response { get; private set; }
    }

    /// <summary>
    /// A subscription update that carries the item values read.
    /// </summary>
    public class ResultValueItemsEventArgs : SubscriptionEvent
    {
        public ResultValueItemsEventArgs(string subscriptionName, ReadResponse response)
            : base(subscriptionName, response)
        {
        }
    }
}
