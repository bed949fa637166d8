using System;
using System.Runtime.Serialization;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
    /// <summary>
    /// Result of a device or channel operation. Code 0 is good; 5100 and up are the framework's
    /// failure codes (5100 bad, 5101 communication error, ...); bit 31 flags an error.
    /// </summary>
    [Serializable]
    [DataContract]
    public class StatusCode
    {
        public const int GoodCode = 0;
        public const int BadCode = 5100;
        public const int BadCommunicationError = 5101;
        public const int BadConfigurationError = 5102;
        public const int BadDeviceReadError = 5103;
        public const int BadDeviceWriteError = 5104;
        public const int BadTimoutError = 5105;
        public const uint UNCERTAIN_INVALID_CONNECTION = 0x408F0000;

        public StatusCode()
        {
        }

        public StatusCode(int code)
        {
            Code = code;
        }

        public StatusCode(ushort code)
        {
            Code = code;
        }

        public StatusCode(StatusCodeId id)
        {
            Code = (int)id;
        }

        /// <summary>
        /// Takes code, classification and message of a configured error definition.
        /// </summary>
        public StatusCode(ErrorDefinition definition)
        {
            if (definition != null)
            {
                Code = definition.Code;
                SpecErrorCode = definition.SpecErrorCode;
                Classification = definition.Classification;
                Message = definition.Message;
            }
        }

        [DataMember]
        public int Code { get; set; }

        [DataMember]
        public int SpecErrorCode { get; set; }

        [DataMember]
        public string Classification { get; set; }

        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// A new good status on every read, so a caller may change its code.
        /// </summary>
        public static StatusCode Good
        {
            get { return new StatusCode(GoodCode); }
        }

        /// <summary>
        /// A new bad status (5100) on every read, so a caller may change its code.
        /// </summary>
        public static StatusCode Bad
        {
            get { return new StatusCode(BadCode); }
        }

        public static bool IsGood(StatusCode statusCode)
        {
            return statusCode != null && statusCode.Code == GoodCode;
        }

        public static bool IsGood(uint code)
        {
            return code == GoodCode;
        }

        public static bool IsError(StatusCode statusCode)
        {
            return statusCode != null && ((uint)statusCode.Code & 0x80000000) != 0;
        }

        public static implicit operator StatusCode(int code)
        {
            return new StatusCode(code);
        }

        public static explicit operator StatusCode(uint code)
        {
            return new StatusCode((int)code);
        }

        public static bool operator ==(StatusCode a, StatusCode b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }
            return a.Code == b.Code;
        }

        public static bool operator !=(StatusCode a, StatusCode b)
        {
            return !(a == b);
        }

        public static bool operator ==(StatusCode a, int b)
        {
            return !ReferenceEquals(a, null) && a.Code == b;
        }

        public static bool operator !=(StatusCode a, int b)
        {
            return !(a == b);
        }

        public static bool operator ==(StatusCode a, uint b)
        {
            return !ReferenceEquals(a, null) && (uint)a.Code == b;
        }

        public static bool operator !=(StatusCode a, uint b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            StatusCode other = obj as StatusCode;
            return !ReferenceEquals(other, null) && other.Code == Code;
        }

        public override int GetHashCode()
        {
            return Code;
        }

        public override string ToString()
        {
            return Code.ToString();
        }
    }

    /// <summary>
    /// Status codes that callers compare with or hand to SetCommunicationStatus.
    /// </summary>
    public static class StatusCodes
    {
        public const int Good = StatusCode.GoodCode;
        public const int Bad = StatusCode.BadCode;
        public const int Bad_ConnectionRejected = 5107;
        public const int Bad_OutOfService = 5108;
        public const int BadWaitingForResponse = 5109;
    }

    public enum StatusCodeId
    {
        Good = 0,
        BadOutOfRange = 5111
    }

    /// <summary>
    /// One configured status of a command (code, classification, spec error code, message key):
    /// <c>&lt;error code="" specErrorCode="" classification="" message=""/&gt;</c>.
    /// </summary>
    [Serializable]
    public class ErrorDefinition : ConfigurationElement
    {
        [ConfigXMLField("code")]
        public int Code { get; set; }

        [ConfigXMLField("specErrorCode")]
        public int SpecErrorCode { get; set; }

        [ConfigXMLField("classification")]
        public string Classification { get; set; }

        [ConfigXMLField("message")]
        public string Message { get; set; }
    }
}
