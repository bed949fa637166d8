using System;
using SOLRELIO.Common;

namespace SOLRELIO.Connection
{
    /// <summary>
    /// Progress and status reported while devices are polled.
    /// </summary>
    public class DevicePollEventArgs : EventArgs
    {
        #region Constructor

        public DevicePollEventArgs()
        {
            // Only this constructor sets IsPollStoped; the others keep the default false.
            this.IsPollStoped = false;
        }

        public DevicePollEventArgs(string status)
        {
            this.Status = status;
        }

        public DevicePollEventArgs(int progress, string status)
        {
            this.Progress = progress;
            this.Status = status;
        }

        public DevicePollEventArgs(int progress)
        {
            this.Progress = progress;
        }
        #endregion

        #region  Public Properties

        /// <summary>
        /// Property to obtain the Current Polling Device Name
        /// </summary>
        public String CurrentPollDevice { get; set; }

        /// <summary>
        /// Property to let the receiver of this event to know that this polling is stoped manually
        /// </summary>
        public Boolean IsPollStoped { get; set; }


        /// <summary>
        /// Property to obtain the percentage completed
        /// </summary>
        public int Progress { get; set; }


        /// <summary>
        /// Propertyto obtain the status message
        /// </summary>
        public String Status { get; set; }

        public Boolean IsInProgress { get; set; }

        /// <summary>
        /// Null means no time estimate is available.
        /// </summary>
        public int? TimeRemaining { get; set; }

        public DeviceIdentifierList DeviceList { get; set; }
        #endregion

    }

}
