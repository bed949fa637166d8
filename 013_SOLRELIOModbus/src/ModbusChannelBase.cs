using System.Collections.Generic;
using SOLRELIO.Common;
using DPI.Util;
using DPI.DataAccess;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// State shared by the Modbus channel masters: the receive buffer and its cursors, the
    /// request and frame state machines, the response timer and the traffic capture. The worker
    /// (Run of the derived master) takes requests with the blocking GetNextRequest of ChannelBase.
    /// </summary>
    public abstract class ModbusChannelBase : ChannelBase
    {
        #region Class Local Variables

        /// <summary>
        /// Size of the receive buffer; a reply holds at most 260 bytes (MBAP + 253 PDU bytes).
        /// </summary>
        protected const int BufferSize = 2048;

        /// <summary>
        /// The receive buffer.
        /// </summary>
        protected byte[] _DataBuffer = new byte[BufferSize];

        /// <summary>
        /// Where the next received byte is stored.
        /// </summary>
        protected int _CurrentPosition;

        /// <summary>
        /// The next byte the frame state machine looks at.
        /// </summary>
        protected int _ProcessCursorPosition;

        /// <summary>
        /// Where the frame (slave address) starts in the buffer.
        /// </summary>
        protected int _FrameStart;

        /// <summary>
        /// Time allowed for a reply, in milliseconds.
        /// </summary>
        protected int _TimeoutPeriod = 3000;

        /// <summary>
        /// Times the reply of the current request.
        /// </summary>
        protected HiPerfTimer _Timer = new HiPerfTimer();

        /// <summary>
        /// Where the current request stands.
        /// </summary>
        protected ModbusMasterRequestState _SendState = ModbusMasterRequestState.None;

        /// <summary>
        /// The field of the reply expected next.
        /// </summary>
        protected ModbusFrameState _FrameState = ModbusFrameState.None;

        /// <summary>
        /// Walks the frame pattern in use.
        /// </summary>
        protected IEnumerator<ModbusFrameState> _FrameEnum;

        /// <summary>
        /// The reply being received.
        /// </summary>
        protected ModbusFrame _ResponseFrame;

        /// <summary>
        /// The status the current request ends with.
        /// </summary>
        protected StatusCode _ErrorCode = (StatusCode)0;

        /// <summary>
        /// RTU or ASCII framing (ModbusTransmissionMode).
        /// </summary>
        protected int _TransmissionMode = ModbusTransmissionMode.Rtu;

        /// <summary>
        /// True while the worker runs.
        /// </summary>
        protected volatile bool _IsRunning;

        /// <summary>
        /// The request/response pair being exchanged, for the traffic view.
        /// </summary>
        protected IOBuffer _CurrTrafficData = new IOBuffer();

        /// <summary>
        /// Guards the traffic entry being filled.
        /// </summary>
        protected readonly object _TrafficeQueueLock = new object();

        private long _TrafficID;

        #endregion

        #region Constructor

        protected ModbusChannelBase() { }

        protected ModbusChannelBase(NamedProperties connectionProperties)
            : base(connectionProperties) { }

        #endregion

        #region Properties

        /// <summary>
        /// Gets whether the worker was asked to stop.
        /// </summary>
        protected bool StopMaster
        {
            get { return _StopMaster; }
        }

        /// <summary>
        /// Gets whether the worker runs and was not asked to stop.
        /// </summary>
        public bool IsRunning
        {
            get { return _MasterThread != null && _MasterThread.IsAlive && !_StopMaster; }
        }

        #endregion

        #region Class Methods

        /// <summary>
        /// Starts a fresh exchange state and the worker; called once the connection is open.
        /// </summary>
        protected virtual void Startup()
        {
            Reset();
            _SendState = ModbusMasterRequestState.None;
            _FrameState = ModbusFrameState.None;
            Start();
        }

        /// <summary>
        /// Empties the receive buffer before a request is sent.
        /// </summary>
        protected virtual void Reset()
        {
            _CurrentPosition = 0;
            _ProcessCursorPosition = 0;
            _FrameStart = 0;
        }

        /// <summary>
        /// Records the request just sent in the traffic entry.
        /// </summary>
        protected abstract void SetIOBufferRequest();

        /// <summary>
        /// Records the reply (or what arrived of it) and hands the entry to the traffic capture.
        /// </summary>
        protected abstract void SetIOBufferResponse(bool isValid = true);

        /// <summary>
        /// Adds the current traffic entry to the channel traffic.
        /// </summary>
        protected void EnqueueChannelTrafficData()
        {
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.ID = ++_TrafficID;
                if (_ConnectionProperties != null && _ConnectionProperties.ContainsKey("ADDRESS"))
                {
                    _CurrTrafficData.Address = _ConnectionProperties.GetAsInteger("ADDRESS");
                }
                AddChannelTrafficData(_CurrTrafficData);
            }
        }

        #endregion
    }
}
