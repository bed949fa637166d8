using System;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Reports a change of a data source's communication status.
    /// </summary>
    public class DataSourceFlagEventArgs : EventArgs
    {
        /// <summary>
        /// Communication status values as a data source reports them (GetCommunicationStatus):
        /// 0 communicating, 1 communication failed (COMMFAIL).
        /// </summary>
        public enum CommunicationStatus
        {
            Connected = 0,
            Suspended = 1
        }

        public DataSourceFlagEventArgs(CommunicationStatus status)
        {
            Status = status;
        }

        public CommunicationStatus Status { get; private set; }
    }

    /// <summary>
    /// State of the read or write a control shows an icon for.
    /// </summary>
    public enum IOStatus
    {
        None,
        Reading,
        Writing,
        Succeeded,
        Failed
    }
}
