using System;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.Network
{
    /// <summary>
    /// A read or write queued on a DataSource: the caller's context (priority, session) and the
    /// asynchronous result the caller polls.
    /// </summary>
    public class Request : IDisposable
    {
        public OperationContext Context { get; set; }

        public DeviceReadWriteAsyncResult AsyncResult { get; set; }

        /// <summary>
        /// Ends the request without running it: it is flagged cancelled, so no callback is
        /// called, and completed, so a caller polling IsCompleted is released.
        /// </summary>
        public virtual void Dispose()
        {
            DeviceReadWriteAsyncResult asyncResult = AsyncResult;
            if (asyncResult != null)
            {
                asyncResult.CancelRequest = true;
                asyncResult.IsCompleted = true;
            }
        }
    }

    /// <summary>
    /// A queued read: the items to read and the callback that receives the response.
    /// </summary>
    public class ReadRequest : Request
    {
        public ItemCollection ItemsToRead { get; set; }

        public DeviceReadCallback Callback { get; set; }
    }

    /// <summary>
    /// A queued write: the items to write and the callback that receives the response.
    /// </summary>
    public class WriteRequest : Request
    {
        public ItemValueCollection ItemsToWrite { get; set; }

        public DeviceWriteCallback Callback { get; set; }
    }
}
