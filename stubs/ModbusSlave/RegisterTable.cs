// Stand-in for a Modbus transmitter's data (not the product): the coils, discrete inputs,
// holding registers and input registers of a simulated flow transmitter, loaded from a data file.
// Shared by the Modbus TCP slave and, through the same file and API, by a HART stand-in answering
// Modbus-over-HART. Addresses are the ones written in the Modbus frames (and in the Modbus
// configuration / the 014 commands); an address missing from the file does not exist.
//
// Data file: one entry per line, '#' starts a comment, fields separated by blanks:
//     <table> <address> <type> <value> [name, for the reader]
//   table: coil | input | holding | inputregister
//   type:  bool (coil/input only), int16, uint16, int32, uint32 (2 registers), float (2 registers,
//          IEEE 754 big-endian, byte order ABCD), string:<registers> (ASCII, two characters per
//          register, padded with NUL)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ModbusSlave
{
    /// <summary>
    /// The four Modbus data tables of one device; thread-safe.
    /// </summary>
    public class RegisterTable
    {
        private readonly Dictionary<int, bool> _Coils = new Dictionary<int, bool>();
        private readonly Dictionary<int, bool> _Inputs = new Dictionary<int, bool>();
        private readonly Dictionary<int, ushort> _Holding = new Dictionary<int, ushort>();
        private readonly Dictionary<int, ushort> _InputRegisters = new Dictionary<int, ushort>();
        private readonly object _Lock = new object();

        /// <summary>
        /// Reads a table from the data file.
        /// </summary>
        public static RegisterTable Load(string path)
        {
            RegisterTable table = new RegisterTable();
            int lineNumber = 0;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                lineNumber++;
                string line = rawLine;
                int comment = line.IndexOf('#');
                if (comment >= 0)
                {
                    line = line.Substring(0, comment);
                }
                string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0)
                {
                    continue;
                }
                if (fields.Length < 4)
                {
                    throw new FormatException(string.Format("{0}:{1}: expected <table> <address> <type> <value> [name]", path, lineNumber));
                }
                table.Set(fields[0], int.Parse(fields[1], CultureInfo.InvariantCulture), fields[2], fields[3]);
            }
            return table;
        }

        /// <summary>
        /// Sets one entry as the data file does (table, address, type, value text).
        /// </summary>
        public void Set(string tableName, int address, string type, string value)
        {
            lock (_Lock)
            {
                switch (tableName.ToLowerInvariant())
                {
                    case "coil":
                        _Coils[address] = ParseBool(value);
                        break;
                    case "input":
                        _Inputs[address] = ParseBool(value);
                        break;
                    case "holding":
                        SetRegisters(_Holding, address, Encode(type, value));
                        break;
                    case "inputregister":
                        SetRegisters(_InputRegisters, address, Encode(type, value));
                        break;
                    default:
                        throw new FormatException("Unknown table " + tableName);
                }
            }
        }

        /// <summary>
        /// Reads coils (discrete inputs when <paramref name="inputs"/>); null when an address does
        /// not exist.
        /// </summary>
        public bool[] ReadBits(bool inputs, int address, int count)
        {
            lock (_Lock)
            {
                Dictionary<int, bool> bits = inputs ? _Inputs : _Coils;
                bool[] values = new bool[count];
                for (int i = 0; i < count; i++)
                {
                    if (!bits.TryGetValue(address + i, out values[i]))
                    {
                        return null;
                    }
                }
                return values;
            }
        }

        /// <summary>
        /// Writes coils; false (nothing written) when an address does not exist.
        /// </summary>
        public bool WriteCoils(int address, bool[] values)
        {
            lock (_Lock)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (!_Coils.ContainsKey(address + i))
                    {
                        return false;
                    }
                }
                for (int i = 0; i < values.Length; i++)
                {
                    _Coils[address + i] = values[i];
                }
                return true;
            }
        }

        /// <summary>
        /// Reads holding registers (input registers when <paramref name="inputs"/>); null when an
        /// address does not exist.
        /// </summary>
        public ushort[] ReadRegisters(bool inputs, int address, int count)
        {
            lock (_Lock)
            {
                Dictionary<int, ushort> registers = inputs ? _InputRegisters : _Holding;
                ushort[] values = new ushort[count];
                for (int i = 0; i < count; i++)
                {
                    if (!registers.TryGetValue(address + i, out values[i]))
                    {
                        return null;
                    }
                }
                return values;
            }
        }

        /// <summary>
        /// Writes holding registers; false (nothing written) when an address does not exist.
        /// </summary>
        public bool WriteRegisters(int address, ushort[] values)
        {
            lock (_Lock)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (!_Holding.ContainsKey(address + i))
                    {
                        return false;
                    }
                }
                for (int i = 0; i < values.Length; i++)
                {
                    _Holding[address + i] = values[i];
                }
                return true;
            }
        }

        /// <summary>
        /// Reads a float held in two holding registers (ABCD).
        /// </summary>
        public float ReadFloat(int address)
        {
            ushort[] registers = ReadRegisters(false, address, 2);
            if (registers == null)
            {
                throw new ArgumentOutOfRangeException("address");
            }
            byte[] bytes = { (byte)(registers[1] & 0xFF), (byte)(registers[1] >> 8), (byte)(registers[0] & 0xFF), (byte)(registers[0] >> 8) };
            return BitConverter.ToSingle(bytes, 0);
        }

        private static void SetRegisters(Dictionary<int, ushort> registers, int address, ushort[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                registers[address + i] = values[i];
            }
        }

        private static bool ParseBool(string value)
        {
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The registers a typed value takes, most significant register first.
        /// </summary>
        public static ushort[] Encode(string type, string value)
        {
            string lower = type.ToLowerInvariant();
            if (lower.StartsWith("string:"))
            {
                int count = int.Parse(lower.Substring(7), CultureInfo.InvariantCulture);
                byte[] text = new byte[count * 2];
                byte[] chars = Encoding.ASCII.GetBytes(value.Replace('_', ' '));
                Array.Copy(chars, text, Math.Min(chars.Length, text.Length));
                ushort[] result = new ushort[count];
                for (int i = 0; i < count; i++)
                {
                    result[i] = (ushort)((text[2 * i] << 8) | text[2 * i + 1]);
                }
                return result;
            }
            switch (lower)
            {
                case "int16":
                    return new[] { (ushort)short.Parse(value, CultureInfo.InvariantCulture) };
                case "uint16":
                    return new[] { ushort.Parse(value, CultureInfo.InvariantCulture) };
                case "int32":
                    return Split((uint)int.Parse(value, CultureInfo.InvariantCulture));
                case "uint32":
                    return Split(uint.Parse(value, CultureInfo.InvariantCulture));
                case "float":
                    return Split(BitConverter.ToUInt32(BitConverter.GetBytes(float.Parse(value, CultureInfo.InvariantCulture)), 0));
                default:
                    throw new FormatException("Unknown register type " + type);
            }
        }

        private static ushort[] Split(uint value)
        {
            return new[] { (ushort)(value >> 16), (ushort)(value & 0xFFFF) };
        }
    }
}
