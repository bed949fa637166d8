using SOLRELIO.Network;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Handle of a queued read or write of a data source. CancelRequest makes the worker skip the
    /// request (or drop its callback when it is already running).
    /// </summary>
    public class DeviceReadWriteAsyncResult : AsyncQueryResult
    {
        private volatile bool _CancelRequest;

        public bool CancelRequest
        {
            get { return _CancelRequest; }
            set { _CancelRequest = value; }
        }
    }
}
