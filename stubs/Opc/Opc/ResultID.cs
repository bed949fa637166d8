// Replaces the OPC .NET API (only the members this project calls): ResultID and ResultIDException.
using System;

namespace Opc
{
    /// <summary>
    /// Result of an OPC operation, identified by its HRESULT-style code. Two ResultIDs are equal
    /// when their codes are equal.
    /// </summary>
    [Serializable]
    public sealed class ResultID
    {
        private readonly string _name;

        public static readonly ResultID S_OK = new ResultID(0, "S_OK");
        /// <summary>The server cannot be reached (RPC server unavailable).</summary>
        public static readonly ResultID E_NETWORK_ERROR = new ResultID(unchecked((int)0x800706BA), "E_NETWORK_ERROR");
        public static readonly ResultID E_NOTSUPPORTED = new ResultID(unchecked((int)0x80004001), "E_NOTSUPPORTED");

        // Codes the simulated AMS OPC server answers besides the three above.
        internal static readonly ResultID E_CLASSNOTREG = new ResultID(unchecked((int)0x80040154), "E_CLASSNOTREG");
        internal static readonly ResultID E_INVALIDHANDLE = new ResultID(unchecked((int)0xC0040001), "E_INVALIDHANDLE");
        internal static readonly ResultID E_BADTYPE = new ResultID(unchecked((int)0xC0040004), "E_BADTYPE");
        internal static readonly ResultID E_UNKNOWN_ITEM_NAME = new ResultID(unchecked((int)0xC0040007), "E_UNKNOWN_ITEM_NAME");
        internal static readonly ResultID E_RANGE = new ResultID(unchecked((int)0xC004000B), "E_RANGE");
        /// <summary>AMS: the device did not answer the HART command (AMSErrorCode.HART_RAWCOMMAND_COMM_ERROR1).</summary>
        internal static readonly ResultID E_AMS_HART_COMM = new ResultID(unchecked((int)0x8004F003), "E_AMS_HART_COMM");

        internal ResultID(int code, string name)
        {
            Code = code;
            _name = name;
        }

        public int Code { get; private set; }

        public static bool operator ==(ResultID a, ResultID b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Code == b.Code;
        }

        public static bool operator !=(ResultID a, ResultID b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as ResultID);
        }

        public override int GetHashCode()
        {
            return Code;
        }

        public override string ToString()
        {
            return _name ?? string.Format("0x{0:X8}", Code);
        }
    }

    /// <summary>Thrown by an OPC call that failed as a whole; Result tells why.</summary>
    [Serializable]
    public class ResultIDException : ApplicationException
    {
        public ResultIDException(ResultID result)
            : this(result, result.ToString())
        {
        }

        public ResultIDException(ResultID result, string message)
            : base(message)
        {
            Result = result;
        }

        public ResultID Result { get; private set; }
    }
}
