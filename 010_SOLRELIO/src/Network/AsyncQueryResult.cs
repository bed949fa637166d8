using System;
using System.Threading;

namespace SOLRELIO.Network
{
    /// <summary>
    /// An asynchronous query result.
    /// </summary>
    public class AsyncQueryResult : IAsyncResult, IDisposable
    {
        #region Data Members

        /// <summary>
        /// The response.
        /// </summary>
        private IChannelResponse _MResponse = new ChannelResponse();

        /// <summary>
        /// The _McompletionStatus.
        /// </summary>
        private bool _McompletionStatus;

        /// <summary>
        /// The _McompletedSynchronously.
        /// </summary>
        private bool _McompletedSynchronously;

        /// <summary>
        /// The retry count.
        /// </summary>
        private int _RetryCount = 1;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>The response.</value>
        public IChannelResponse Response
        {
            // Starts as an empty ChannelResponse, so readers get a non-null response until a
            // caller assigns one.
            get
            {
                return _MResponse;
            }
            set
            {
                _MResponse = value;
            }
        }

        #region IAsyncResult Members

        /// <summary>
        /// Gets the is completed.
        /// </summary>
        /// <value>If set to <c>true</c> _McompletionStatus.</value>
        public bool IsCompleted
        {
            get { return _McompletionStatus; }
            set { _McompletionStatus = value; }
        }

        /// <summary>
        /// Gets the async wait handle.
        /// </summary>
        /// <value>The async wait handle.</value>
        public WaitHandle AsyncWaitHandle
        {
            // There is no wait handle, so callers must poll IsCompleted instead of blocking on
            // this.
            get { return null; }
        }

        /// <summary>
        /// Gets the async state.
        /// </summary>
        /// <value>The async state.</value>
        public object AsyncState
        {
            // AsyncState is always true, not a caller-supplied state object.
            get { return true; }
        }

        /// <summary>
        /// Gets the completed synchronously.
        /// </summary>
        /// <value>The completed synchronously.</value>
        public bool CompletedSynchronously
        {
            get
            {
                return _McompletedSynchronously;
            }
            set
            {
                _McompletedSynchronously = value;
            }
        }

        /// <summary>
        /// Gets or sets the retry count.
        /// </summary>
        /// <value>The retry count.</value>
        public int RetryCount
        {
            // Starts at 1; this class itself never reads or changes it.
            get { return _RetryCount; }
            set { _RetryCount = value; }
        }
        #endregion

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
}
