using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DPI.DataAccess;
using HartSimulation;
using SOLRELIO.Common;
using SOLRELIO.DA.HART;
using SOLRELIO.Data;
using SOLRELIO.HART;
using SOLRELIO.Network;
using Xunit;

namespace MeterVerification.Tests
{
    /// <summary>
    /// In-process channel handing each HART request frame to the stand-in transmitter (the only
    /// channel a HartDataSource has here besides 014's AMS one). Gate blocks a query until set, so a
    /// test can hold the data source's worker on one request.
    /// </summary>
    internal class HartLoopbackChannel : IChannel
    {
        private readonly HartTransmitter _Transmitter;
        public readonly ManualResetEventSlim Gate = new ManualResetEventSlim(true);
        public readonly ManualResetEventSlim Entered = new ManualResetEventSlim(false);
        public int Frames;

        public HartLoopbackChannel(HartTransmitter transmitter) { _Transmitter = transmitter; }
        public NamedProperties ConnectionProperties { get; set; } = new NamedProperties();
        public void Start() { }
        public void Stop() { }
        public void RequestChannel(object user) { }
        public void ReleaseChannel(object user) { }
        /// <summary>
        /// Runs synchronously and returns the result that ExecuteQuerySync stored, so asynchronous
        /// callers always get back a completed result.
        /// </summary>
        public IAsyncResult ExecuteQuery(IChannelQuery query) { ExecuteQuerySync(query); return query.AsyncResult; }

        public IChannelResponse ExecuteQuerySync(IChannelQuery query)
        {
            Entered.Set();
            // The return value is ignored: if no test sets the gate, the query goes ahead after 10
            // seconds instead of blocking forever.
            Gate.Wait(TimeSpan.FromSeconds(10));
            // Counted after the gate, so a held request shows up in Frames only once it is
            // released.
            Interlocked.Increment(ref Frames);
            byte[] reply = _Transmitter.Respond((byte[])query.Data);
            AsyncQueryResult result = new AsyncQueryResult { IsCompleted = true, CompletedSynchronously = true };
            HartFrame frame = new HartFrame();
            // A missing reply or one that fails to unpack (bad checksum, wrong length) gives Bad
            // status and no data.
            if (reply == null || !frame.Unpack(reply))
            {
                result.Response.StatusCode = StatusCode.Bad;
            }
            else
            {
                result.Response.Data = reply;
                // The first data byte of the reply becomes the query's status code.
                result.Response.StatusCode = new StatusCode((int)frame.Data[0]);
            }
            query.AsyncResult = result;
            return result.Response;
        }

        public List<IOBuffer> GetChannelTrafficData(int position, int count) { return new List<IOBuffer>(); }
        public List<IOBuffer> GetChannelTrafficData(long startTicks, long endTicks) { return new List<IOBuffer>(); }
        public void CancelRequests(Guid sessionID) { }
        public void Dispose() { }
    }

    /// <summary>
    /// A HartDataSource bound (Initialize(IChannel)) to the stand-in transmitter with the shipped
    /// HART command configuration; values from a copy of the shipped data file in which alarm group 1
    /// is active and not acknowledged (word 3).
    /// </summary>
    public class HartFixture : IDisposable
    {
        internal readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        internal readonly string ConfigPath;
        /// <summary>
        /// A unique temp file per fixture, so the edited copy never overwrites the shipped file.
        /// Dispose deletes it.
        /// </summary>
        internal readonly string DataPath = Path.Combine(Path.GetTempPath(), "HartTests." + Guid.NewGuid().ToString("N") + ".xml");
        internal readonly HartTransmitter Transmitter;
        internal readonly HartLoopbackChannel Channel;
        internal readonly HartDataSource DataSource;

        public HartFixture()
        {
            ConfigPath = Path.Combine(Dir, "Config/HartCommandConfiguration.xml");
            // An exact text match: if the shipped file formats this element differently, nothing
            // is replaced and the alarm test fails. 3 is 0b11: bit 0 set (active) and bit 1 set
            // (not acknowledged).
            File.WriteAllText(DataPath, File.ReadAllText(Path.Combine(Dir, "HartTransmitter.xml"))
                .Replace("<Value Name=\"AlarmStatusWord:1\" Value=\"0\"/>", "<Value Name=\"AlarmStatusWord:1\" Value=\"3\"/>"));
            Transmitter = new HartTransmitter(ConfigPath, DataPath, Path.Combine(Dir, "Data/ModbusRegisters.txt"));
            Channel = new HartLoopbackChannel(Transmitter);
            NamedProperties props = new NamedProperties { { "ADDRESS", "0" }, { "VENDOR", "31" }, { "HartDeviceID", "662316" } };
            DataSource = new HartDataSource(props, null) { ConfigurationPath = ConfigPath };
            DataSource.Initialize(Channel);
        }

        internal ItemValueResultCollection Read(out StatusCode status, params string[] names)
        {
            ItemCollection items = new ItemCollection();
            items.AddItems(names);
            ItemValueResultCollection values;
            DiagnosticInfoCollection diags;
            status = DataSource.Read(new OperationContext(), items, out values, out diags);
            return values;
        }

        internal StatusCode Write(string name, object value)
        {
            ItemResult result;
            DiagnosticInfo diag;
            return DataSource.Write(new OperationContext(), new ItemValue(name, value), out result, out diag);
        }

        public void Dispose()
        {
            DataSource.Dispose();
            File.Delete(DataPath);
        }
    }

    public class HartTests : IClassFixture<HartFixture>
    {
        private readonly HartFixture _F;

        public HartTests(HartFixture fixture) { _F = fixture; }

        [Fact]
        public void ReadGroupsItemsByCommandAndUnpacksTheTransmitterIdentity()
        {
            int before = _F.Channel.Frames;
            StatusCode status;
            ItemValueResultCollection v = _F.Read(out status, "DeviceTypeCode", "DeviceRevision", "DeviceID", "Tag_Str8", "Date");

            Assert.True(StatusCode.IsGood(status));
            // Items sharing a command are read in one frame, so five items cost two frames.
            Assert.Equal(2, _F.Channel.Frames - before); // command 0 (short frame) and command 13 (long frame), each once
            Assert.Equal((ushort)8006, v["DeviceTypeCode"].Value);
            Assert.Equal((byte)1, v["DeviceRevision"].Value);
            Assert.Equal(662316u, v["DeviceID"].Value);
            Assert.Equal("FT-101", v["Tag_Str8"].Value);
            Assert.Equal(new DateTime(2024, 1, 15), v["Date"].Value);
        }

        [Fact]
        public void WriteSendsTheItemWithTheCommandsFixedValuesToTheTransmitter()
        {
            Assert.True(StatusCode.IsGood(_F.Write("StiffnessLimitSetpoint", 4.5f)));
            Assert.Equal("4.5", _F.Transmitter.GetValue("", "StiffnessLimitSetpoint"));

            Assert.True(StatusCode.IsGood(_F.Write("EnableFCFVerification", 1)));
            Assert.Equal("1", _F.Transmitter.GetValue("", "EnableFCFVerification"));
            // OutputStateDuringFCFV is not written by the test. It reaches the transmitter as a
            // fixed value of the command that carries EnableFCFVerification.
            Assert.Equal("0", _F.Transmitter.GetValue("", "OutputStateDuringFCFV"));
            // Restores the flag so later tests on the shared transmitter start from the same
            // value.
            Assert.True(StatusCode.IsGood(_F.Write("EnableFCFVerification", 0)));
        }

        [Fact]
        public void ArrayReadLeavesAnItemNoCommandCarriesWithoutValueAndWithFailureStatus()
        {
            ItemValueResult[] values;
            DiagnosticInfo[] diags;
            _F.DataSource.Read(new OperationContext(), new ItemCollection { new Item("NoSuchItem"), new Item("DeviceRevision") }, out values, out diags);

            Assert.Null(values[0].Value);
            Assert.Equal(5104, values[0].StatusCode.Code);
            Assert.Equal((byte)1, values[1].Value);
            Assert.True(StatusCode.IsGood(values[1].StatusCode));
        }

        [Fact]
        public void AlarmLogReadsOneRequestPerGroupAndInvertsTheAcknowledgeBit()
        {
            int before = _F.Channel.Frames;
            StatusCode status;
            ItemValueResultCollection v = _F.Read(out status, "ElectronicsFailedActive", "ElectronicsFailedAcknowledged",
                "SensorFailedActive", "SensorFailedAcknowledged");

            Assert.True(StatusCode.IsGood(status));
            // One request per alarm group: two groups, two frames, even though four items are
            // read.
            Assert.Equal(2, _F.Channel.Frames - before);
            Assert.Equal(false, v["ElectronicsFailedActive"].Value);     // group 0 word 0
            Assert.Equal(true, v["ElectronicsFailedAcknowledged"].Value); // bit 1 clear = acknowledged
            Assert.Equal(true, v["SensorFailedActive"].Value);           // group 1 word 3
            Assert.Equal(false, v["SensorFailedAcknowledged"].Value);
        }

        [Fact]
        public void ModbusOverHartReadCommandAnswersTheConfiguredValueOfTheItem()
        {
            // Mended: the command answered the definition's name instead of its value.
            HartConfiguration config = new HartConfiguration(_F.ConfigPath);
            config.DataSource = _F.DataSource;
            config.Initialize();
            config.GetSection(HartConfiguration.DataItemSectionName)
                .AddElement(new VariableDefinition { Name = "ModbusDataItemName", Value = "4517" });
            HartCommandDefinition tag = (HartCommandDefinition)config.GetSection(HartConfiguration.CommandSectionName).GetElement("ReadUniqueIdentifier");
            ModbusOverHartReadCommand command = new ModbusOverHartReadCommand(_F.DataSource, tag, config, _F.Channel);

            ItemValueResultCollection values;
            DiagnosticInfoCollection diags;
            StatusCode status = command.Read(new OperationContext(), new ItemCollection { new Item("ModbusDataItemName") }, out values, out diags);

            Assert.True(StatusCode.IsGood(status));
            Assert.Equal("4517", values["ModbusDataItemName"].Value);
        }

        [Fact]
        public void TransactionWriteCachesTheIndexAndReusesItWhenTheIndexIsNotWritten()
        {
            Assert.True(StatusCode.IsGood(_F.Write("TimePeriodCoeffIndex", (ushort)5)));
            Assert.Equal("5", _F.Transmitter.GetValue("", "TimePeriodCoeffIndex"));
            // A written index is kept in the data source's cache.
            Assert.Equal((ushort)5, _F.DataSource.GetIndexItemValue("TimePeriodCoeffIndex"));

            // A write carrying only the fixed transaction number takes the index from the cache.
            HartConfiguration config = new HartConfiguration(_F.ConfigPath) { DataSource = _F.DataSource };
            config.Initialize();
            HartCommandDefinition tag = (HartCommandDefinition)config.GetSection(HartConfiguration.CommandSectionName).GetElement("WriteTimePeriodCoeffIndex");
            FixedWriteTransactionCommand command = new FixedWriteTransactionCommand(_F.DataSource, tag, config, _F.Channel);
            // The cache now differs from the 5 the transmitter holds, so a 7 arriving there can
            // only come from the cache.
            _F.DataSource.SetIndexItemValue("TimePeriodCoeffIndex", (ushort)7);
            ItemResultCollection results;
            DiagnosticInfoCollection diags;
            StatusCode status = command.Write(new OperationContext(), new ItemValueCollection { new ItemValue("TransactionCommandNumber", (byte)1) }, out results, out diags);

            Assert.True(StatusCode.IsGood(status));
            Assert.Equal("7", _F.Transmitter.GetValue("", "TimePeriodCoeffIndex"));
            Assert.Equal("1", _F.Transmitter.GetValue("", "TransactionCommandNumber"));
        }

        [Theory]
        [InlineData(HartFrameType.Short, HartDelimiter.MasterToSlave, HartMasterType.PrimaryMaster, "FF-FF-FF-FF-FF-02-80-00-00-82")]
        [InlineData(HartFrameType.Short, HartDelimiter.MasterToSlave, HartMasterType.SecondaryMaster, "FF-FF-FF-FF-FF-02-03-00-00-01")]
        [InlineData(HartFrameType.Long, HartDelimiter.MasterToSlaveLong, HartMasterType.PrimaryMaster, "FF-FF-FF-FF-FF-82-9F-00-0A-1B-2C-0D-01-07-2B")]
        public void FramePacksAddressByFrameTypeWithXorChecksumAndUnpacksBack(HartFrameType type, HartDelimiter delimiter, HartMasterType master, string expected)
        {
            // Worked example: a short frame's address byte is 0x80 for the primary master OR the
            // polling address (0x80 or 0x03). A long frame's is 0x80 | 0x1F = 0x9F, then 00 and
            // the device ID 0A-1B-2C. The checksum XORs everything after the FF preamble:
            // 02^80^00^00 = 82.
            bool isLong = type == HartFrameType.Long;
            HartFrame frame = new HartFrame
            {
                FrameType = type, Delimiter = delimiter, Command = (byte)(isLong ? 13 : 0),
                PollingAddress = (byte)(master == HartMasterType.PrimaryMaster ? 0 : 3),
                ManufactureID = 0x1F, DeviceID = 0x0A1B2C, Data = isLong ? new byte[] { 7 } : new byte[0]
            };
            byte[] packed = frame.Pack(master);
            Assert.Equal(expected, BitConverter.ToString(packed));

            HartFrame back = new HartFrame();
            Assert.True(back.Unpack(packed));
            Assert.Equal(type, back.FrameType);
            Assert.Equal(master, back.MasterType);
            Assert.Equal(frame.Command, back.Command);
            // A short frame carries only the polling address, so its unpacked DeviceID is 0.
            Assert.Equal(isLong ? 0x0A1B2CL : 0L, back.DeviceID);
            Assert.Equal(frame.Data, back.Data);
        }

        [Theory]
        [InlineData(-1)] // checksum byte changed
        [InlineData(-2)] // data byte changed
        public void FrameWithChecksumMismatchOrCutShortIsRejected(int offsetFromEnd)
        {
            byte[] packed = new HartFrame { FrameType = HartFrameType.Long, Delimiter = HartDelimiter.SlaveToMasterLong, Command = 13, Data = new byte[] { 0, 0, 5 } }
                .Pack(HartMasterType.PrimaryMaster);
            // -1 flips the checksum and -2 flips the last data byte. Either way the XOR no longer
            // matches.
            packed[packed.Length + offsetFromEnd] ^= 0x01;
            Assert.False(new HartFrame().Unpack(packed));

            // Dropping two bytes leaves fewer bytes than the byte count declares.
            byte[] cut = new byte[packed.Length - 2];
            Array.Copy(packed, cut, cut.Length);
            Assert.False(new HartFrame().Unpack(cut));
        }

        [Theory]
        [InlineData("Float", 4, 3.5f, "40-60-00-00")]
        [InlineData("Float", 4, -2.25f, "C0-10-00-00")]
        [InlineData("Int16", 2, (short)-2, "FF-FE")]
        [InlineData("Int24", 3, -1, "FF-FF-FF")]
        [InlineData("UInt32", 3, 662316u, "0A-1B-2C")]
        [InlineData("Packed", 3, "ABCD", "04-20-C4")]
        [InlineData("Packed", 6, "FT-101", "19-4B-71-C3-18-20")]
        [InlineData("String", 4, "AB", "41-42-20-20")]
        public void ParameterPacksBigEndianOrPackedAsciiAndUnpacksToTheSameValue(string dataType, int length, object value, string expected)
        {
            // Numbers are big-endian (3.5f is 40-60-00-00), and UInt32 with length 3 keeps the low
            // three bytes. Packed ASCII puts four 6-bit characters into three bytes: A,B,C,D =
            // 1,2,3,4 gives 000001 000010 000011 000100 = 04-20-C4. String pads with spaces
            // (0x20).
            byte[] packed = new HartParameter("p", length, dataType, value).Pack();
            Assert.Equal(expected, BitConverter.ToString(packed));

            HartParameter back = new HartParameter("p", length, dataType);
            back.Unpack(packed);
            // The unpacked value must have the same type as the input, e.g. uint for UInt32 and
            // int for Int24.
            Assert.Equal(value, back.Value);
        }
    }
}
