using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ModbusSlave;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Modbus;
using SOLRELIO.Network;
using Xunit;

namespace MeterVerification.Tests
{
    /// <summary>
    /// The Modbus TCP slave stand-in on 127.0.0.1 (free port) with the shipped register file, and a
    /// ModbusDataSource initialised the way its configuration names it: the channel comes from
    /// ChannelFactory through the device registry 013 ships (application folder Config) and the
    /// shipped Config/ModbusTCP_Transmitter.xml.
    /// </summary>
    public class ModbusFixture : IDisposable
    {
        private class ModbusApplication : DPIApplication
        {
            public ModbusApplication(string path) : base(path) { }
            public override bool BuildDevice() { return false; }
        }

        internal readonly RegisterTable Table;
        internal readonly ModbusTcpSlave Slave;
        internal readonly ModbusDataSource DataSource;

        public ModbusFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;

            Table = RegisterTable.Load(Path.Combine(dir, "Data", "ModbusRegisters.txt"));
            Slave = new ModbusTcpSlave(Table, 0);
            Slave.Start();

            NamedProperties props = new NamedProperties
            {
                { "CONNECTION_TYPE", "dpi.modbus.tcp" }, { "IPADDRESS", "127.0.0.1" }, { "PORT", Slave.Port.ToString() }, { "ADDRESS", "1" }
            };
            DataSource = new ModbusDataSource(props, new ModbusApplication(Path.Combine(dir, "Config")))
            {
                ConfigurationPath = Path.Combine(dir, "Config", "ModbusTCP_Transmitter.xml")
            };
            DataSource.Initialize();
        }

        internal ItemValueResult[] Read(out StatusCode status, params string[] names)
        {
            ItemCollection items = new ItemCollection();
            items.AddItems(names);
            ItemValueResult[] values;
            DiagnosticInfo[] diags;
            status = DataSource.Read(new OperationContext(), items, out values, out diags);
            return values;
        }

        public void Dispose()
        {
            if (DataSource.Channel != null)
                DataSource.Channel.Stop();
            Slave.Stop();
        }
    }

    public class ModbusTests : IClassFixture<ModbusFixture>
    {
        private readonly ModbusFixture _F;

        public ModbusTests(ModbusFixture fixture) { _F = fixture; }

        private static string Hex(byte[] bytes)
        {
            return bytes == null ? "null" : BitConverter.ToString(bytes);
        }

        [Fact]
        public void DataSourceReadsFloatAndInt16AndWritesARegisterOfTheSlave()
        {
            Assert.NotNull(_F.DataSource.Channel);
            StatusCode status;
            ItemValueResult[] v = _F.Read(out status, "MassFlowRate", "ViscRangeSel");
            Assert.True(StatusCode.IsGood(status));
            Assert.Equal(12.75f, v[0].Value);
            Assert.Equal((short)2, v[1].Value);

            ItemValueCollection writes = new ItemValueCollection { new ItemValue("VisRangeScale", 2.25), new ItemValue("StatusWord2", 0x31) };
            ItemResult[] results = new ItemResult[2];
            DiagnosticInfo[] diags = new DiagnosticInfo[2];
            status = _F.DataSource.Write(new OperationContext(), writes, ref results, ref diags);
            Assert.True(StatusCode.IsGood(status));
            Assert.All(results, r => Assert.True(StatusCode.IsGood(r.StatusCode)));
            Assert.Equal(2.25f, _F.Table.ReadFloat(4172));
            Assert.Equal((ushort)0x31, _F.Table.ReadRegisters(false, 420, 1)[0]);
        }

        [Theory]
        [InlineData(false, false, "OK")]
        [InlineData(false, true, "Zeroing")]
        [InlineData(true, false, "Failed")]
        public void BitStateReadAnswersTheMatchingStateWithGoodStatus(bool sensorFailure, bool zeroInProgress, string expected)
        {
            // Mended: the bit-state read command returned Bad for every read.
            _F.Table.Set("input", 21, "bool", sensorFailure ? "1" : "0");
            _F.Table.Set("coil", 3, "bool", zeroInProgress ? "1" : "0");
            try
            {
                StatusCode status;
                ItemValueResult[] v = _F.Read(out status, "SensorState");
                Assert.True(StatusCode.IsGood(status));
                Assert.True(StatusCode.IsGood(v[0].StatusCode));
                Assert.Equal(expected, v[0].Value);
            }
            finally
            {
                _F.Table.Set("input", 21, "bool", "0");
                _F.Table.Set("coil", 3, "bool", "0");
            }
        }

        [Fact]
        public void CompositeReadsTakeBitsOfTheirRegisters()
        {
            StatusCode status;
            ItemValueResult[] v = _F.Read(out status, "ZeroStatus", "FlowDirection"); // StatusWord1 = 5: bits 0-1 = 1, bit 2 = 1
            Assert.True(StatusCode.IsGood(status));
            Assert.Equal(1, v[0].Value);
            Assert.Equal("Reverse", v[1].Value);
        }

        [Fact]
        public void CompositeStringWriteFillsBothBytesOfASharedRegisterAndALoneLastCharacter()
        {
            // Mended: the second child of a shared register threw, and later registers took the wrong read data.
            try
            {
                ItemResult[] results = new ItemResult[1];
                DiagnosticInfo[] diags = new DiagnosticInfo[1];
                StatusCode status = _F.DataSource.Write(new OperationContext(), new ItemValueCollection { new ItemValue("MeterCode", "ABC") }, ref results, ref diags);
                Assert.True(StatusCode.IsGood(status));
                Assert.Equal(new ushort[] { 0x4241, 0x0043 }, _F.Table.ReadRegisters(false, 430, 2));
            }
            finally
            {
                _F.Table.Set("holding", 430, "uint16", "67");
                _F.Table.Set("holding", 431, "uint16", "77");
            }
        }

        [Fact]
        public void ExceptionReplyIsAnErrorResultWithoutRetries()
        {
            // Mended: exception frames were never seen as errors (the request was retried until 5106).
            ModbusCommandDefinition missing = new ModbusCommandDefinition
            {
                Name = "Missing", Address = 9999, Length = 2, LocationType = LocationType.HoldingRegister, HostToDeviceConverter = "Int16"
            };
            int requests = _F.Slave.RequestCount;
            ModbusItemValueResult read;
            DiagnosticInfo diag;
            StatusCode status = _F.DataSource.Read(new OperationContext(), new ModbusItem(missing), out read, out diag);
            Assert.False(StatusCode.IsGood(status));
            Assert.Null(read.Value);
            Assert.Equal(1, _F.Slave.RequestCount - requests);

            ModbusItemResult written;
            status = _F.DataSource.Write(new OperationContext(), new ModbusItemValue(missing) { Value = 1 }, out written, out diag);
            Assert.False(StatusCode.IsGood(status));
            Assert.True(written.ResponseFrame.IsErrorFrame);
            Assert.Equal(2, (int)written.ResponseFrame.ErrorCode); // illegal data address
        }

        [Theory]
        [InlineData(1, 3, 0, 10, null, "01-03-00-00-00-0A-C5-CD")]
        [InlineData(17, 6, 1, 0, "00-03", "11-06-00-01-00-03-9A-9B")]
        public void RequestMessagesCarryTheCrcOfTheirFrame(int slave, int function, int address, int quantity, string data, string expected)
        {
            ModbusFrame frame = new ModbusFrame
            {
                SlaveAddress = (byte)slave, FunctionCode = (byte)function, Address = (ushort)address, Quantity = (ushort)quantity,
                Data = data == null ? null : data.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray()
            };
            IModbusMessageBuilder builder = function == 3 ? (IModbusMessageBuilder)new ModbusReadRequestMessageBuilder() : new ModbusWriteRequestMessageBuilder();
            Assert.Equal(expected, Hex(builder.BuildMessage(frame)));
        }

        [Fact]
        public void ParserTakesRepliesWithOrWithoutCrcAndRejectsABadCrc()
        {
            byte[] reply = { 1, 3, 4, 0x40, 0x60, 0, 0 };
            ushort crc = ModbusHelper.CRC16(reply, 0, reply.Length);
            byte[] rtu = reply.Concat(new[] { (byte)(crc & 0xFF), (byte)(crc >> 8) }).ToArray();
            ModbusResponseMessageParser parser = new ModbusResponseMessageParser();

            Assert.Equal("40-60-00-00", Hex(parser.Parse(rtu).Data));
            Assert.Equal("40-60-00-00", Hex(parser.Parse(reply).Data));
            ModbusFrame exception = parser.Parse(new byte[] { 1, 0x83, 2 });
            Assert.True(exception.IsErrorFrame);
            Assert.Equal(3, (int)exception.FunctionCode);

            rtu[4] ^= 1;
            Assert.Throws<ModbusException>(() => parser.Parse(rtu));
        }

        /// <summary>
        /// Connects a Modbus TCP channel master to a loopback server that answers with the given
        /// code, and sends it one read request (holding registers 4517-4518 of slave 1).
        /// </summary>
        private static IChannelResponse QueryLoopbackServer(Action<NetworkStream> serve, OperationContext context)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread server = new Thread(() =>
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        serve(client.GetStream());
                    }
                }
                catch (Exception) { } // the master closed the connection
            }) { IsBackground = true };
            server.Start();

            NamedProperties props = new NamedProperties { { "IPADDRESS", "127.0.0.1" }, { "PORT", port.ToString() } };
            ModbusTcpChannelMaster master = new ModbusTcpChannelMaster(props);
            try
            {
                master.Initialize(props);
                DiagnosticInfo diag;
                Assert.True(StatusCode.IsGood(master.Connect(out diag)));
                ChannelQuery query = new ChannelQuery
                {
                    Context = context,
                    Data = new ModbusReadRequestMessageBuilder().BuildMessage(new ModbusFrame { SlaveAddress = 1, FunctionCode = 3, Address = 4517, Quantity = 2 })
                };
                return master.ExecuteQuerySync(query);
            }
            finally
            {
                master.Stop();
                listener.Stop();
            }
        }

        [Fact]
        public void ChannelMasterWaitsForAReplySplitInsideTheMbapHeader()
        {
            // Mended: a reply arriving in pieces reached `throw new Exception()` instead of waiting.
            IChannelResponse response = QueryLoopbackServer(stream =>
            {
                byte[] request = new byte[12];
                for (int n = 0; n < request.Length;)
                    n += stream.Read(request, n, request.Length - n);
                byte[] reply = { request[0], request[1], 0, 0, 0, 7, 1, 3, 4, 0x40, 0x60, 0, 0 };
                stream.Write(reply, 0, 3);
                stream.Flush();
                Thread.Sleep(100);
                stream.Write(reply, 3, reply.Length - 3);
                stream.Flush();
                Thread.Sleep(500);
            }, new OperationContext());

            Assert.True(StatusCode.IsGood(response.StatusCode));
            Assert.Equal("01-03-04-40-60-00-00", Hex(response.Data));
        }

        [Fact]
        public void ChannelMasterRetriesABrokenReplyAndGivesUpWith5106()
        {
            // Each request is answered with a frame of an unknown function code (0x63): the master
            // sends it again until NumberOfRetry attempts are made (the count starts at 1), then
            // completes with 5106.
            int requests = 0;
            IChannelResponse response = QueryLoopbackServer(stream =>
            {
                byte[] request = new byte[12];
                while (true)
                {
                    for (int n = 0, r; n < request.Length; n += r)
                        if ((r = stream.Read(request, n, request.Length - n)) == 0)
                            return;
                    Interlocked.Increment(ref requests);
                    byte[] reply = { request[0], request[1], 0, 0, 0, 3, 1, 0x63, 0 };
                    stream.Write(reply, 0, reply.Length);
                }
            }, new OperationContext { NumberOfRetry = 4 });

            Assert.Equal(5106, response.StatusCode.Code);
            Assert.Equal(4, Volatile.Read(ref requests));
        }
    }
}
