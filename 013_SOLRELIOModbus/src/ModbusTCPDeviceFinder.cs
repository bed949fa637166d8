/*
 * Scans for Modbus TCP devices at one IP address and port, over a list of device addresses taken
 * from the connection properties. Initialize parses the endpoint and address list and estimates
 * the scan time. Find opens a channel and builds a Modbus data source of the type named by the
 * channel definition. It stores that source in _Source and then calls the virtual PollDevice,
 * which is empty here. GetIPRange and its two helpers expand a start and end address into every
 * dotted address between them.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Core;
using System.Net;
using DPI.Util;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using DPI;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Generic Modbus Tcp Finder
    /// </summary>
    public class ModbusTCPDeviceFinder : DeviceFinderBase, IDeviceFinder
    {
        protected IModbusDataSource _Source;
        protected IPAddress _IPAddress;
        protected List<int> _DeviceAddressList;
        protected int _Port;
        /// <summary>
        /// Gets the data source.
        /// </summary>
        public IDataSource DataSource { get { return _Source; } }
        /// <summary>
        /// Per-device poll timeout: Initialize sets it to 2000, and Find may replace it with
        /// MAX_TIMEOUT.
        /// </summary>
        protected int _SingleDevicePollTimeOut = 300;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusTCPDeviceFinder"/> class.
        /// </summary>
        /// <param name="application">The application.</param>
        public ModbusTCPDeviceFinder(IDPIApplication application)
            : base(application)
        {
            _DeviceAddressList = new List<int>();
        }
        /// <summary>
        /// Returns time left in the find process
        /// </summary>
        /// <returns></returns>
        public int GetTimeRemaining()
        {
            return TimeRemaining;
        }

        protected virtual void PollDevice() { }

        /// <summary>
        /// Executes the device find.
        /// </summary>
        public virtual void Find()
        {
            ErrorCollection.Clear();
            if (_Source != null)
            {
                // Clears the address left on the source by a previous run, so
                // GetCurrentPollAddress starts from 0.
                _Source.Address = 0;
            }
            IsStop = false;
            // Every early return below clears _IsInProgress again, so a failed run does not stay
            // marked as in progress.
            _IsInProgress = true;
            DiagnosticInfo di = null;
            if (ConnectionProperties == null)
            {
                Log.Error("Error. No ConnectionProperties information found..");
                _IsInProgress = false;
                return;
            }
            // The channel must open and return no error diagnostic; otherwise that diagnostic is
            // kept for GetErrors and the run stops.
            if (ChannelFactory.GetChannel(new OperationContext(), ConnectionProperties, this.DPIApplication, out di) == null || (di != null && StatusCode.IsError(di.StatusCode)))
            {
                Log.Error(string.Format("Failed to Initialize the channel for the type {0}", ConnectionProperties["CONNECTION_TYPE"]));
                ErrorCollection.Add(di);
                _IsInProgress = false;
                return;
            }
            if (ConnectionProperties.ContainsKey("MAX_TIMEOUT"))
            {
                // MAX_TIMEOUT replaces the per-device timeout, but the TimeRemaining value
                // computed in Initialize is not recalculated.
                _SingleDevicePollTimeOut = ConnectionProperties.GetAsInteger("MAX_TIMEOUT");
            }
            // Depends on Initialize having parsed _IPAddress and _Port; the normalised values are
            // written back so the data source created below sees the same endpoint.
            ConnectionProperties["IPADDRESS"] = _IPAddress.ToString();
            ConnectionProperties["PORT"] = _Port.ToString(); ;
            string channelName = ConnectionProperties["CONNECTION_TYPE"];
            ChannelDefinition channelDef = DPIApplication.DeviceRegistry.Configuration.GetChannelDefinition(channelName);
            if (channelDef == null)
            {
                Log.Error(string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTION_TYPE"]));
                _IsInProgress = false;
                return;
            }
            // The data source class is loaded by name from the channel definition and created with
            // its parameterless constructor; a type that is not an IModbusDataSource yields null
            // and aborts the run.
            IModbusDataSource device = Activator.CreateInstance(TypeLoader.LoadType(channelDef.DeviceFinderDataSourceType)) as IModbusDataSource;
            if (device == null)
            {
                Log.Error("Failed to Initialize ModbusDataSource");
                _IsInProgress = false;
                return;
            }

            device.ConfigurationPath = channelDef.DeviceFinderDataSourceConfigurationPath;
            device.ConnectionProperties = ConnectionProperties;
            device.Identity = new ModbusDeviceIdentity(this.ConnectionProperties);
            // Configuration path, properties and identity are all set before Initialize, and
            // _Source is assigned only afterwards, so PollDevice works with an initialised source.
            device.Initialize();
            _Source = device;
            PollDevice();
            _IsInProgress = false;
        }

        /// <summary>
        /// Initializes the specified connection properties.
        /// </summary>
        /// <param name="connectionProperties">The connection properties.</param>
        public override void Initialize(NamedProperties connectionProperties)
        {
            base.Initialize(connectionProperties);
            _DeviceAddressList = new List<int>();
            // 502 is only a fallback: if PORT is missing or not numeric, the exception skips every
            // assignment after it and leaves the address list empty.
            _Port = 502;
            try
            {
                _Port = Convert.ToInt32(ConnectionProperties["PORT"]);
                _IPAddress = IPAddress.Parse(ConnectionProperties["IPADDRESS"]);
                _DeviceAddressList = NamedProperties.ToList(ConnectionProperties["ADDRESS_SET"]);
                _SingleDevicePollTimeOut = 2000;
                // The scan estimate is one timeout per address; for example, 5 addresses give 5 ×
                // 2000 = 10000.
                TimeRemaining = _DeviceAddressList.Count * _SingleDevicePollTimeOut;
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }
        }

        protected uint reverseBytesArray(uint ip)
        {
            // Reverses the four bytes of the host-order value so that, when it is passed to the
            // IPAddress constructor, the octets come out in their usual dotted order.
            return (uint)BitConverter.ToInt32(BitConverter.GetBytes(ip).Reverse().ToArray(), 0);
        }

        protected uint ipToUint(byte[] ipBytes)
        {
            ByteConverter converter = new ByteConverter();
            uint returnValue = 0;
            int iterations = 24;
            foreach (var item in ipBytes)
            {
                if (returnValue == 0)
                {
                    returnValue = ((uint)converter.ConvertTo(item, typeof(uint)) << iterations);
                    iterations -= 8;
                    continue;
                }
                else if (iterations >= 8)
                {
                    returnValue += ((uint)converter.ConvertTo(item, typeof(uint)) << iterations);
                }
                else
                {
                    returnValue += ((uint)converter.ConvertTo(item, typeof(uint)));
                }
                iterations -= 8;
            }
            return returnValue;
        }

        public IEnumerable<string> GetIPRange(IPAddress startIP, IPAddress endIP)
        {
            uint sIP = ipToUint(startIP.GetAddressBytes());
            uint eIP = ipToUint(endIP.GetAddressBytes());
            while (sIP <= eIP)
            {
                yield return new IPAddress(reverseBytesArray(sIP)).ToString();
                sIP++;
            }
        }

        /// <summary>
        /// Returns current poll address being polled
        /// </summary>
        /// <returns></returns>
        public virtual int GetCurrentPollAddress()
        {
            // Reports 0 until Find has created a data source.
            return (_Source != null) ? _Source.Address : 0;
        }

        #region IDeviceFinder Members


        /// <summary>
        /// These explicit IDeviceFinder members simply forward to the base class's
        /// ConnectionProperties and GetErrors.
        /// </summary>
        NamedProperties IDeviceFinder.ConnectionProperties
        {
            get
            {
                return ConnectionProperties;
            }
            set
            {
                ConnectionProperties = value;
            }
        }

        DiagnosticInfoCollection IDeviceFinder.GetErrors()
        {
            return GetErrors();
        }
        #endregion
    }
}
