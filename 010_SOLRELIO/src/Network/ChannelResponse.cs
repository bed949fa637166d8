using SOLRELIO.Common;

namespace SOLRELIO.Network
{
    /// <summary>
    /// A plain holder for one channel reply: the raw bytes, a status and optional diagnostics.
    /// </summary>
    public class ChannelResponse : IChannelResponse
    {
        #region Datamembers

        /// <summary>
        /// The _Data.
        /// </summary>
        private byte[] _Data = null;

        /// <summary>
        /// The _ StatusCode.
        /// </summary>
        private StatusCode _StatusCode;

        /// <summary>
        /// The _DiagnosticInfo.
        /// </summary>
        private DiagnosticInfo _DiagnosticInfo = null;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data
        {
            get
            {
                return _Data;
            }
            set
            {
                _Data = value;
            }
        }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>The status code.</value>
        public StatusCode StatusCode 
        {
            get
            {
                return _StatusCode;
            }
            set
            {
                _StatusCode = value;
            }
        }

        /// <summary>
        /// Gets or sets the diagnostic info.
        /// </summary>
        /// <value>The diagnostic info.</value>
        public DiagnosticInfo DiagnosticInfo 
        {
            get
            {
                return _DiagnosticInfo;
            }
            set
            {
                _DiagnosticInfo = value;
            }
        }

        #endregion
    }
}
