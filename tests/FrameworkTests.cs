using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using HartSimulation;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.HART;
using SOLRELIO.Network;
using Xunit;

namespace MeterVerification.Tests
{
    /// <summary>
    /// 010 framework: a real data source (012's HartDataSource over the stand-in transmitter) for
    /// the queue, the shipped device registry, and a device built from the shipped FDA configuration
    /// for the feature rules.
    /// </summary>
    public class FrameworkFixture : IDisposable
    {
        internal readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        internal readonly HartTransmitter Transmitter;
        internal readonly HartLoopbackChannel Channel;
        internal readonly HartDataSource DataSource;
        internal readonly DataSource IdentitySource;
        internal readonly ClientFDADevice Device;

        public FrameworkFixture()
        {
            string config = Path.Combine(Dir, "Config/HartCommandConfiguration.xml");
            Transmitter = new HartTransmitter(config, Path.Combine(Dir, "HartTransmitter.xml"), Path.Combine(Dir, "Data/ModbusRegisters.txt"));
            Channel = new HartLoopbackChannel(Transmitter);
            DataSource = new HartDataSource(new NamedProperties { { "ADDRESS", "0" }, { "VENDOR", "31" }, { "HartDeviceID", "662316" } }, null)
            {
                ConfigurationPath = config
            };
            DataSource.Initialize(Channel);

            IdentitySource = new DataSource { Identity = new DeviceIdentity { DeviceType = "hart", DeviceTypeCode = 8006, VendorCode = 31 } };
            Device = new ClientFDADevice(null, IdentitySource);
            Device.FDADeviceConfigurationPath = Path.Combine(Dir, "AppData/Devices/SnapOn/FDA_SnapOn.xml");
            Device.InitializeDeviceConfiguration();
        }

        public void Dispose()
        {
            Channel.Gate.Set();
            DataSource.Dispose();
            IdentitySource.Dispose();
        }
    }

    public class FrameworkTests : IClassFixture<FrameworkFixture>
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private readonly FrameworkFixture _F;

        public FrameworkTests(FrameworkFixture fixture) { _F = fixture; }

        private static bool WaitCompleted(IAsyncResult result)
        {
            return SpinWait.SpinUntil(() => result.IsCompleted, Timeout);
        }

        [Fact]
        public void DeviceReadIsBadWhenItsDataSourceThrows()
        {
            // Mended: the device answered Good with no results. An empty request makes the data source throw.
            ItemValueResultCollection values;
            DiagnosticInfoCollection diags;
            Assert.False(StatusCode.IsGood(new ClientFDADevice(null, _F.DataSource).Read(new OperationContext(), new ItemCollection(), out values, out diags)));
            Assert.Empty(values);
        }

        [Fact]
        public void CancelRequestsDropsTheQueuedRequestsOfThatSessionOnly()
        {
            OperationContext holder = new OperationContext { SessionID = Guid.NewGuid() };
            OperationContext cancelled = new OperationContext { SessionID = Guid.NewGuid() };
            OperationContext kept = new OperationContext { SessionID = Guid.NewGuid() };
            bool cancelledCalled = false, keptCalled = false;
            int frames;

            // Hold the worker inside a request so the next two stay queued.
            _F.Channel.Gate.Reset();
            _F.Channel.Entered.Reset();
            IAsyncResult first = _F.DataSource.ReadAsync(holder, new Item("DeviceRevision"), response => { });
            try
            {
                Assert.True(_F.Channel.Entered.Wait(Timeout));
                IAsyncResult c = _F.DataSource.ReadAsync(cancelled, new Item("Tag_Str8"), response => cancelledCalled = true);
                IAsyncResult k = _F.DataSource.ReadAsync(kept, new Item("DeviceID"), response => keptCalled = true);
                frames = _F.Channel.Frames;

                _F.DataSource.CancelRequests(cancelled.SessionID);
                Assert.True(c.IsCompleted);
                _F.Channel.Gate.Set();

                Assert.True(WaitCompleted(k));
                Assert.True(WaitCompleted(first));
            }
            finally
            {
                _F.Channel.Gate.Set();
            }
            Assert.True(keptCalled);
            Assert.False(cancelledCalled);
            Assert.Equal(2, _F.Channel.Frames - frames); // the held request and the kept one; the cancelled one never reached the device
        }

        [Theory]
        [InlineData("31", "8006", "1", "hart", "Transmitter_5700Analog", "dpi.SnapOn.Hart", @"Config\HartCommandConfiguration.xml")]
        [InlineData("0x1F", "8006", "5.3", "HART", "Transmitter_5700Analog", "dpi.SnapOn.Hart", @"Config\HartCommandConfiguration.xml")]
        [InlineData("31", "8192", "7", "ff", "Transmitter_2700FF", "dpi.SnapOn.Fieldbus", @"AppData\Devices\SnapOn\DD_SnapOn.xml")]
        [InlineData("31", "8006", "1", "ff", null, null, null)]
        [InlineData("30", "8006", "1", "hart", null, null, null)]
        [InlineData("31", "8007", "1", "hart", null, null, null)]
        public void DeviceRegistryLoadsTheShippedFileAndFindsTheDefinitionByVendorTypeAndProtocol(
            string vendor, string type, string revision, string protocol, string expectedName, string dataSource, string dataSourcePath)
        {
            DeviceRegistryConfiguration registry = new DeviceRegistry().Configuration;
            Assert.NotNull(registry);

            DeviceDefinition definition = registry.GetDeviceDefinition(vendor, type, revision, protocol);
            Assert.Equal(expectedName, definition == null ? null : definition.Name);
            if (definition != null)
            {
                Assert.Equal("SOLRELIO.DortaTro.SnapOnDevice, SOLRELIO.DortaTro", definition.ClientDeviceDefinition.Type);
                Assert.Equal(dataSourcePath, definition.GetDataSource(dataSource).ConfigurationPath);
            }
        }

        [Theory]
        [InlineData("IsHARTDevice", true)]
        [InlineData("!IsFFDevice", true)]
        [InlineData("IsHARTDevice && IsFFDevice", false)]
        [InlineData("IsFFDevice || IsHARTDevice", true)]
        [InlineData("IsFFDevice && IsFFDevice || IsHARTDevice", true)]   // && binds tighter than ||
        [InlineData("IsFFDevice && (IsFFDevice || IsHARTDevice)", false)]
        [InlineData("!(IsHARTDevice && !IsFFDevice)", false)]
        [InlineData("IsHARTDevice and not IsFFDevice", true)]
        [InlineData("NoSuchFeature", false)]
        [InlineData("IsHARTDevice && NoSuchFeature", false)]
        [InlineData("NoSuchFeature || IsHARTDevice", true)]
        [InlineData("IsHARTDevice &&", false)]
        [InlineData("(IsHARTDevice", false)]
        [InlineData("IsHARTDevice IsHARTDevice", false)]
        [InlineData("IsHARTDevice = 1", false)]
        [InlineData("", true)]
        public void FeatureSetExpressionIsEvaluatedOverTheConfiguredFeatureHandlers(string expression, bool expected)
        {
            Assert.Equal(expected, _F.Device.IsFeatureSetMatch(expression));
        }
    }
}
