using System;
using System.Collections.Generic;
using DPI.DataAccess;
using SOLRELIO.Common;

namespace SOLRELIO.Network
{
    /// <summary>
    /// A connection to one or more devices that runs queries (frames) one at a time.
    /// </summary>
    public interface IChannel : IDisposable
    {
        NamedProperties ConnectionProperties { get; }
        void Start();
        void Stop();
        void RequestChannel(object user);
        void ReleaseChannel(object user);
        IAsyncResult ExecuteQuery(IChannelQuery query);
        /// <summary>
        /// Blocking counterpart of ExecuteQuery: returns the response itself rather than an
        /// IAsyncResult.
        /// </summary>
        IChannelResponse ExecuteQuerySync(IChannelQuery query);
        List<IOBuffer> GetChannelTrafficData(int position, int count);
        /// <summary>
        /// Selects traffic by a time window in ticks instead of by position and count.
        /// </summary>
        List<IOBuffer> GetChannelTrafficData(long startTicks, long endTicks);
        /// <summary>
        /// DataSource.CancelRequests calls this to drop the session's work on the channel.
        /// </summary>
        void CancelRequests(Guid sessionID);
    }

    public interface IChannelQuery
    {
        object Data { get; set; }
        int Delay { get; set; }
        int RetryDelay { get; set; }
        IAsyncResult AsyncResult { get; set; }
        OperationContext Context { get; set; }
    }

    public interface IChannelResponse
    {
        byte[] Data { get; set; }
        StatusCode StatusCode { get; set; }
        DiagnosticInfo DiagnosticInfo { get; set; }
    }
}
