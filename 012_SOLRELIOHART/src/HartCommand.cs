/*
 * Base for HART device commands: it holds shared request and response parameter lists, builds them
 * from a command definition, and runs one request/response exchange over a channel. Subclasses
 * fill _Request.Parameters, shape _Response.Parameters and call ExecuteCommand. ExecuteCommand
 * packs the request into a HART frame, sends it synchronously, maps the reply status through the
 * definition's status table, and unpacks the reply data into the response parameters in list
 * order. The data source is kept twice: as cektHartDS for address, identity and communication
 * status, and as _HartDataSource for master type, cache and reads. Dispose drops all references.
 */
using System;
using DPI;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using DPI.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Represents the base class for hart command.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate>
    public abstract class HartCommand : IDisposable
    {	
        /// <summary>
        /// Supplies the frame type by name and data item definitions such as DeviceFaultStatus.
        /// </summary>
        protected HartConfiguration _Configuration;
        
        /// <summary>
        /// Pack reads these parameters in list order, so their order sets the byte layout of the
        /// request data.
        /// </summary>
        public HartCommandRequest _Request;
        /// <summary>
        /// Unpack fills these parameters in list order from the reply; their lengths must follow
        /// the reply layout.
        /// </summary>
        public HartCommandResponse _Response;
		public CommandStatusDefinition _CommandStatus;
            
        /// <summary>
        /// The data source seen as IHartDataSource: it gives Pack the polling address and identity,
        /// and it receives the communication status from ExecuteCommand. It is null when the source
        /// does not implement that interface.
        /// </summary>
        protected IHartDataSource cektHartDS = null;
        protected IChannel _Channel = null;
        protected HartCommandDefinition _Tag;
        /// <summary>
        /// The same source as the concrete HartDataSource, used for master type, cache access and
        /// reads; it is null for any other source type.
        /// </summary>
        protected HartDataSource _HartDataSource = null;
        
        /// <summary>
        /// Short frames are addressed by polling address, long frames by manufacturer and device
        /// ID; see Pack.
        /// </summary>
        private HartFrameType _FrameType = HartFrameType.Short;

        private const int _TransactionTimeOut = 300000;

        #region Constructors
        /// <summary>
        /// This constructor and the data-source-only one leave _Tag, _Configuration and _Channel
        /// unset, yet ExecuteCommand, Pack and Unpack all use them.
        /// </summary>
        public HartCommand() 
        {
            // Prepare request and response
            _Request = new HartCommandRequest();
            _Response = new HartCommandResponse();
        }
        public HartCommand(IDataSource dataSource) 
        {
            // Prepare request and response
            _Request = new HartCommandRequest();
            _Response = new HartCommandResponse();
            // Both casts use as, so a source of another type leaves the matching field null
            // instead of throwing.
            cektHartDS = dataSource as IHartDataSource;
            _HartDataSource = dataSource as HartDataSource;
        }
        public HartCommand (IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
        {
            // All four arguments are required, though the data source may still fail one or both
            // casts below.
            Guard.ArgumentNotNull(dataSource, "dataSource");
			Guard.ArgumentNotNull(tag, "tag");
			Guard.ArgumentNotNull(config, "config");
			Guard.ArgumentNotNull(channel, "channel");
			
			_Channel = channel;
           	
			// Prepare request and response
            _Request = new HartCommandRequest();
            _Response = new HartCommandResponse();
			_Configuration = config;
			cektHartDS = dataSource as IHartDataSource;
			_HartDataSource = dataSource as HartDataSource;

			// Command Tag
            _Tag = tag;
			// Initialize Frame type
			_FrameType = _Configuration.GetFrameType(_Tag.FrameType);
			// Pack casts this number to byte, so only its low 8 bits reach the frame; for example,
			// 300 would become 44.
			_Number = Convert.ToInt32(_Tag.Number);
            _Name = _Tag.Name;
        }
        #endregion

        // Commands that do not support an operation leave it out and answer Bad.
        public virtual StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        { results = new ItemResultCollection(); diagnosticInfo = new DiagnosticInfoCollection(); return StatusCode.Bad; }
        public virtual StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        { values = new ItemValueResultCollection(); diagnosticInfo = new DiagnosticInfoCollection(); return StatusCode.Bad; }
        public virtual StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        { result = null; diagnosticInfo = null; return StatusCode.Bad; }
	
		private int _Number;
		public int Number {
			get { return _Number; }
			set { _Number = value; }
		}

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

		public HartFrameType FrameType
		{
            get {return _FrameType;}
            set {_FrameType = value; }
		}

		/// <summary>
        /// Retrieves the read parameterCollection.
        /// </summary>   
        /// <CreatedDate>07-May-12</CreatedDate>
		protected HartParameterCollection GetReadParameterCollection()
		{
			HartParameterCollection parameters = new HartParameterCollection();
            // Reply parameters carry name, length and type only; their values arrive later from
            // Unpack.
            foreach (HartParameterTag param in _Tag.Reply)
            {
                HartParameter rParam = new HartParameter (param.Name, param.Length, param.DataType);
                parameters.Add(rParam);
            }
            return parameters;
		}
		
		/// <summary>
        /// Retrieves the write parameterCollection.
        /// </summary>   
        /// <CreatedDate>07-May-12</CreatedDate>
		protected HartParameterCollection GetWriteParameterCollection()
		{
            HartParameterCollection parameters = new HartParameterCollection();
            foreach (HartParameterTag param in _Tag.Request)
            {
                // Request parameters also take each tag's configured Value as their starting
                // content, which subclasses may overwrite before packing.
                HartParameter rParam = new HartParameter (param.Name, param.Length, param.DataType, param.Value);
                parameters.Add(rParam);
            }
            return parameters;
		}

        /// <summary>
        /// Executes the command.
        /// </summary>       
        /// <CreatedDate>07-May-12</CreatedDate>
        public StatusCode ExecuteCommand()
        {
            // Starts as Bad, so a caught exception or a missing response both report failure.
            StatusCode status = StatusCode.Bad;
            try
            {
                byte[] commandBuffer = Pack();

                ChannelQuery query = new ChannelQuery();
                query.Data = commandBuffer;
				// A query without a context gets a new one with Priority 1 before it is sent.
				if (query.Context == null)
				{
					query.Context = new OperationContext();
					query.Context.Priority = 1;
				}

                // After the synchronous call, the reply is taken from query.AsyncResult.
                _Channel.ExecuteQuerySync(query);

                AsyncQueryResult asyncResult = query.AsyncResult as AsyncQueryResult;

                // No response counts as a communication failure: the data source is marked Bad and
                // Bad is returned without unpacking.
                if (asyncResult.Response == null)
                {
                    cektHartDS.SetCommunicationStatus(StatusCodes.Bad); // Communication Failure
                    return status;
                }
                // Without a response status code, status stays Bad, but the reply is still
                // unpacked and communication is marked good.
                if (asyncResult.Response.StatusCode != null)
                {
                    status = new StatusCode(asyncResult.Response.StatusCode.Code);
                }

                // A rejected connection and an out-of-service reply both mark communication Bad
                // and return the channel status without unpacking.
                if (status == StatusCodes.Bad_ConnectionRejected)
                {
                    cektHartDS.SetCommunicationStatus(StatusCodes.Bad);
                    return status;
                }
                if (status == StatusCodes.Bad_OutOfService)
                {
                    cektHartDS.SetCommunicationStatus(StatusCodes.Bad);
                    return status;
                }
                ErrorDefinition def = null;
                // The raw response code is looked up in the command's status table; a match
                // replaces status with the mapped definition, and any classification other than
                // Error becomes Good by setting Code to 0. A code with no entry keeps the
                // channel's status.
                if (asyncResult.Response.StatusCode != null
                    && _Tag.CommandStatus.TryGetValue(asyncResult.Response.StatusCode.Code, out def))
                {
                    status = new StatusCode(def);
                    if (status.Classification != "Error")
                    {
						// If no error, set the code to Good as Classification may be 'Good_Returned_Results'
                        status.Code = 0; //Good
                    }
                }

                // Communication is marked good once Unpack returns, whatever Unpack returns.
                Unpack(asyncResult.Response.Data);
                cektHartDS.SetCommunicationStatus(0); // DS communicating status is good
            }
			catch (Exception e)
			{
				// Exceptions are logged and swallowed, and the status reached so far is returned.
				Log.Error("Exception occurred in HartCommand:ExecuteCommand ", e);
			}
            return status;
        }

        /// <summary>
        /// Unpacks the specified commandBuffer.
        /// </summary>
        /// <Params>byte[] commandBuffer</Params>
        /// <CreatedDate>07-May-12</CreatedDate>
        public virtual bool Unpack(byte[] commandBuffer)
        {
            Guard.CollectionNotNullOrEmpty(commandBuffer, "commandBuffer");

            bool status = false;
            // The reply frame is parsed by HartFrame; its Data holds two status bytes followed by
            // the reply parameters.
            HartFrame HartResponseFrame = new HartFrame();
            HartResponseFrame.Unpack(commandBuffer);

            byte[] dataBuffer = HartResponseFrame.Data;

            if (_Response == null || _Response.Parameters == null)
            {
                Log.Error(String.Format("HartCommand:Unpack : (_Response == null) || (_Response.Parameters == null)"));
                return status;
            }

            // Parameters start after the two leading status bytes: byte 0 is the response code and
            // byte 1 the device status.
            int sourceIndex = 2;
            if (dataBuffer == null || dataBuffer.Length < 2)
            {
                Log.Error("HartCommand:Unpack: (dataBuffer == null) || (dataBuffer.Length < 2)");
                return status;
            }

            // A bad response code is only logged; unpacking still continues.
            if (!IsResponseStatusGood(dataBuffer[0]))
            {
                Log.Error("Bad Response Code : " + dataBuffer[0].ToString());
                System.Console.WriteLine("Bad Response Code : " + dataBuffer[0].ToString());
            }

            // When a DeviceFaultStatus item is configured, its Value follows the malfunction bit
            // of byte 1; for example, a status byte of 0xC0 contains 128, so the value becomes 1.
            VariableDefinition hdef = _Configuration.GetDataItemDefinition("DeviceFaultStatus");

            if (hdef != null)
            {
                byte data = dataBuffer[1];

				// For multiple fault status bitwise AND operation is done with the masking value.
				// Here only first bit masking value '128' is used.
                if ((data & DeviceStatusCode.DEVICE_MALFUNCTION) == DeviceStatusCode.DEVICE_MALFUNCTION)
                {
                    hdef.Value = "1";
                }
                else
                {
                    hdef.Value = "0";
                }
            }

            // Parameters are copied in list order, each taking Length bytes from sourceIndex; for
            // example, lengths 1 and 4 read byte 2 and bytes 3 through 6. A reply too short for
            // the next parameter returns false, and the earlier parameters stay unpacked.
            foreach (HartParameter param in _Response.Parameters)
            {
                byte[] byteData = new byte[param.Length];

                if ((dataBuffer.Length) < param.Length + sourceIndex)
                {
                    Log.Error(String.Format("HartCommand:Unpack: dataBuffer.Length < (param.Length + sourceIndex"));
                    return status;
                }
                else
                {
                    Array.Copy(dataBuffer, sourceIndex, byteData, 0, param.Length);
                    sourceIndex = sourceIndex + param.Length;
                    param.Unpack(byteData);
                }
            }
            return true;
        }
        
        /// <summary>
        /// Packs this instance.
        /// </summary>     
        /// <CreatedDate>07-May-12</CreatedDate>
        public virtual byte[] Pack()
        {
            // Lengths are summed first so the data buffer is exactly the request size; each
            // parameter then contributes the first Length bytes of its own Pack result.
            int commandLength = 0;
            // Compute the length of total data and allocate it
            foreach (HartParameter param in _Request.Parameters)
            {
                commandLength += param.Length;
            }
            byte[] commandBuffer = new byte[commandLength];

            int index = 0;
            foreach (HartParameter param in _Request.Parameters)
            {
                byte[] value = param.Pack();
                Array.Copy(value, 0, commandBuffer, index, param.Length);
                index = index + param.Length;
            }
            HartFrame hartFrame = new HartFrame();
            hartFrame.Command = (byte)_Number;
            hartFrame.FrameType = _FrameType;

            // A short frame uses the polling address when it is zero or more; a negative Address
            // leaves the frame's default.
            if (_FrameType == HartFrameType.Short)
            {
                hartFrame.Delimiter = HartDelimiter.MasterToSlave;
                if (cektHartDS.Address >= 0)
                { 
                    hartFrame.PollingAddress = (byte)(cektHartDS.Address);
                }
            }
            else
            {
                // A long frame identifies the device by manufacturer code and by the HartDeviceID
                // identity entry, parsed with Convert.ToInt64.
                hartFrame.Delimiter = HartDelimiter.MasterToSlaveLong;
                if (cektHartDS.Identity != null)
                {
                    hartFrame.ManufactureID = (byte)cektHartDS.Identity.VendorCode;
                }
                String deviceId = null;
                if (cektHartDS.Identity.TryGetValue("HartDeviceID", out deviceId))
                {
                    if (deviceId != null)
                    {
                        hartFrame.DeviceID = Convert.ToInt64(deviceId);
                    }
                }
            }
            // The master type is set on the frame and is also passed to the frame's Pack.
            hartFrame.MasterType = _HartDataSource.MasterType;
            hartFrame.Data = commandBuffer;
            byte[] hartFrameBuffer = hartFrame.Pack(_HartDataSource.MasterType);
            return hartFrameBuffer;
        }

        /// <summary>
        /// Determines whether [is response status good] [the specified response].
        /// </summary>       
        /// <CreatedDate>07-May-12</CreatedDate>

        protected bool IsResponseStatusGood(byte response)
        {
            Guard.ArgumentNotNull(response, "response");

            bool status = false;
            // Both ERR_NONE and ERR_INVALID_SELECTION count as good; any other code makes Unpack
            // log it.
            if (CommErrorCode.ERR_NONE == response
                    || CommErrorCode.ERR_INVALID_SELECTION == response)
            {
                status = true;
            }
            return status;
        }

		#region Class overrides
		/// <summary>
		///
		/// Read a single item through the collection based read
		/// 
		/// </summary>
		/// <Params>OperationContext, itemtoRead, out values, out diag</Params>
		/// <return>Status Code</return>
		/// <CreatedDate>07-May-12</CreatedDate>
		public virtual StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo)
		{
			// Wraps the item in a one-element collection, calls the collection Read (the subclass
			// override when there is one), and returns its first result and diagnostic, or null
			// when those come back empty.
			Guard.ArgumentNotNull(context, "context");
			Guard.ArgumentNotNull(itemToRead, "itemToRead");
            
            StatusCode status = StatusCode.Good;
			resultValue = null;
			diagnosticInfo = null;
            
			ItemCollection itemsToRead = new ItemCollection();
            itemsToRead.Add(itemToRead);
            ItemValueResultCollection resultsValueCollection = null;
            DiagnosticInfoCollection diagInfo = null;
                
			status = Read(context, itemsToRead, out resultsValueCollection, out diagInfo);
			if (resultsValueCollection != null && resultsValueCollection.Count > 0) resultValue = resultsValueCollection[0];
			if (diagInfo != null && diagInfo.Count > 0) diagnosticInfo = diagInfo[0];
            
			return status;
		}
		#endregion
		
		#region IDisposable Members
		public void Dispose()
		{
			// Every field reference is set to null, so later calls on this command find null
			// fields.
			Dispose(true);
		}

		protected virtual void Dispose( bool disposing )
		{
            if (disposing )
			{	
                _Configuration = null;
                _Request = null;
                _Response = null;
			    _CommandStatus = null;

                cektHartDS = null;
                _Channel = null;
                _Tag = null;
                _HartDataSource = null;
			}
		}
		#endregion
	}
}
