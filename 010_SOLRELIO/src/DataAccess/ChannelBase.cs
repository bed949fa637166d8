using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace DPI.DataAccess
{
    /// <summary>
    /// Base of the channel masters: a FIFO of queries worked off by one thread that runs Run().
    /// </summary>
    public abstract class ChannelBase : IChannel
    {
        private const int MaxTrafficEntries = 1000;

        protected NamedProperties _ConnectionProperties;
        protected Thread _MasterThread;
        protected volatile bool _StopMaster;
        protected readonly List<IOBuffer> _ChannelTraffic = new List<IOBuffer>();

        private readonly Queue<IChannelQuery> _Requests = new Queue<IChannelQuery>();
        private readonly object _RequestLock = new object();
        private readonly List<object> _Users = new List<object>();
        private bool _Disposed;

        protected ChannelBase()
        {
        }

        protected ChannelBase(NamedProperties connectionProperties)
        {
            _ConnectionProperties = connectionProperties;
        }

        public NamedProperties ConnectionProperties
        {
            get { return _ConnectionProperties; }
        }

        /// <summary>
        /// The query the worker is handling now.
        /// </summary>
        public IChannelQuery CurrentRequest { get; set; }

        public virtual void Initialize(NamedProperties connectionProperties)
        {
            _ConnectionProperties = connectionProperties;
        }

        public virtual StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = new DiagnosticInfo();
            return StatusCode.Good;
        }

        /// <summary>
        /// Starts the worker thread (background, so it never keeps the process alive).
        /// </summary>
        public virtual void Start()
        {
            if (_MasterThread != null && _MasterThread.IsAlive)
            {
                return;
            }
            _StopMaster = false;
            _MasterThread = new Thread(Run) { IsBackground = true, Name = GetType().Name };
            _MasterThread.Start();
        }

        /// <summary>
        /// Asks the worker to end and wakes it.
        /// </summary>
        public virtual void Stop()
        {
            _StopMaster = true;
            lock (_RequestLock)
            {
                Monitor.PulseAll(_RequestLock);
            }
        }

        public virtual void Shutdown()
        {
            Stop();
        }

        public void RequestChannel(object user)
        {
            lock (_Users)
            {
                _Users.Add(user);
            }
        }

        public void ReleaseChannel(object user)
        {
            lock (_Users)
            {
                _Users.Remove(user);
            }
        }

        /// <summary>
        /// Queues the query; its AsyncResult completes when the worker has answered it.
        /// </summary>
        public virtual IAsyncResult ExecuteQuery(IChannelQuery query)
        {
            PreProcessRequest(query);
            if (!IsValidRequest(query))
            {
                throw new ArgumentException("The request data is invalid.", "query");
            }
            AsyncQueryResult result = new AsyncQueryResult();
            query.AsyncResult = result;
            AddRequest(query);
            return result;
        }

        /// <summary>
        /// Queues the query and waits until the worker completed it or the channel stopped.
        /// </summary>
        public virtual IChannelResponse ExecuteQuerySync(IChannelQuery query)
        {
            ExecuteQuery(query);
            while (!query.AsyncResult.IsCompleted && !_StopMaster)
            {
                NonBlockSleep(10);
            }
            AsyncQueryResult result = query.AsyncResult as AsyncQueryResult;
            return result == null ? null : result.Response;
        }

        public virtual List<IOBuffer> GetChannelTrafficData(int position, int count)
        {
            lock (_ChannelTraffic)
            {
                if (position < 0 || position >= _ChannelTraffic.Count)
                {
                    return new List<IOBuffer>();
                }
                return _ChannelTraffic.Skip(position).Take(count).ToList();
            }
        }

        public virtual List<IOBuffer> GetChannelTrafficData(long startTicks, long endTicks)
        {
            lock (_ChannelTraffic)
            {
                return _ChannelTraffic.Where(b => b.DateTime.Ticks >= startTicks && b.DateTime.Ticks <= endTicks).ToList();
            }
        }

        /// <summary>
        /// Keeps one exchanged frame for the traffic view (the latest 1000).
        /// </summary>
        protected void AddChannelTrafficData(IOBuffer buffer)
        {
            lock (_ChannelTraffic)
            {
                _ChannelTraffic.Add(buffer);
                if (_ChannelTraffic.Count > MaxTrafficEntries)
                {
                    _ChannelTraffic.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Drops the queued queries of one session.
        /// </summary>
        public virtual void CancelRequests(Guid sessionID)
        {
            lock (_RequestLock)
            {
                List<IChannelQuery> kept = _Requests.Where(q => q.Context == null || q.Context.SessionID != sessionID).ToList();
                _Requests.Clear();
                kept.ForEach(_Requests.Enqueue);
            }
        }

        protected void AddRequest(IChannelQuery query)
        {
            lock (_RequestLock)
            {
                _Requests.Enqueue(query);
                Monitor.PulseAll(_RequestLock);
            }
        }

        /// <summary>
        /// Waits for the next query; null only once the channel is stopping.
        /// </summary>
        protected IChannelQuery GetNextRequest()
        {
            lock (_RequestLock)
            {
                while (_Requests.Count == 0 && !_StopMaster)
                {
                    Monitor.Wait(_RequestLock, 200);
                }
                return _Requests.Count > 0 && !_StopMaster ? _Requests.Dequeue() : null;
            }
        }

        protected virtual void PreProcessRequest(IChannelQuery query)
        {
        }

        /// <summary>
        /// Byte frames need at least one byte; any other data is passed to the channel as it is.
        /// </summary>
        protected virtual bool IsValidRequest(IChannelQuery query)
        {
            byte[] frame = query.Data as byte[];
            return query.Data != null && (frame == null || frame.Length > 0);
        }

        protected void NonBlockSleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        /// <summary>
        /// The worker loop: take requests with GetNextRequest until _StopMaster.
        /// </summary>
        protected abstract void Run();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_Disposed && disposing)
            {
                _StopMaster = true;
                _Disposed = true;
            }
        }
    }
}
