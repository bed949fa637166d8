using System;

namespace SOLRELIO.HART
{
    /// <summary>
    /// One HART frame: preambles, delimiter, address, command, byte count, data and an XOR
    /// checksum over everything from the delimiter on.
    /// </summary>
    public class HartFrame
    {
        /// <summary>
        /// Number of 0xFF preamble bytes written in front of a request.
        /// </summary>
        public const int PreambleCount = 5;
        private const byte Preamble = 0xFF;

        private byte _Command;
        public byte Command
        {
            get { return _Command; }
            set { _Command = value; }
        }

        private HartFrameType _FrameType = HartFrameType.Short;
        public HartFrameType FrameType
        {
            get { return _FrameType; }
            set { _FrameType = value; }
        }

        private HartDelimiter _Delimiter = HartDelimiter.MasterToSlave;
        public HartDelimiter Delimiter
        {
            get { return _Delimiter; }
            set { _Delimiter = value; }
        }

        /// <summary>
        /// Short frames only: polling address 0-63.
        /// </summary>
        private byte _PollingAddress;
        public byte PollingAddress
        {
            get { return _PollingAddress; }
            set { _PollingAddress = value; }
        }

        /// <summary>
        /// Long frames only: the low six bits go into the first address byte.
        /// </summary>
        private byte _ManufactureID;
        public byte ManufactureID
        {
            get { return _ManufactureID; }
            set { _ManufactureID = value; }
        }

        /// <summary>
        /// Long frames only: the low 32 bits form address bytes 2-5, most significant first.
        /// </summary>
        private long _DeviceID;
        public long DeviceID
        {
            get { return _DeviceID; }
            set { _DeviceID = value; }
        }

        private HartMasterType _MasterType = HartMasterType.PrimaryMaster;
        public HartMasterType MasterType
        {
            get { return _MasterType; }
            set { _MasterType = value; }
        }

        /// <summary>
        /// Request parameters; in a reply, the response code, the device status and the reply
        /// parameters.
        /// </summary>
        private byte[] _Data = new byte[0];
        public byte[] Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        /// <summary>
        /// Builds the frame with the given master bit. Example: short frame, primary master, poll
        /// address 0, command 0, no data: FF FF FF FF FF 02 80 00 00 82.
        /// </summary>
        public byte[] Pack(HartMasterType masterType)
        {
            byte[] data = _Data ?? new byte[0];
            int addressLength = (_FrameType == HartFrameType.Long) ? 5 : 1;
            byte[] frame = new byte[PreambleCount + 1 + addressLength + 2 + data.Length + 1];

            int index = 0;
            for (; index < PreambleCount; index++)
            {
                frame[index] = Preamble;
            }
            frame[index++] = (byte)_Delimiter;
            if (_FrameType == HartFrameType.Long)
            {
                frame[index++] = (byte)((byte)masterType | (_ManufactureID & 0x3F));
                frame[index++] = (byte)(_DeviceID >> 24);
                frame[index++] = (byte)(_DeviceID >> 16);
                frame[index++] = (byte)(_DeviceID >> 8);
                frame[index++] = (byte)_DeviceID;
            }
            else
            {
                frame[index++] = (byte)((byte)masterType | (_PollingAddress & 0x3F));
            }
            frame[index++] = _Command;
            frame[index++] = (byte)data.Length;
            Array.Copy(data, 0, frame, index, data.Length);
            index += data.Length;
            frame[index] = Checksum(frame, PreambleCount, index);
            return frame;
        }

        /// <summary>
        /// Reads a frame, skipping any preambles; the address form follows bit 0x80 of the
        /// delimiter, whatever its direction. Returns false when the frame is cut short or its
        /// checksum does not match; the fields read so far are kept.
        /// </summary>
        public bool Unpack(byte[] frame)
        {
            if (frame == null)
            {
                return false;
            }
            int index = 0;
            while (index < frame.Length && frame[index] == Preamble)
            {
                index++;
            }
            int start = index;
            if (index >= frame.Length)
            {
                return false;
            }
            _Delimiter = (HartDelimiter)frame[index++];
            _FrameType = (((byte)_Delimiter & 0x80) != 0) ? HartFrameType.Long : HartFrameType.Short;
            int addressLength = (_FrameType == HartFrameType.Long) ? 5 : 1;
            if (frame.Length < index + addressLength + 2)
            {
                return false;
            }
            _MasterType = (HartMasterType)(frame[index] & 0x80);
            if (_FrameType == HartFrameType.Long)
            {
                _ManufactureID = (byte)(frame[index] & 0x3F);
                _DeviceID = ((long)frame[index + 1] << 24) | ((long)frame[index + 2] << 16) | ((long)frame[index + 3] << 8) | frame[index + 4];
            }
            else
            {
                _PollingAddress = (byte)(frame[index] & 0x3F);
            }
            index += addressLength;
            _Command = frame[index++];
            int count = frame[index++];
            bool complete = frame.Length >= index + count + 1;
            count = Math.Min(count, frame.Length - index);
            _Data = new byte[count];
            Array.Copy(frame, index, _Data, 0, count);
            index += count;
            return complete && frame[index] == Checksum(frame, start, index);
        }

        /// <summary>
        /// XOR of the bytes from start up to (not including) end.
        /// </summary>
        public static byte Checksum(byte[] buffer, int start, int end)
        {
            byte checksum = 0;
            for (int i = start; i < end; i++)
            {
                checksum ^= buffer[i];
            }
            return checksum;
        }
    }
}
