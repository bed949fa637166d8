using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AmsSimulation;
using DPI.Localization;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.DortaTro;
using SOLRELIO.HART;
using SOLRELIO.Network;
using Xunit;

namespace MeterVerification.Tests
{
    /// <summary>
    /// 014 against the simulated AMS OPC server (plant AMSPLANT, data file AmsOpcServer.xml beside
    /// the tests; HART_Frame answered by the stand-in transmitter it names): an FF channel and
    /// AMSDataSource on FT-201, a HART channel and AMSHartDataSource on FT-101, as 003/004 set them up.
    /// </summary>
    public class DeviceAccessFixture : IDisposable
    {
        internal const string FFDevice = "0003102000-FT201-0001";
        internal const string HartDevice = "0000001F1F460A1B2C";
        /// <summary>
        /// Data and configuration files are looked up beside the test assembly, not in the working
        /// directory.
        /// </summary>
        internal readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// FF devices are addressed under /BLOCK/ and HART devices under /Param/. The FF data
        /// source takes the same prefix as its channel.
        /// </summary>
        internal readonly AMSChannelMaster FFChannel = new AMSChannelMaster("/DeviceId/" + FFDevice + "/BLOCK/");
        internal readonly AMSChannelMaster HartChannel = new AMSChannelMaster("/DeviceId/" + HartDevice + "/Param/");
        internal readonly AMSDataSource FFSource = new AMSDataSource("/DeviceId/" + FFDevice + "/BLOCK/");
        internal readonly AMSHartDataSource HartSource;

        /// <summary>
        /// Each source is given its paths before Initialize, and Initialize is handed the already
        /// connected channel. Identity is set after Initialize, in the same order 003/004 use.
        /// </summary>
        public DeviceAccessFixture()
        {
            string dd = Path.Combine(Dir, "AppData/Devices/SnapOn/DD_SnapOn.xml");
            // If the simulated server cannot be reached, fixture construction fails, and with it
            // every test of the class.
            Assert.True(FFChannel.Connect("AMSPLANT"));
            FFSource.DDConfigurationPath = dd;
            FFSource.Initialize(FFChannel);
            // Type code 8192 (0x2000) at revision 7 is the FF row that the support-gate theory
            // below expects to be unsupported.
            FFSource.Identity = new AMSDeviceIdentity { DeviceType = "ff", DeviceTypeCode = 8192, SoftwareRevision = 7, VendorCode = 31, DeviceID = FFDevice };

            Assert.True(HartChannel.Connect("AMSPLANT"));
            HartSource = new AMSHartDataSource(new NamedProperties { { "CONNECTION_TYPE", "dpi.SnapOn.Hart" } }, null);
            HartSource.ConfigurationPath = Path.Combine(Dir, "Config/HartCommandConfiguration.xml");
            HartSource.DDConfigurationPath = dd;
            HartSource.Initialize(HartChannel);
            AMSDeviceIdentity identity = new AMSDeviceIdentity { DeviceType = "hart", DeviceTypeCode = 8006, SoftwareRevision = 1, VendorCode = 31, DeviceID = HartDevice };
            // The validity-group test reads this value back as 700HartDevID_700.
            identity["HartDeviceID"] = "662316";
            identity.Address = 0;
            HartSource.Identity = identity;
            HartSource.AddRawHartCmd();
        }

        /// <summary>
        /// A fresh container is used unless the caller passes one. Callers stop the device in a
        /// finally so that its notify worker ends.
        /// </summary>
        internal SnapOnDevice BuildDevice(IDataSource source, DPIContainer container = null)
        {
            SnapOnDevice device = new SnapOnDevice(container ?? new DPIContainer(), source);
            device.FDADeviceConfigurationPath = Path.Combine(Dir, "AppData/Devices/SnapOn/FDA_SnapOn.xml");
            device.DeviceConfigurationPath = Path.Combine(Dir, "AppData/Devices/SnapOn/UI_SnapOn.xml");
            device.Initialize();
            return device;
        }

        /// <summary>
        /// The FF device is put back online first, in case a test left it offline, and then both
        /// channels are shut down.
        /// </summary>
        public void Dispose()
        {
            SimulatedAmsServer.GetDevice(FFDevice).Online = true;
            FFChannel.Shutdown();
            HartChannel.Shutdown();
            FFSource.Dispose();
        }
    }

    /// <summary>
    /// All tests share one fixture and one simulated server. Tests that change server state
    /// (Online, FFBlockModeTarget, FactoryAvgDriveGain) put it back in a finally.
    /// </summary>
    public class DeviceAccessTests : IClassFixture<DeviceAccessFixture>
    {
        private readonly DeviceAccessFixture _F;

        public DeviceAccessTests(DeviceAccessFixture fixture) { _F = fixture; }

        /// <summary>
        /// Returns the combined status of the read. Each item's own status and value are in the
        /// values collection.
        /// </summary>
        private static StatusCode Read(IDataSource source, out ItemValueResultCollection values, params string[] names)
        {
            ItemCollection items = new ItemCollection();
            items.AddItems(names);
            DiagnosticInfoCollection diags;
            return source.Read(new OperationContext(), items, out values, out diags);
        }

        [Fact]
        public void ChannelConnectsToTheAmsPlantServerAndRefusesAnUnknownPlant()
        {
            // Uses its own channel, so this Shutdown leaves the fixture's FF channel connected.
            AMSChannelMaster channel = new AMSChannelMaster("/DeviceId/" + DeviceAccessFixture.FFDevice + "/BLOCK/");
            Assert.True(channel.Connect("AMSPLANT"));
            channel.Shutdown();

            // An unknown plant gives false rather than an exception.
            Assert.False(new AMSChannelMaster("/DeviceId/x/BLOCK/").Connect("NOPLANT"));
        }

        [Fact]
        public void FFDataSourceReadsAndWritesDDItemsThroughTheOpcServer()
        {
            ItemValueResultCollection values;
            StatusCode status = Read(_F.FFSource, out values, "DeviceTypeCode", "AttachedCoreSoftwareRevision");
            Assert.True(StatusCode.IsGood(status));
            Assert.Equal(8192, Convert.ToInt32(values["DeviceTypeCode"].Value));
            // This exact float comparison holds only if the server's value converts to exactly
            // 3.4f.
            Assert.Equal(3.4f, Convert.ToSingle(values["AttachedCoreSoftwareRevision"].Value));

            // Mended: WriteOPCItem wrote to tag + "/Param/" + name, an item the server does not have.
            ItemResultCollection results;
            DiagnosticInfoCollection diags;
            SimulatedDevice device = SimulatedAmsServer.GetDevice(DeviceAccessFixture.FFDevice);
            // The current value is kept so the finally can restore it for the other tests.
            object before = device.GetItemValue("TRANSDUCER.FFBlockModeTarget");
            try
            {
                // The DD name FFBlockModeTarget must land on the server item
                // TRANSDUCER.FFBlockModeTarget. It is written as a byte.
                status = _F.FFSource.Write(new OperationContext(), new ItemValueCollection { new ItemValue("FFBlockModeTarget", (byte)128) }, out results, out diags);
                Assert.True(StatusCode.IsGood(status));
                Assert.Equal(128, Convert.ToInt32(device.GetItemValue("TRANSDUCER.FFBlockModeTarget")));
            }
            finally
            {
                // The restore's status is not checked, so a failed restore does not hide the real
                // assertion failure.
                _F.FFSource.Write(new OperationContext(), new ItemValueCollection { new ItemValue("FFBlockModeTarget", before) }, out results, out diags);
            }
        }

        [Fact]
        public void FFDataSourceReadKeepsEachItemsStatusAndAnswersTheFailure()
        {
            // FlowCalFactor_Str10 is mapped but the server does not serve it.
            ItemValueResultCollection values;
            // The unserved item sits between two good ones, which shows that the item after a
            // failure is still read.
            StatusCode status = Read(_F.FFSource, out values, "DeviceTypeCode", "FlowCalFactor_Str10", "AttachedCoreSoftwareRevision");
            // One failing item makes the combined status bad, while the good items keep their own
            // good status.
            Assert.False(StatusCode.IsGood(status));
            Assert.False(StatusCode.IsGood(values["FlowCalFactor_Str10"].StatusCode));
            Assert.True(StatusCode.IsGood(values["AttachedCoreSoftwareRevision"].StatusCode));
        }

        [Fact]
        public void GroupReadOfAnOfflineDeviceAnswersCommunicationErrorAndMarksCommFail()
        {
            // Mended: the AMS comm error 0x8004F003 was compared with a constant outside Int32, so
            // group reads never answered 5101 and DDCommand never set COMMFAIL.
            SimulatedAmsServer.GetDevice(DeviceAccessFixture.FFDevice).Online = false;
            try
            {
                ItemValueResultCollection values;
                DiagnosticInfoCollection diags;
                // Reads through DDCommand directly, which is the group-read path.
                using (DDCommand command = new DDCommand(_F.FFSource, _F.FFChannel))
                {
                    StatusCode status = command.Read(new OperationContext(), new ItemCollection { new Item("DeviceTypeCode") }, out values, out diags);
                    Assert.Equal(StatusCode.BadCommunicationError, status.Code);
                }
                // After the failed read the communication status is 1.
                Assert.Equal(1, _F.FFSource.GetCommunicationStatus());
            }
            finally
            {
                SimulatedAmsServer.GetDevice(DeviceAccessFixture.FFDevice).Online = true;
            }
            ItemValueResultCollection again;
            // A good read once the device is back online resets the status to 0, so the flag
            // follows the latest read.
            Assert.True(StatusCode.IsGood(Read(_F.FFSource, out again, "DeviceTypeCode")));
            Assert.Equal(0, _F.FFSource.GetCommunicationStatus());
        }

        [Fact]
        public void HartDataSourceReadsThroughTheAmsHartPassThrough()
        {
            ItemValueResultCollection values;
            StatusCode status = Read(_F.HartSource, out values, "DeviceTypeCode", "Tag_Str8", "FCFValidationCounter");
            Assert.True(StatusCode.IsGood(status));
            // Assert.Equal on boxed values also compares types, so the source must hand back a
            // ushort, not an int.
            Assert.Equal((ushort)8006, values["DeviceTypeCode"].Value);   // command 0, short frame
            Assert.Equal("FT-101", values["Tag_Str8"].Value);             // command 13, long frame
            Assert.Equal((ushort)3, values["FCFValidationCounter"].Value);
        }

        [Theory]
        [InlineData(HartFrameType.Short, 0, 0)]
        [InlineData(HartFrameType.Short, 250, 64)] // not implemented
        [InlineData(HartFrameType.Long, 13, 0)]
        [InlineData(HartFrameType.Long, 250, 64)]
        public void PassThroughReturnsTheReplyFrameWithTheResponseCodeBehindItsHeader(HartFrameType type, int command, int responseCode)
        {
            // Mended: the response code was read at [8] also behind the 4-byte header of a short
            // frame, and ExecuteQuerySync returned the empty result it had queued.
            bool isLong = type == HartFrameType.Long;
            byte[] request = new HartFrame
            {
                FrameType = type, Command = (byte)command, ManufactureID = 0x1F, DeviceID = 0x0A1B2C,
                Delimiter = isLong ? HartDelimiter.MasterToSlaveLong : HartDelimiter.MasterToSlave
            }.Pack(HartMasterType.PrimaryMaster);

            IChannelResponse response = _F.HartChannel.ExecuteQuerySync(new ChannelQuery { Data = request, Context = new OperationContext() });

            Assert.Equal(responseCode, response.StatusCode.Code);
            HartFrame reply = new HartFrame();
            Assert.True(reply.Unpack(response.Data));
            Assert.Equal(command, reply.Command);
            Assert.Equal(type, reply.FrameType);
            // The response code is the first data byte for both frame types: 0 for command 0 and
            // 13, 64 for command 250.
            Assert.Equal(responseCode, reply.Data[0]);
        }

        [Fact]
        public void StandInHartDeviceIsNotMeterVerificationSupportedSoItsLicenceTypeIsNotApplicable()
        {
            SnapOnDevice device = _F.BuildDevice(_F.HartSource);
            try
            {
                Assert.True(device.IsFeatureEnabled("IsHARTDevice"));
                Assert.False(device.IsFeatureEnabled("IsMCSupported"));
                Assert.Equal(AppConstants.SMVLicenseType.NotApplicable.ToString(), device.SMVLicenseType);
            }
            finally
            {
                device.Stop(); // ends its notify worker (a BackgroundWorker the test runner waits for)
            }
        }

        [Fact]
        public void ProxyServerBrowsesThePlantNetworksAndRunsARawHartCommand()
        {
            // 004 NetWorkHandler: GetNetWorkTree per plant server, then ReadCmd on a device's HART_Frame.
            OPCProxyServer proxy = new OPCProxyServer();
            Assert.True(proxy.Connect("AMSPLANT"));
            try
            {
                TreeNode tree = proxy.GetNetWorkTree();
                // Network order follows the simulated server's data file.
                Assert.Equal(new[] { "HART Modem 1", "FF H1 Segment 1" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                TreeNode devices = tree.Nodes[0].Nodes[0];
                Assert.Equal("Device", devices.Text);
                Assert.Equal(new[] { "FT-101", "FT-102" }, devices.Nodes.Cast<TreeNode>().Select(n => n.Text));
                // Name holds the full tree path, while Text holds only the tag.
                Assert.Equal("/HART Modem 1/Device/FT-101", devices.Nodes[0].Name);
                Assert.Equal("FT-201", tree.Nodes[1].Nodes[0].Nodes[0].Text);

                // ReadCmd addresses the device named by _DeviceTag, in the same /DeviceId/…/Param/
                // form the HART channel uses.
                proxy._DeviceTag = "/DeviceId/" + DeviceAccessFixture.HartDevice + "/Param/";
                byte[] response;
                // Command 0 with an empty payload.
                proxy.ReadCmd(new byte[0], 0, out response);
                Assert.NotNull(response);
                Assert.Equal(response.Length - 2, (response[0] << 8) | response[1]); // 2-byte length prefix
                Assert.Equal(0, response[2]);                                        // response code
                Assert.Equal(0x1F46, (response[5] << 8) | response[6]);              // command 0: type code 8006
            }
            finally
            {
                // Disconnect runs in a finally so a failed assertion does not leave the proxy
                // connected.
                proxy.Disconnect();
            }
        }

        [Fact]
        public void DeviceValidityGroupListsItsItemsAndReadsTheTransmitterValuesThroughTheDevice()
        {
            // The application's container holds the string provider the group labels come from.
            DPIContainer container = new DPIContainer();
            container.RegisterInstanceWithLifetimeManager<IResourceProvider>(new ResourceProvider());
            SnapOnDevice device = _F.BuildDevice(_F.HartSource, container);
            try
            {
                ItemCollection items = device.GetItemCollectionFromGroup("DeviceValidityVars");
                // Items must come back in the group's own item-list order, not just as the same
                // set.
                Assert.Equal(device.GetGroup("DeviceValidityVars").ItemList.Select(i => i.Name), items.Select(i => i.Name));
                Assert.Contains("DeviceTypeCode", items.Select(i => i.Name));
                Assert.Contains("700HartDevID_700", items.Select(i => i.Name));
                // An unknown group gives an empty collection, not null or an exception.
                Assert.Empty(device.GetItemCollectionFromGroup("NoSuchGroup"));

                ItemValueResultCollection values;
                DiagnosticInfoCollection diags;
                Assert.True(StatusCode.IsGood(device.MsgRead(new OperationContext(), items, out values, out diags)));
                Assert.Equal(8006, Convert.ToInt32(values["DeviceTypeCode"].Value));
                // 662316 is the HartDeviceID the fixture put on the HART identity.
                Assert.Equal(662316, Convert.ToInt32(values["700HartDevID_700"].Value));
            }
            finally
            {
                device.Stop();
            }
        }

        [Fact]
        public void FactoryDriveGainCommandsSelectRegister4517AndReadOrWriteItsFloatOverHart()
        {
            // The data source is set before Initialize.
            HartConfiguration config = new HartConfiguration(Path.Combine(_F.Dir, "Config/HartCommandConfiguration.xml")) { DataSource = _F.HartSource };
            config.Initialize();
            HartCommandDefinition read = (HartCommandDefinition)config.GetSection(HartConfiguration.CommandSectionName).GetElement("ReadModbusOverHartValue");
            HartCommandDefinition write = (HartCommandDefinition)config.GetSection(HartConfiguration.CommandSectionName).GetElement("WriteModbusOverHartValue");
            // Both commands go through the fixture's HART channel and therefore share one device
            // register.
            ReadFactoryAverageDriveGainOverModbusCommand reader = new ReadFactoryAverageDriveGainOverModbusCommand(_F.HartSource, read, config, _F.HartChannel);
            WriteFactoryAverageDriveGainOverModbusCommand writer = new WriteFactoryAverageDriveGainOverModbusCommand(_F.HartSource, write, config, _F.HartChannel);
            Func<object> readGain = () =>
            {
                ItemValueResultCollection values;
                DiagnosticInfoCollection diags;
                Assert.True(StatusCode.IsGood(reader.Read(new OperationContext(), new ItemCollection { new Item("FactoryAvgDriveGain") }, out values, out diags)));
                return values["FactoryAvgDriveGain"].Value;
            };
            Func<float, StatusCode> writeGain = gain =>
            {
                ItemResultCollection results;
                DiagnosticInfoCollection diags;
                return writer.Write(new OperationContext(), new ItemValueCollection { new ItemValue("FactoryAvgDriveGain", gain) }, out results, out diags);
            };

            // 3.5 is the starting value. The finally writes it back so the device reads the same
            // for the next run.
            Assert.Equal(3.5f, readGain()); // register 4517 of the shared register file
            try
            {
                Assert.True(StatusCode.IsGood(writeGain(7.25f)));
                // 7.25 and 3.5 are exact in binary floating point (29/4 and 7/2), so exact
                // equality after the round trip is sound.
                Assert.Equal(7.25f, readGain());
            }
            finally
            {
                writeGain(3.5f);
            }
        }

        [Theory]
        [InlineData(0x2000, "ff", 7, false)]   // the FF stand-in: 2700 FF below 9
        [InlineData(0x2000, "ff", 9, true)]
        [InlineData(0xF104, "hart", 4, false)] // 3051C HART needs 4.1 (the identity revision is whole)
        [InlineData(0xF104, "hart", 5, true)]
        [InlineData(0xF11A, "hart", 0, true)]  // Coriolis 5700 HART at any revision
        [InlineData(8006, "hart", 9, false)]   // the HART stand-in's type: not listed
        public void MeterVerificationSupportGateFollowsTypeAndRevision(int typeCode, string protocol, int revision, bool supported)
        {
            using (DataSource source = new DataSource { Identity = new AMSDeviceIdentity { DeviceType = protocol, DeviceTypeCode = typeCode, SoftwareRevision = revision } })
            {
                // A null container is enough here, because only InitializeDeviceConfiguration is
                // run.
                ClientFDADevice device = new ClientFDADevice(null, source);
                device.FDADeviceConfigurationPath = Path.Combine(_F.Dir, "AppData/Devices/SnapOn/FDA_SnapOn.xml");
                device.InitializeDeviceConfiguration();
                Assert.Equal(supported, device.IsFeatureEnabled("IsMCSupported"));
            }
        }
    }
}
