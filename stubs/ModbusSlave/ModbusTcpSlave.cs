// Stand-in for a Modbus TCP flow transmitter (not the product): a small Modbus TCP slave on the
// loopback address. The caller gives the port (0 = any free port, see Port after Start) and the
// register table. One connection is served at a time and kept open; every reply echoes the
// transaction id and unit id, uses protocol id 0 and the right length, and is sent in one write.
// Function codes 1, 2, 3, 4, 5, 6, 15 and 16; an address that is not in the table gets exception 2,
// a bad quantity or coil value exception 3, any other function code exception 1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusSlave
{
    /// <summary>
    /// A Modbus TCP slave serving a RegisterTable.
    /// </summary>
    public class ModbusTcpSlave : IDisposable
    {
        private readonly RegisterTable _Table;
        private readonly int _RequestedPort;
        private TcpListener _Listener;
        private Thread _Thread;
        private volatile bool _Stop;
        private TcpClient _Client;
        private int _Requests;

        public ModbusTcpSlave(RegisterTable table, int port)
        {
            _Table = table;
            _RequestedPort = port;
        }

        /// <summary>
        /// Gets the register table served.
        /// </summary>
        public RegisterTable Table
        {
            get { return _Table; }
        }

        /// <summary>
        /// Gets the port listened on (known after Start).
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Gets the number of requests answered so far.
        /// </summary>
        public int RequestCount
        {
            get { return _Requests; }
        }

        /// <summary>
        /// Starts listening on 127.0.0.1.
        /// </summary>
        public void Start()
        {
            _Listener = new TcpListener(IPAddress.Loopback, _RequestedPort);
            _Listener.Start();
            Port = ((IPEndPoint)_Listener.LocalEndpoint).Port;
            _Thread = new Thread(Serve) { IsBackground = true, Name = "ModbusSlave" };
            _Thread.Start();
        }

        /// <summary>
        /// Closes the connection and stops listening.
        /// </summary>
        public void Stop()
        {
            _Stop = true;
            try
            {
                _Listener.Stop();
            }
            catch (SocketException)
            {
            }
            TcpClient client = _Client;
            if (client != null)
            {
                client.Close();
            }
            if (_Thread != null)
            {
                _Thread.Join(2000);
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Serve()
        {
            while (!_Stop)
            {
                try
                {
                    _Client = _Listener.AcceptTcpClient();
                    _Client.NoDelay = true;
                    ServeConnection(_Client.GetStream());
                }
                catch (Exception)
                {
                    // Listener stopped or connection lost: accept the next one unless stopping.
                }
                finally
                {
                    if (_Client != null)
                    {
                        _Client.Close();
                        _Client = null;
                    }
                }
            }
        }

        private void ServeConnection(NetworkStream stream)
        {
            byte[] header = new byte[7];
            while (!_Stop)
            {
                if (!ReadExactly(stream, header, 7))
                {
                    return;
                }
                int length = (header[4] << 8) | header[5];
                if (length < 2 || length > 254)
                {
                    return;
                }
                byte[] pdu = new byte[length - 1];
                if (!ReadExactly(stream, pdu, pdu.Length))
                {
                    return;
                }
                byte[] reply = Process(pdu);
                byte[] message = new byte[7 + reply.Length];
                message[0] = header[0];
                message[1] = header[1];
                message[4] = (byte)((reply.Length + 1) >> 8);
                message[5] = (byte)((reply.Length + 1) & 0xFF);
                message[6] = header[6];
                Array.Copy(reply, 0, message, 7, reply.Length);
                stream.Write(message, 0, message.Length);
                Interlocked.Increment(ref _Requests);
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        /// <summary>
        /// Answers one request PDU (function code + data) with the reply PDU.
        /// </summary>
        public byte[] Process(byte[] pdu)
        {
            byte function = pdu[0];
            if (pdu.Length < 5)
            {
                return Exception(function, function <= 6 || function == 15 || function == 16 ? (byte)3 : (byte)1);
            }
            int address = Word(pdu, 1);
            int quantity = Word(pdu, 3);
            switch (function)
            {
                case 1:
                case 2:
                    {
                        if (quantity < 1 || quantity > 2000)
                        {
                            return Exception(function, 3);
                        }
                        bool[] bits = _Table.ReadBits(function == 2, address, quantity);
                        if (bits == null)
                        {
                            return Exception(function, 2);
                        }
                        byte[] reply = new byte[2 + (quantity + 7) / 8];
                        reply[0] = function;
                        reply[1] = (byte)(reply.Length - 2);
                        for (int i = 0; i < quantity; i++)
                        {
                            if (bits[i])
                            {
                                reply[2 + i / 8] |= (byte)(1 << (i % 8));
                            }
                        }
                        return reply;
                    }
                case 3:
                case 4:
                    {
                        if (quantity < 1 || quantity > 125)
                        {
                            return Exception(function, 3);
                        }
                        ushort[] registers = _Table.ReadRegisters(function == 4, address, quantity);
                        if (registers == null)
                        {
                            return Exception(function, 2);
                        }
                        byte[] reply = new byte[2 + 2 * quantity];
                        reply[0] = function;
                        reply[1] = (byte)(2 * quantity);
                        for (int i = 0; i < quantity; i++)
                        {
                            reply[2 + 2 * i] = (byte)(registers[i] >> 8);
                            reply[3 + 2 * i] = (byte)(registers[i] & 0xFF);
                        }
                        return reply;
                    }
                case 5:
                    {
                        if (quantity != 0xFF00 && quantity != 0x0000)
                        {
                            return Exception(function, 3);
                        }
                        if (!_Table.WriteCoils(address, new[] { quantity == 0xFF00 }))
                        {
                            return Exception(function, 2);
                        }
                        return Echo(pdu);
                    }
                case 6:
                    {
                        if (!_Table.WriteRegisters(address, new[] { (ushort)quantity }))
                        {
                            return Exception(function, 2);
                        }
                        return Echo(pdu);
                    }
                case 15:
                    {
                        if (quantity < 1 || quantity > 1968 || pdu.Length < 6 || pdu[5] != (quantity + 7) / 8 || pdu.Length < 6 + pdu[5])
                        {
                            return Exception(function, 3);
                        }
                        bool[] bits = new bool[quantity];
                        for (int i = 0; i < quantity; i++)
                        {
                            bits[i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
                        }
                        if (!_Table.WriteCoils(address, bits))
                        {
                            return Exception(function, 2);
                        }
                        return Echo(pdu);
                    }
                case 16:
                    {
                        if (quantity < 1 || quantity > 123 || pdu.Length < 6 || pdu[5] != 2 * quantity || pdu.Length < 6 + pdu[5])
                        {
                            return Exception(function, 3);
                        }
                        ushort[] registers = new ushort[quantity];
                        for (int i = 0; i < quantity; i++)
                        {
                            registers[i] = (ushort)Word(pdu, 6 + 2 * i);
                        }
                        if (!_Table.WriteRegisters(address, registers))
                        {
                            return Exception(function, 2);
                        }
                        return Echo(pdu);
                    }
                default:
                    return Exception(function, 1);
            }
        }

        private static int Word(byte[] data, int offset)
        {
            return (data[offset] << 8) | data[offset + 1];
        }

        /// <summary>
        /// Function code, address and the next word (value or quantity) of the request.
        /// </summary>
        private static byte[] Echo(byte[] pdu)
        {
            byte[] reply = new byte[5];
            Array.Copy(pdu, reply, 5);
            return reply;
        }

        private static byte[] Exception(byte function, byte code)
        {
            return new[] { (byte)(function | 0x80), code };
        }
    }
}
