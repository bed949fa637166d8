using System;

using SOLRELIO.Common;

namespace SOLRELIO.Network
{
    /// <summary>
    /// A channel query.
    /// </summary>
    public class ChannelQuery : IChannelQuery
    {
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public object Data { get; set; }

        /// <summary>
        /// Gets or sets the delay.
        /// </summary>
        /// <value>The delay.</value>
        public int Delay { get; set; }

        /// <summary>
        /// Gets or sets the retry delay.
        /// </summary>
        /// <value>The retry delay.</value>
        public int RetryDelay { get; set; }

        /// <summary>
        /// Gets or sets the async result.
        /// </summary>
        /// <value>The async result.</value>
        public IAsyncResult AsyncResult { get; set; }

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        /// <value>The context.</value>
        public OperationContext Context { get; set; }
    }

}
