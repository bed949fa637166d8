/*
 * Wire form of a numeric status code. Equality and ordering operators compare the stored code, a
 * uint converts to it implicitly and back explicitly, and static helpers test for code 0 and for
 * the top two bits. CloneToStatusCode and CloneToWcfStatusCode move the value to and from
 * Common.StatusCode.
 */
using System;
using System.Runtime.Serialization;
using SOLRELIO.Common;

namespace SOLRELIO.DortaTro.WPFCore
{
    [DataContract]
    public class WcfStatusCode 
    {
        uint _Code;

        [DataMember]
        public uint Code
        {
            get { return _Code; }
            set { _Code = value; }
        }

        public WcfStatusCode()
        {
        }

        public WcfStatusCode(uint code)
        {
            _Code = code;
        }

        public WcfStatusCode(Exception e, uint code)
        {
            _Code = code;
        }


        override public int GetHashCode()
        {
            return base.GetHashCode();
        }

        override public bool Equals(Object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// These operators compare the codes held by the operands without changing either one;
        /// a null operand equals only another null.
        /// </summary>
        static public bool operator !=(WcfStatusCode a, WcfStatusCode b)
        {
            return !(a == b);
        }
        static public bool operator !=(WcfStatusCode a, UInt32 b)
        {
            return !(a == b);
        }

        static public bool operator ==(WcfStatusCode a, WcfStatusCode b)
        {
            if (Object.ReferenceEquals(a, null) || Object.ReferenceEquals(b, null))
                return Object.ReferenceEquals(a, b);
            return a._Code == b._Code;
        }
        /// <summary>
        /// Against a raw number a null operand is never equal, so null == 0 is false and null != 0
        /// is true.
        /// </summary>
        static public bool operator ==(WcfStatusCode a, UInt32 b)
        {
            return !Object.ReferenceEquals(a, null) && a._Code == b;
        }

        /// <summary>
        /// Both operands must be non-null, and the raw codes are compared unsigned, so 5 &lt;
        /// 0x80000000 is true.
        /// </summary>
        static public bool operator <(WcfStatusCode a, WcfStatusCode b)
        {
            return a._Code < b._Code;
        }

        static public bool operator >(WcfStatusCode a, WcfStatusCode b)
        {
            return a._Code > b._Code;
        }

        /// <summary>
        /// A null code converts to 0, the same value as Good.
        /// </summary>
        static public explicit operator UInt32(WcfStatusCode code)
        {
            return Object.ReferenceEquals(code, null) ? 0u : code._Code;
        }

        /// <summary>
        /// Lets a plain number stand wherever a WcfStatusCode is expected, each conversion creating
        /// a new object.
        /// </summary>
        static public implicit operator WcfStatusCode(UInt32 code)
        {
            return new WcfStatusCode(code);
        }


        /// <summary>
        /// Each read returns a new instance, so a caller that changes its Code cannot alter Good,
        /// or Bad with its 5100, for others.
        /// </summary>
        [DataMemberAttribute]
        static public WcfStatusCode Good
        {
            get
            {
                return new WcfStatusCode(0);
            }
        }

        [DataMemberAttribute]
        static public WcfStatusCode Bad
        {
            get
            {
                return new WcfStatusCode(5100);
            }
        }

        /// <summary>
        /// Needs a non-null code, whereas IsUncertain goes through the explicit cast, so a null
        /// there reads as 0 and gives false.
        /// </summary>
        static public Boolean IsGood(WcfStatusCode code)
        {
            return code.Code == 0;
        }

        static public Boolean IsGood(UInt32 code)
        {
            return code == 0;
        }

        /// <summary>
        /// Bit 30 set means uncertain and bit 31 set means error. For example, 0xC0000000 passes
        /// both tests and fails IsGood, while 5100 passes neither.
        /// </summary>
        static public Boolean IsUncertain(WcfStatusCode code)
        {
            return (((UInt32)code) & 0x40000000) == 0x40000000;
        }

        static public Boolean IsError(WcfStatusCode code)
        {
            return ((code.Code) & 0x80000000) == 0x80000000;
        }

        public override string ToString()
        {
            return string.Format("Status Code = {0}", _Code);
        }

        public Common.StatusCode CloneToStatusCode()
        {
            // The cast to int keeps the bits, so in the default unchecked context a code of
            // 0x80000000 or above becomes negative, and the uint cast in CloneToWcfStatusCode
            // restores it.
            return new Common.StatusCode((int)this.Code);
        }

        static public WcfStatusCode CloneToWcfStatusCode(Common.StatusCode status)
        {
            return new WcfStatusCode() { Code = (uint)status.Code };
        }
    }
}
