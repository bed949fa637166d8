/*
 * Adapts a Modbus device to the generic data source. Initialize loads the device configuration,
 * opens the channel, and builds name-keyed tables of read and write commands and converters from
 * the configured type names. The generic Read maps each item to its configured read command and
 * lets the commands expand items into Modbus bit or register items. It reads those in as few
 * contiguous frames as possible per location type, then hands the raw bytes back to the commands
 * to produce values in the caller's order. The generic Write sends each item through its
 * configured write command, and frame-level Read and Write build a message, run it synchronously
 * on the channel, and check the reply against the request. The task methods create, start, find
 * and stop DPITask instances kept in _Tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using DPI.DataAccess;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.UI;
using DPI.Util;
using InversionOfControl;
using DPI;
namespace SOLRELIO.Modbus
{
    // Modbus Data source handles Modbus device formations
    public class ModbusDataSource : DataSource, IModbusDataSource
    {
        // All other Modbus device parameters refer to the IModbusDeviceConfiguration Iterface
        #region Private Fields

        protected IModbusDeviceConfiguration _Configuration;
        /// <summary>
        /// The message builders and the parser keep no per-call state here and are shared by every
        /// frame this instance sends.
        /// </summary>
        private IModbusMessageBuilder _ReadMessageBuilder = new ModbusReadRequestMessageBuilder();
        private IModbusMessageBuilder _WriteMessageBuilder = new ModbusWriteRequestMessageBuilder();
        private IModbusMessageParser _MessageParser = new ModbusResponseMessageParser();
        /// <summary>
        /// The frame builders are only created in Initialize, with this instance passed in, so they
        /// stay null until Initialize has run.
        /// </summary>
        protected IModbusReadRequestFrameBuilder _ReadFrameBuilder;
        protected IModbusWriteRequestFrameBuilder _WriteFrameBuilder;
        /// <summary>
        /// Command and converter tables are keyed by the Name of their configuration element.
        /// Registering the same name again replaces the earlier entry, and the Get methods throw
        /// instead of returning null for a missing name.
        /// </summary>
        private Dictionary<string, IReadCommand> _ReadCommandDictionay = new Dictionary<string, IReadCommand>();
        private Dictionary<string, IWriteCommand> _WriteCommandDictionay = new Dictionary<string, IWriteCommand>();
        private Dictionary<string, IHostToDeviceConverter> _HostToDeviceConvertorDictionay = new Dictionary<string, IHostToDeviceConverter>();
        private Dictionary<string, IDeviceToHostConverter> _DeviceToHostConvertorDictionay = new Dictionary<string, IDeviceToHostConverter>();
        #endregion
        //implementation of Initilize will parse config xml and set variables needed for execution
        #region Constructors

        public ModbusDataSource(  IModbusDeviceConfiguration modbusDeviceConfiguration, DeviceIdentity deviceIdentifier, IDPIApplication dpiApplication )
            : this(dpiApplication)
        {
            // Both arguments are checked, but the configuration is kept through an as-cast, so an
            // implementation other than ModbusDeviceConfiguration leaves _Configuration null.
            // Initialize replaces it with a freshly loaded one in any case.
            Guard.ArgumentNotNull(modbusDeviceConfiguration, "modbusDeviceConfiguration");
            Guard.ArgumentNotNull(deviceIdentifier, "deviceIdentifier");
            Log.Info("Data Source created for " + deviceIdentifier);
            Identity = deviceIdentifier;
            this._Configuration = modbusDeviceConfiguration as ModbusDeviceConfiguration;
        }

        /// <summary>
        /// Sets nothing beyond the base class, so ConnectionProperties and ConfigurationPath must
        /// be supplied before Initialize, which needs the first for the channel and the second for
        /// loading.
        /// </summary>
        public ModbusDataSource(IDPIApplication dpiApplication)
            : base(dpiApplication)
        {
            
        }

        /// <summary>
        /// Handed to the configuration's Load in Initialize, so it must be set before Initialize is
        /// called.
        /// </summary>
        public string ConfigurationPath { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Order matters: the configuration must be loaded and initialized before the Register
        /// methods read its sections. The frame builders receive this instance so they can reach
        /// its configuration and address. A missing channel is tolerated here, but later reads and
        /// writes call _Channel directly.
        /// </summary>
        public void Initialize()
        {
            _Configuration = new ModbusDeviceConfiguration();
            DiagnosticInfo diagnosticInfo = null;
            // The channel is looked up from ConnectionProperties and any diagnostic from the
            // factory is discarded; when it returns null, RequestChannel is skipped.
            _Channel = ChannelFactory.GetChannel(new OperationContext(), ConnectionProperties, DPIApplication,
                                                         out diagnosticInfo);
            if (_Channel != null)
            {
                _Channel.RequestChannel(this);
            }
            _Configuration.Load(ConfigurationPath);

            _ReadFrameBuilder = new ModbusReadRequestFrameBuilder(this);
            _WriteFrameBuilder = new ModbusWriteRequestFrameBuilder(this);
            _Configuration.Initialize();
            // Each register step logs and skips a missing section, but a failing element throws
            // out of Initialize, so the later tables and the FDA configuration are not loaded.
            RegisterReadHander();
            RegisterWriteHander();
            RegisterDeviceToHostConverter();
            RegisterHostToDeviceConvertor();
            LoadFDAConfiguration();
        }

        #endregion

        #region IModbusDataSource member
        
        /// <summary>
        /// Reads and writes the address kept in Identity; the frame builders get the slave address
        /// from here, and SetConnectionParameters changes it through this setter.
        /// </summary>
        public int Address
        {
            get
            {
                return Identity.Address;
            }
            set
            {
                Identity.Address = value;
            }
        }
        public IModbusDeviceConfiguration ModbusConfiguration
        {
            get
            {
                return _Configuration;
            }
        }

        /// <summary>
        /// Looks the name up with TryGetValue and turns a miss into a ConfigurationException with
        /// BadConfigurationError, so callers get a registered converter or an exception. A null
        /// name throws ArgumentNullException from the dictionary.
        /// </summary>
        public IHostToDeviceConverter GetHostToDeviceConvertor(string name)
        {
            IHostToDeviceConverter hostToDeviceConverter = null;
            _HostToDeviceConvertorDictionay.TryGetValue(name, out hostToDeviceConverter);
            if (hostToDeviceConverter == null)
                throw new ConfigurationException(StatusCode.BadConfigurationError,
                                               name + " Host to Device Converter not found");

            return hostToDeviceConverter;
        }

        /// <summary>
        /// Same lookup rule as the host-to-device table: a miss throws ConfigurationException
        /// rather than returning null.
        /// </summary>
        public IDeviceToHostConverter GetDeviceToHostConvertor(string name)
        {
            IDeviceToHostConverter deviceToHostConverter = null;
            _DeviceToHostConvertorDictionay.TryGetValue(name, out deviceToHostConverter);
            if (deviceToHostConverter == null)
                throw new ConfigurationException(StatusCode.BadConfigurationError,
                                               name + " Device To Host Converter not found");

            return deviceToHostConverter;
        }
        /// <summary>
        /// Throws ConfigurationException for an unregistered name. The generic Read does not catch
        /// it while collecting Modbus items, so one unknown read command aborts that whole Read.
        /// </summary>
        public IReadCommand GetReadCommand(string name)
        {
            IReadCommand readCommand = null;
            _ReadCommandDictionay.TryGetValue(name, out readCommand);
            if (readCommand == null)
                throw new ConfigurationException(StatusCode.BadConfigurationError,
                                               name + " Read handler not found");

            return readCommand;
        }
        /// <summary>
        /// Finds the item's definition in the configuration and resolves its configured write
        /// command by name. An unknown command name throws ConfigurationException, which the
        /// generic Write catches per item.
        /// </summary>
        protected IWriteCommand GetWriteCommandForItem(string itemName)
        {
            ModbusCommandDefinition modbusCommandDefinition = _Configuration.GetDataItemDefinition(itemName);
            return GetWriteCommand(modbusCommandDefinition.WriteCommand);
        }
        public IWriteCommand GetWriteCommand(string name)
        {
            IWriteCommand writeCommand = null;
            _WriteCommandDictionay.TryGetValue(name, out writeCommand);
            if (writeCommand == null)
                throw new ConfigurationException(StatusCode.BadConfigurationError,
                                               name + " Write handler not found");

            return writeCommand;
        }

        //For reading items without worry about converters
        public StatusCode Read(OperationContext context, ModbusItem item, out ModbusItemValueResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Wraps one item in a collection and calls the batch Read. The batch adds one result
            // and one diagnostic per input item before any I/O, so index 0 exists even when the
            // read fails.
            StatusCode operationResult = new StatusCode(5100);
            result = null;
            diagnosticInfo = null;
            ModbusItemCollection itemCollection = new ModbusItemCollection();
            DiagnosticInfoCollection diagnosticInfos = null;
            ModbusItemValueResultCollection resultCollection = null;
            itemCollection.Add(item);
            operationResult = this.Read(context, itemCollection, out resultCollection, out diagnosticInfos);
            diagnosticInfo = diagnosticInfos[0];
            result = resultCollection[0];
            return operationResult;

        }

        /// <summary>
        /// Batches Modbus items into as few request frames as possible. Items are split by location
        /// type, sorted by address and cut into runs of adjacent addresses, and each run is read
        /// with one frame whose data is sliced back onto its items. The returned status is that of
        /// the last frame read; a failed frame leaves its items without a value.
        /// </summary>
        public StatusCode Read(OperationContext context, ModbusItemCollection itemCollection, out ModbusItemValueResultCollection resultCollection, out DiagnosticInfoCollection infoCollection)
        {
            StatusCode requestStatus = StatusCode.Bad;
            infoCollection = new DiagnosticInfoCollection();
            resultCollection = new ModbusItemValueResultCollection();
            List<ModbusItemCollection> items;
            // One address-sorted set per location type. The set orders by ModbusAddressCompare, so
            // an item it ranks equal to one already present is not added and is not read in its
            // own right.
            Dictionary<LocationType, SortedSet<ModbusItem>> locationDictionary = new Dictionary<LocationType, SortedSet<ModbusItem>>();
            foreach (ModbusItem item in itemCollection)
            {
                // Placeholders are added in input order before grouping, so results line up with
                // itemCollection and are later filled by tag name.
                resultCollection.Add(new ModbusItemValueResult(item.Tag));
                infoCollection.Add(new DiagnosticInfo());

                try
                {
                    // An exception while grouping is logged and that item is skipped; its
                    // placeholder result stays without a value.
                    if (!locationDictionary.ContainsKey(item.Tag.LocationType))
                    {
                        locationDictionary.Add(item.Tag.LocationType, new SortedSet<ModbusItem>(new ModbusAddressCompare()));
                    }

                    locationDictionary[item.Tag.LocationType].Add(item);
                }
                catch (Exception ex)
                {
                    Log.Error("Error in LocationDictionary", ex);
                }
            }
            foreach (KeyValuePair<LocationType, SortedSet<ModbusItem>> kvp in locationDictionary)
            {
                items = new List<ModbusItemCollection>();
                ModbusItemCollection collection = null;
                // A start marker that cannot equal a non-negative address, so the first item of
                // each location type always opens a new run.
                int prevValue = -123;
                foreach (ModbusItem item in kvp.Value)
                {
                    // A new run starts whenever an item's address is not the one right after the
                    // previous item. Bits take one address each, and registers take Length/2
                    // addresses, Length being a byte count. For example, register items at 10
                    // (Length 4) and 12 (Length 2) share a frame, while a next item at 15 starts
                    // another because 13 was expected.
                    if (prevValue != item.Tag.Address)
                    {
                        collection = new ModbusItemCollection();
                        items.Add(collection);
                    }

                    collection.Add(item);
                    if (kvp.Key == LocationType.Coil || kvp.Key == LocationType.InputBit)
                        prevValue = item.Tag.Address + 1;
                    else
                        prevValue = item.Tag.Address + item.Tag.Length / 2;
                }



                foreach (var collect in items)
                {

                    DiagnosticInfo diagnosticInfo = null;
                    ModbusFrame modbusFrame = null;
                    ModbusFrame requestFrame = null;
                    try
                    {
                        // One frame per run. A ConfigurationException from building or reading is
                        // logged and the loop goes on with the next run, while other exception
                        // types leave this method.
                        requestFrame = _ReadFrameBuilder.BuildFrame(Address, collect);

                        requestStatus = Read(context, requestFrame, out modbusFrame, out diagnosticInfo);


                        // Data is only sliced when the frame-level read was good and returned a
                        // parsed frame with data; otherwise this run's results keep no value.
                        if (StatusCode.IsGood(requestStatus) && modbusFrame != null && modbusFrame.Data != null)
                        {
                            // tagAddress is the byte offset into the response data and bitCount
                            // the bit position. Both restart at zero for each frame, because the
                            // data begins at the run's first address.
                            int tagAddress = 0; //data parsed pointer
                            int bitCount = 0;


                            foreach (var element in collect)
                            {
                                MemoryStream subBitStream = null;

                                if (kvp.Key == LocationType.Coil || kvp.Key == LocationType.InputBit)
                                {
                                    // Bits are unpacked least significant first: bit n is in byte
                                    // n/8 under mask 1<<(n%8). For the eleventh coil of a run,
                                    // n=10 gives byte 1 and mask 0x04. The extracted bit is stored
                                    // as a single byte, 0 or 1.
                                    tagAddress = bitCount / 8;
                                    byte mask = 0x01;
                                    mask = (byte)(mask << (bitCount % 8));

                                    byte maskedValue = 0x00;
                                    if ((modbusFrame.Data[tagAddress] & mask) == mask)
                                    {
                                        maskedValue = 0x01;
                                    }

                                    subBitStream = new MemoryStream();
                                    subBitStream.WriteByte(maskedValue);
                                    subBitStream.Position = 0;
                                    bitCount++;
                                }
                                else
                                {
                                    //create worker stream to pass correct data to ReadCommands
                                    try
                                    {
                                        // Registers are taken as Length consecutive bytes from the
                                        // current offset, which then advances by Length. If the
                                        // slice runs past the data, the exception is logged, the
                                        // value stays null and the offset does not advance.
                                        subBitStream = new MemoryStream(modbusFrame.Data, tagAddress, element.Tag.Length);
                                        tagAddress = tagAddress + element.Tag.Length;
                                    }
                                    catch (Exception E)
                                    {
                                        Log.Error("Item Tag :", E);
                                        Log.Error(element.Tag.ToString());
                                    }
                                }


                                // ToArray copies the slice, so each result owns its bytes; the
                                // result slot is found by tag name, not by position.
                                resultCollection[resultCollection.IndexOf(element.Tag.Name)].Value = subBitStream == null ? null : subBitStream.ToArray();
                                
                            }
                        }
                    }
                    catch (ConfigurationException e)
                    {
                        Log.Error("Failed to Read Data:", e);
                    }
                }
            }

            return requestStatus;
        }

        /// <summary>
        /// Sends one read frame synchronously and turns the channel reply into a status and a
        /// parsed frame. A good reply still yields status 5100 when its data is null, shorter than
        /// 3 bytes or unparsable, when it is an error frame, or when its slave address or function
        /// code differs from the request. Channel errors keep the channel's own status.
        /// </summary>
        public StatusCode Read(OperationContext context, ModbusFrame reqFrame, out ModbusFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode requestStatus = StatusCode.Bad;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            IChannelQuery query = new ChannelQuery
                                      {
                                          Context = context,
                                          Delay = ReadDelay,
                                          RetryDelay = RetryDelay
                                      };
            diagnosticInfo = new DiagnosticInfo();
            query.Data = _ReadMessageBuilder.BuildMessage(reqFrame);
            IChannelResponse response = _Channel.ExecuteQuerySync(query);
            requestStatus = response.StatusCode;
            diagnosticInfo = response.DiagnosticInfo;
            // A reply without diagnostics gets one built from its status, so callers always
            // receive a non-null diagnostic.
            if ( response.DiagnosticInfo==null)
            {
                diagnosticInfo = new DiagnosticInfo(requestStatus);
            }
            switch (response.StatusCode.Code)
            {
                case StatusCode.GoodCode:
                    if (response.Data == null)
                    {
                        Log.Debug("Failed to get data from device..  Null data error");
                        // SetCommunicationStatus(1) is called here, for short data and for the
                        // three named channel errors; SetCommunicationStatus(0) only follows a
                        // parse that raised no exception and was no error frame.
                        SetCommunicationStatus(1);
                        requestStatus = new StatusCode(5100);
                    }
                    //adding this minimum length check due to the device sending extra 0xFF 0xFF 0xFF  to our master messages ...
                    else if ((response.Data != null) && (response.Data.Length < 3))
                    {
                        SetCommunicationStatus(1);
                        Log.Debug("Failed to get data from device..  Insufficient data error. Data received " + response.Data.Length);
                        requestStatus = new StatusCode(5100);
                    }
                    else
                    {
                        try
                        {
                            // resFrame is assigned before the checks, so on a mismatch or an error
                            // frame the caller still gets the parsed frame along with the failing
                            // status.
                            resFrame = _MessageParser.Parse(response.Data);                            
                            requestStatus = new StatusCode( StatusCode.GoodCode);
                            if (reqFrame.SlaveAddress != resFrame.SlaveAddress || reqFrame.FunctionCode != resFrame.FunctionCode)
                            {
                                Log.Debug("Failed to get data from device.. Invalied response");
                                requestStatus = new StatusCode(5100);
                            }
                            // The error frame is raised as a ModbusException only to reach the
                            // catch below, which logs it and sets 5100.
                            if (resFrame.IsErrorFrame)
                            {
                                throw new ModbusException(resFrame.ErrorCode);
                            }
                            SetCommunicationStatus(0);
                        }
                        catch (Exception e)
                        {
                            Log.Error(String.Format("Exception while parsing Modbus frame data, for address {0}",reqFrame.Address), e);
                            requestStatus = new StatusCode(5100);
                        }
                    }
                    break;


                case StatusCode.BadCommunicationError:
                    SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device.. Error Code " + response.StatusCode);
                    break;
                case StatusCode.BadTimoutError:
                    SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device due to timeout.. Error Code " + response.StatusCode);
                    break;
                case StatusCode.BadDeviceReadError:
                    SetCommunicationStatus(1);
                    Log.Debug("Failed to get data from device due to insufficient data.. Error Code " + response.StatusCode);
                    break;
                // Any other channel status is returned unchanged and leaves the communication
                // status as it was.
                default:
                    Log.Debug("Failed to get data from device.. Error Code " + response.StatusCode);
                    break;
            }
            return requestStatus;

        }

        /// <summary>
        /// Builds a write frame for one value and returns the frame-level status, with a per-item
        /// result that carries the request and response frames. The result starts at 5100, becomes
        /// BadDeviceWriteError for an error frame, and becomes Good whenever the frame-level status
        /// is good. When no response frame came back, reading IsErrorFrame throws and the catch
        /// sets the result to Bad while the returned status stays the frame-level one.
        /// </summary>
        public StatusCode Write(OperationContext context, ModbusItemValue item, out ModbusItemResult result, out DiagnosticInfo info)
        {
            StatusCode requestStatus = StatusCode.Good;
            info = null;
            result = new ModbusItemResult(item.Tag, new StatusCode(5100));
            // Built outside the try, so a builder exception leaves the method. Address is narrowed
            // to short here, and values beyond the short range wrap.
            ModbusFrame requestFrame = _WriteFrameBuilder.BuildFrame((short)Address, item);
            result.RequestFrame = requestFrame;
            try
            {
                   ModbusFrame modbusFrame = null;
                requestStatus = Write(context, requestFrame, out modbusFrame, out info);
                    result.ResponseFrame = modbusFrame;
                    if (result.ResponseFrame.IsErrorFrame)
                    {
                        result.StatusCode = StatusCode.BadDeviceWriteError;
                        
                    }
                    if (StatusCode.IsGood(requestStatus))
                    {
                        result.StatusCode = StatusCode.GoodCode;
                    }                
                
            }
            catch (Exception e)
            {
                Log.Error("Exception while writing ", e);
                result.StatusCode = StatusCode.Bad.Code;
            }
            return requestStatus;
        }
        /// <summary>
        /// Sends one write frame synchronously using WriteDelay. A ConfigurationException from
        /// building the message or from the channel returns its status and diagnostic at once,
        /// while other exceptions leave the method. This path does not call SetCommunicationStatus.
        /// </summary>
        public StatusCode Write(OperationContext context, ModbusFrame reqFrame, out ModbusFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode requestStatus = StatusCode.Bad;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            IChannelQuery query = new ChannelQuery
                                      {
                                          Context = context,
                                          Delay = WriteDelay,
                                          RetryDelay = RetryDelay
                                      };
            IChannelResponse response = null;
            try
            {
                query.Data = _WriteMessageBuilder.BuildMessage(reqFrame);
                //Make the coune query
                response = _Channel.ExecuteQuerySync(query);
                requestStatus = response.StatusCode;
                diagnosticInfo = response.DiagnosticInfo;
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo(requestStatus.Code);
                }
            }
            catch (ConfigurationException e)
            {
                Log.Debug(e + reqFrame.Address.ToString());
                diagnosticInfo = e.DiagnosticInfo;
                return e.StatusCode;
            }
            // A good reply with null data or a mismatched slave address or function code gets
            // 5100, and a reply under 3 bytes gets BadDeviceReadError. Channel error statuses are
            // only logged and returned as they came.
            switch (response.StatusCode.Code)
            {
                case StatusCode.GoodCode:
                    if (response.Data == null)
                    {
                        Log.Error("Device returned null data during write");
                        requestStatus = new StatusCode(5100);
                    }
                    else if ((response.Data != null) && (response.Data.Length < 3))
                    {
                        Log.Error("Device returned insufficient data during write Response length : " + response.Data.Length);
                        requestStatus = new StatusCode(StatusCode.BadDeviceReadError);
                    }
                    else
                    {
                        try
                        {
                            resFrame = _MessageParser.Parse(response.Data);
                            requestStatus = new StatusCode( StatusCode.GoodCode);
                            if (reqFrame.SlaveAddress != resFrame.SlaveAddress || reqFrame.FunctionCode != resFrame.FunctionCode)
                            {
                                Log.Error("Failed to get data from device.. Invalied response");
                                requestStatus = new StatusCode(5100);
                            }
                            if (resFrame.IsErrorFrame)
                            {
                                Log.Error(" We got an modbus exception" + reqFrame.Address);
                                // The device's error code becomes the status of a
                                // ConfigurationException, so the catch below can return it
                                // directly with that exception's diagnostic.
                                throw new ConfigurationException(new StatusCode((int)resFrame.ErrorCode));
                            }
                        }
                        catch (ConfigurationException e)
                        {
                            diagnosticInfo = e.DiagnosticInfo;
                            return e.StatusCode;
                        }
                    }
                    break;


                case StatusCode.BadCommunicationError:
                    Log.Error("Failed to write data to device.. Error Code " + response.StatusCode);
                    break;
                case StatusCode.BadTimoutError:
                    Log.Error("Failed to write data to from device due to timeout.. Error Code " + response.StatusCode);
                    break;
                case StatusCode.BadDeviceReadError:
                    Log.Error("Failed to write data to device due to insufficient data.. Error Code " + response.StatusCode);
                    break;
                default:
                    Log.Error("Failed to write data to device.. Error Code " + response.StatusCode);
                    break;
            }
            return requestStatus;
        }

        #endregion

        #region BP CAPTURE METHODS

        /// <summary>
        /// Returns traffic from the channel's capture, or an empty list when no channel was
        /// obtained.
        /// </summary>
        public override List<IOBuffer> GetChannelTrafficData(int position, int count)
        {

            if (_Channel != null)
            {
                return this._Channel.GetChannelTrafficData(position, count);
            }
            else
            {
                return new List<IOBuffer>();
            }
        }

        #endregion
        /// <summary>
        /// Creates the task type named in the configured task definition, passing the definition
        /// name and this data source to its constructor. Only a DPITask instance is kept in _Tasks,
        /// started, and reported Good with its ID in Data. An unknown task name, a definition
        /// without a type, or another instance type gives a Bad diagnostic, and failures to load or
        /// construct the type are not caught.
        /// </summary>
        public override DiagnosticInfo ExecuteTask(string taskName)
        {
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo {StatusCode = StatusCode.Bad};
            TaskDefinition taskDefinition = ModbusConfiguration.GetTaskDefinition(taskName);
            if (taskDefinition == null || String.IsNullOrEmpty(taskDefinition.Type))
                return diagnosticInfo;
            var task = Activator.CreateInstance(TypeLoader.LoadType(taskDefinition.Type), taskDefinition.Name, this);
            if (task as DPITask != null)
            {
                _Tasks.Add(task as DPITask);
                ((DPITask)task).Start();
                diagnosticInfo.Data = ((DPITask)task).ID;
                diagnosticInfo.StatusCode = StatusCode.Good;
            }


            return diagnosticInfo;
        }

        /// <summary>
        /// Returns null when no task has this ID.
        /// </summary>
        public override object GetData(string taskID)
        {
            DPITask task = GetTask(taskID);
            if (task != null)
            {
                return task.GetData();
            }
            return null;
        }

        /// <summary>
        /// An unknown or empty ID reports Pass.
        /// </summary>
        public override DPITaskStatus GetTaskStatus(string taskID)
        {
            DPITask task = GetTask(taskID);
            if (task != null)
            {
                return task.GetTaskStatus();
            }
            return DPITaskStatus.Pass;
        }

        /// <summary>
        /// Linear search of _Tasks by ID; a null or empty ID, or an empty list, returns null.
        /// Neither this method nor CloseTask removes tasks, so stopped tasks can still be found.
        /// </summary>
        public override DPITask GetTask(string taskID)
        {
            if (!String.IsNullOrEmpty(taskID))
            {
                if (_Tasks != null && _Tasks.Count > 0)
                {
                    foreach (DPITask t in _Tasks)
                    {
                        if (t.ID == taskID)
                        {
                            return t;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// False when the ID is unknown; otherwise whatever Stop reports.
        /// </summary>
        public override bool CloseTask(string taskID)
        {
            DPITask task = GetTask(taskID);
            return task != null && task.Stop();
        }

        /// <summary>
        /// The indexer adds or replaces, so a later registration under the same name wins.
        /// </summary>
        public void RegisterReadCommand(String name, IReadCommand readCommand)
        {
            _ReadCommandDictionay[name] = readCommand;
        }

        /// <summary>
        /// Builds a fresh container per definition and registers this instance as IModbusDataSource
        /// so the command's constructor can receive it, then adds the configured target type under
        /// the key "type" and resolves it. Any failure is logged and rethrown as a plain Exception
        /// naming the definition, which stops the rest of Initialize.
        /// </summary>
        public void RegisterReadHander(ElementTypeDefinition readCommandDefinition)
        {
            try
            {
                CompactContainer container = new CompactContainer();

                container.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                container.AddComponent("type", readCommandDefinition.TargetType);
                IReadCommand readCommand = container.Resolve<IReadCommand>("type");
                this.RegisterReadCommand(readCommandDefinition.Name, readCommand);
            }
            catch (Exception ex)
            {
                Log.Error("RegisterReadHander ", ex);
                throw new Exception("Could not create ReadCommand type definition for " + readCommandDefinition.Name);

            }
        }

        /// <summary>
        /// Every child of readCommandSection must be an ElementTypeDefinition; another type throws
        /// InvalidCastException. A missing section only logs, leaving the read table empty, so each
        /// later GetReadCommand call throws.
        /// </summary>
        private void RegisterReadHander()
        {
            Section readCommandSection = _Configuration.GetSection("readCommandSection");
            if (readCommandSection == null)
            {
                Log.Error("Could not find readCommandSection in configuration");
                return;
            }
            foreach (IConfigurationElement element in readCommandSection.Children)
            {
                ElementTypeDefinition readCommandTypeDefinition = (ElementTypeDefinition) element;
                RegisterReadHander(readCommandTypeDefinition);
            }

        }

        public void RegisterWriteCommand(String name, IWriteCommand writeCommand)
        {
            _WriteCommandDictionay[name] = writeCommand;
        }

        /// <summary>
        /// Same container steps as the read handler, resolving IWriteCommand instead.
        /// </summary>
        public void RegisterWriteHander(ElementTypeDefinition writeCommandDefinition)
        {
            try
            {
                CompactContainer container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                container.AddComponent("type", writeCommandDefinition.TargetType);
                IWriteCommand writeCommand = container.Resolve<IWriteCommand>("type");
                this.RegisterWriteCommand(writeCommandDefinition.Name, writeCommand);
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured :", ex);
                throw new Exception("Could not create WriteCommand type definition for " + writeCommandDefinition.Name);

            }
        }
        /// <summary>
        /// Registers one write command per child of writeCommandSection; a missing section is
        /// logged and skipped, so later write lookups throw.
        /// </summary>
        private void RegisterWriteHander()
        {
            Section writeCommandSection = _Configuration.GetSection("writeCommandSection");
            if (writeCommandSection == null)
            {
                Log.Error("Could not find writeCommandSection in configuration");
                return;
            }
            foreach (IConfigurationElement element in writeCommandSection.Children)
            {
                ElementTypeDefinition writeCommandTypeDefinition = (ElementTypeDefinition)element;
                RegisterWriteHander(writeCommandTypeDefinition);
            }

        }

        public void RegisterHostToDeviceConvertor(String name, IHostToDeviceConverter hostToDeviceConvertor)
        {
            _HostToDeviceConvertorDictionay[name] = hostToDeviceConvertor;
        }

        /// <summary>
        /// Converters are resolved like commands, then initialized once before they enter the
        /// table. An exception from that Initialize is logged and rethrown like a failed resolve.
        /// </summary>
        public void RegisterHostToDeviceConvertor(ElementTypeDefinition hostToDeviceDefinition)
        {
            try
            {
                CompactContainer container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                container.AddComponent("type", hostToDeviceDefinition.TargetType);
                IHostToDeviceConverter hostToDeviceConvertor = container.Resolve<IHostToDeviceConverter>("type");
                hostToDeviceConvertor.Initialize(); //initialize is being called each time the Host To Device is added to the dictionary. Which is not a good option.
                this.RegisterHostToDeviceConvertor(hostToDeviceDefinition.Name, hostToDeviceConvertor);
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured :", ex);
                throw new Exception("Could not create HostToDeviceConvertor type definition for " + hostToDeviceDefinition.Name);

            }
        }

        /// <summary>
        /// Runs after the device-to-host converters in Initialize; a missing section is logged and
        /// skipped.
        /// </summary>
        private void RegisterHostToDeviceConvertor()
        {
            Section writeCommandSection = _Configuration.GetSection("hostToDeviceConverterSection");
            if (writeCommandSection == null)
            {
                Log.Error("Could not find hostToDeviceConverterSection in configuration");
                return;
            }
            foreach (IConfigurationElement element in writeCommandSection.Children)
            {
                ElementTypeDefinition hostToDeviceConvertorTypeDefinition = (ElementTypeDefinition)element;
                RegisterHostToDeviceConvertor(hostToDeviceConvertorTypeDefinition);
            }

        }

        public void RegisterDeviceToHostConverter(String name, IDeviceToHostConverter deviceToHostHandler)
        {
            _DeviceToHostConvertorDictionay[name] = deviceToHostHandler;
        }

        /// <summary>
        /// Resolved through a fresh container with this data source available, initialized, then
        /// stored under the definition name.
        /// </summary>
        public void RegisterDeviceToHostConverter(ElementTypeDefinition deviceToHostDefinition)
        {
            try
            {
                CompactContainer container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                container.AddComponent("type", deviceToHostDefinition.TargetType);
                IDeviceToHostConverter deviceToHostHandler = container.Resolve<IDeviceToHostConverter>("type");
                deviceToHostHandler.Initialize();
                this.RegisterDeviceToHostConverter(deviceToHostDefinition.Name, deviceToHostHandler);
            }
            catch (Exception ex)
            {
                Log.Error("Exception captured at DeviceTo Host Converters", ex);
                throw new Exception("Could not create DeviceToHost type definition for " + deviceToHostDefinition.Name);

            }
        }

        /// <summary>
        /// A missing deviceToHostConverterSection is logged, after which every
        /// GetDeviceToHostConvertor call throws.
        /// </summary>
        private void RegisterDeviceToHostConverter()
        {
            Section deviceToHostConverter = _Configuration.GetSection("deviceToHostConverterSection");
            if (deviceToHostConverter == null)
            {
                Log.Error("Could not find deviceToHostConverterSection in configuration");
                return;
            }
            foreach (IConfigurationElement element in deviceToHostConverter.Children)
            {
                ElementTypeDefinition deviceToHostConvertorTypeDefinition = (ElementTypeDefinition)element;
                RegisterDeviceToHostConverter(deviceToHostConvertorTypeDefinition);
            }

        }

        // Constructor that handles connectionProperties
        public ModbusDataSource(NamedProperties connectionProperties, IDPIApplication dpiApplication)
            : base(connectionProperties, dpiApplication)
        {
            // Identity is built from the same connection properties and tagged as a physical
            // device.
            ConnectionProperties = connectionProperties;
            Identity = new ModbusDeviceIdentity(connectionProperties);
            Identity.DeviceType = "PhysicalDevice";

        }

        /// <summary>
        /// Groups the requested items by the name of their configured read command, each item once
        /// per group. An item whose definition lookup throws is logged and left out, so the generic
        /// Read leaves its slot null.
        /// </summary>
        private Dictionary<string, ItemCollection> GetReadCommandItemsMap(ItemCollection itemsToRead)
        {
            Dictionary<string, ItemCollection> commands = new Dictionary<string, ItemCollection>();
            foreach (Item item in itemsToRead)
            {
                ModbusCommandDefinition definition = null;
                try
                {
                    definition = _Configuration.GetDataItemDefinition(item.Name);
                    ItemCollection collection = null;
                    commands.TryGetValue(definition.ReadCommand, out collection);
                    if (collection == null)
                    {
                        collection = new ItemCollection();
                        collection.Add(item);
                        commands.Add(definition.ReadCommand, collection);
                    }
                    else if (!collection.Contains(item))
                    {
                        collection.Add(item);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Error occured at GetReadItemCollectionMap", e);
                    
                }
            }
            return commands;
        }

        /// <summary>
        /// Asks each read command which Modbus items its items need and merges them into one
        /// collection. Only the first item for each Tag, compared with ==, is kept, so commands
        /// needing the same tag share one entry.
        /// </summary>
        private ModbusItemCollection GetModbusItemsFromReadCommands(Dictionary<string, ItemCollection> readCommandItemCollectionMap)
        {
            ModbusItemCollection collection = new ModbusItemCollection();
            foreach (KeyValuePair<String, ItemCollection> entry in readCommandItemCollectionMap)
            {

                IReadCommand readCommand = GetReadCommand(entry.Key);
                if (readCommand != null)
                {
                    foreach (ModbusItem readCommandParameter in readCommand.GetReadCommandParameters(entry.Value))
                    {
                        // Start: Optmization to avoid non unique modbus item to read.
                        if (collection.Find(p => p.Tag == readCommandParameter.Tag) == null)
                        {
                            collection.Add(readCommandParameter);
                        }
                    }
                    // End
                }
                else
                {
                    Log.Error(String.Format("ModbusDataSource::GetModbusItemCollection: ReadCommand is not found for {0} ",entry.Key));
                }
            }
            return collection;
        }

        /// <summary>
        /// Works in two passes: every Modbus item needed by any read command is read once, then
        /// each command gets the whole raw result set through SetReadResult and builds its own item
        /// values. Those values are placed at each item's index in itemsToRead. The block read's
        /// status is not used; the returned status is that of the last command, lowered to
        /// BadConfigurationError when a Good command produced a null value.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
        {
            StatusCode operationReslut = StatusCode.Bad;
            Guard.ArgumentNotNull(itemsToRead, "itemsToRead");
            values = new ItemValueResult[itemsToRead.Count];
            diagnosticInfos = new DiagnosticInfo[itemsToRead.Count];
            Dictionary<String, ItemCollection> commands = GetReadCommandItemsMap(itemsToRead);
            ModbusItemCollection modbusItemCollection = GetModbusItemsFromReadCommands(commands);
            ModbusItemValueResultCollection resultCollection = null;
            DiagnosticInfoCollection infoCollection = null;
            //I don want to get into chanel in this part need the raw data of entire address block.
            Read(context, modbusItemCollection, out resultCollection, out infoCollection);
            foreach (KeyValuePair<String, ItemCollection> entry in commands)
            {
                ItemValueResultCollection itemResultCollection = null;
                DiagnosticInfoCollection diagnosticInfoCollection = null;
                IReadCommand readCommand = GetReadCommand(entry.Key);

                // SetReadResult must come before Read so the command works on the raw results of
                // this call.
                readCommand.SetReadResult(resultCollection,infoCollection);

                operationReslut = readCommand.Read(context, entry.Value, out itemResultCollection, out diagnosticInfoCollection);

                //itemResults need to be sorted out as in the order of the item passed in by the Itemcollection
                try
                {

                    foreach (Item item in entry.Value)
                    {

                        // itemSet is the slot in the caller's arrays and itemGet the slot in this
                        // command's results. An itemSet of -1 makes SetValue throw, which is
                        // logged and ends placement for this command.
                        int itemSet = itemsToRead.IndexOf(item);

                        int itemGet = entry.Value.IndexOf(item);

                        //this will ensure that the modbus readCommand is not due to a bogus request
                        if (itemResultCollection[itemGet].Value == null && operationReslut.Code == StatusCode.GoodCode)
                        {
                            operationReslut.Code = StatusCode.BadConfigurationError;
                        }

                        values.SetValue(itemResultCollection[itemGet], itemSet);
                        diagnosticInfos.SetValue(diagnosticInfoCollection[itemGet], itemSet);
                    }
                   
                }
                catch (Exception ac)
                {
                    Log.Error("Failed to load Item in keyvaluePair", ac);
                }
            }
            return operationReslut;
        }
        /// <summary>
        /// Writes each item through its configured write command and stores the result and
        /// diagnostic at the item's index, skipping indexes beyond the caller's arrays. A
        /// ConfigurationException for one item is logged and the loop continues, while other
        /// exceptions leave the method.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfoCollection)
        {
            StatusCode operationResult = StatusCode.Bad;
            foreach (var item in itemsToWrite)
            {
                ItemResult itemResult = null;
                DiagnosticInfo diagnosticInfo = null;
                try
                {
                    operationResult = GetWriteCommandForItem(item.Name).Write(context, item, out itemResult, out diagnosticInfo);
                }
                catch (ConfigurationException e)
                {
                    Log.Error(e + item.Name);
                    diagnosticInfo = e.DiagnosticInfo;
                }
                int itemIndex = itemsToWrite.IndexOf(item);
                if (itemIndex != -1 && itemIndex < results.Length)
                    results[itemIndex] = itemResult;
                if (itemIndex != -1 && itemIndex < diagnosticInfoCollection.Length)
                    diagnosticInfoCollection[itemIndex] = diagnosticInfo;
            }
            // Every item still without a result gets one with BadDeviceWriteError, so items whose
            // command threw show a failure rather than null.
            foreach (var item in itemsToWrite)
            {
                int index = itemsToWrite.IndexOf(item);
                if (index != -1 && index < results.Length)
                {
                    if (results[index] == null)
                    {
                        ItemResult itemResult = new ItemResult(new ItemIdentifier(item.Name));
                        itemResult.StatusCode = StatusCode.BadDeviceWriteError;
                        results[index] = itemResult;
                    }
                }             }
            // The scan stops at the first null or non-Good result, and only a null changes the
            // status; otherwise the status is that of the last item written, or Bad when there
            // were none. For example, with three result slots, two items and both writes Good, the
            // empty third slot makes the status BadDeviceWriteError.
            foreach(ItemResult r in results)
            {
                if(r==null)
                {
                    operationResult.Code = StatusCode.BadDeviceWriteError;
                    break;
                }
                else if (r != null && r.StatusCode.Code != StatusCode.GoodCode)
                {
                    break;
                }
            }
            return operationResult;

        }

        /// <summary>
        /// Acts only on keys present in both the new and the current connection properties with a
        /// different value. ADDRESS also updates the Address property and the Identity entry, while
        /// BAUDRATE, PARITY and STOP_BITS only update matching Identity entries. The base class
        /// then receives all properties.
        /// </summary>
        public override void SetConnectionParameters(NamedProperties properties)
        {

            if (properties.ContainsKey("ADDRESS") &&
                       ConnectionProperties.ContainsKey("ADDRESS") &&
                       properties["ADDRESS"] != ConnectionProperties["ADDRESS"])
            {
                // Convert.ToInt32 throws FormatException for a non-numeric address, before the
                // base class sees any change.
                this.Address = Convert.ToInt32(properties["ADDRESS"]);
                if (Identity.ContainsKey("ADDRESS") && Identity["ADDRESS"] != properties["ADDRESS"])
                    Identity["ADDRESS"] = properties["ADDRESS"];
            }
            if (properties.ContainsKey("BAUDRATE") &&
                       ConnectionProperties.ContainsKey("BAUDRATE") &&
                       properties["BAUDRATE"] != ConnectionProperties["BAUDRATE"])
            {
               
                if (Identity.ContainsKey("BAUDRATE") && Identity["BAUDRATE"] != properties["BAUDRATE"])
                    Identity["BAUDRATE"] = properties["BAUDRATE"];

            }
            if (properties.ContainsKey("PARITY") &&
                       ConnectionProperties.ContainsKey("PARITY") &&
                       properties["PARITY"] != ConnectionProperties["PARITY"])
            {
                
                if (Identity.ContainsKey("PARITY") && Identity["PARITY"] != properties["PARITY"])
                    Identity["PARITY"] = properties["PARITY"];
            }
            if (properties.ContainsKey("STOP_BITS") &&
                       ConnectionProperties.ContainsKey("STOP_BITS") &&
                       properties["STOP_BITS"] != ConnectionProperties["STOP_BITS"])
            {
               
                if (Identity.ContainsKey("STOP_BITS") && Identity["STOP_BITS"] != properties["STOP_BITS"])
                    Identity["STOP_BITS"] = properties["STOP_BITS"];
            }

            base.SetConnectionParameters(properties);
            
        }

    }
}
