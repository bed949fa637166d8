/*
 * Carries a StatusCode and a DiagnosticInfo, which the Modbus read and write commands copy into
 * their item results when they catch it. Constructors given neither a code nor a DiagnosticInfo
 * use 5100 for both.
 */
using System;
using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// This exception is thrown for the following reasons:
    /// 1.Modbus Connector specific conditions.
    /// 2.Details about error Conditions in the Read Response, Device failures.
    /// </summary>
    public class ConfigurationException : Exception
    {
        protected DiagnosticInfo _DiagnosticInfo;
        protected StatusCode _StatusCode = (StatusCode)5100;

        public DiagnosticInfo DiagnosticInfo {
            get { return _DiagnosticInfo; }
        }

        public StatusCode StatusCode {
            get { return _StatusCode; }
        }

        public ConfigurationException() : this(5100, "") { }

        public ConfigurationException(StatusCode statusCode) : this(statusCode.Code, "") { }

        public ConfigurationException(string message) : this(5100, message) { }

        public ConfigurationException(int statusCode, string message) : base(message)
        {
            _StatusCode = (StatusCode)statusCode;
            _DiagnosticInfo = new DiagnosticInfo(statusCode);
        }

        public ConfigurationException (string message, Exception innerException ) : this((StatusCode)5100, message, innerException) { }
        
        /// <summary>
        /// With an inner exception, the given statusCode sets only StatusCode; DiagnosticInfo is
        /// always built from 5100.
        /// </summary>
        public ConfigurationException( StatusCode statusCode, string message, Exception innerException ) : base( message, innerException )
        {
            _StatusCode = statusCode;
            _DiagnosticInfo = new DiagnosticInfo(5100);
        }

        public ConfigurationException(int statusCode, DiagnosticInfo info) : this((StatusCode)statusCode, "", info) { }

        public ConfigurationException(StatusCode statusCode, string message, DiagnosticInfo info) : base(message)
        {
            _StatusCode = statusCode;
            _DiagnosticInfo = info;
        }

        /// <summary>
        /// StatusCode is taken from the code inside info, so info must not be null. The message is
        /// the base Exception default.
        /// </summary>
        public ConfigurationException(DiagnosticInfo info)
        {
            _DiagnosticInfo = info;
            _StatusCode = (StatusCode)_DiagnosticInfo.StatusCode.Code;
        }
    }
}
