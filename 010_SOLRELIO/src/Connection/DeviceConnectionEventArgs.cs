/*
 * Carries connection progress to event handlers: a percentage, a status text, the device involved,
 * and flags for in-progress, connected and cancelled states. Every constructor sets
 * IsConnectionCancelled to false and fills only the values it takes, so Progress stays 0 and
 * Status and Device stay null unless passed. TimeRemaining is nullable and stays null unless
 * someone sets it.
 */
using System;
using SOLRELIO.Network;

namespace SOLRELIO.Connection
{
    public class DeviceConnectionEventArgs : EventArgs
    {
        #region Constructor

        public DeviceConnectionEventArgs()
        {
            this.IsConnectionCancelled = false;
        }

        public DeviceConnectionEventArgs(string status)
        {
            this.Status = status;
            this.IsConnectionCancelled = false;
        }
        public DeviceConnectionEventArgs(IDevice device)
        {
            this.Device = device;
            this.IsConnectionCancelled = false;
        }

        public DeviceConnectionEventArgs(string status,IDevice device)
        {
            this.Status = status;
            this.Device = device;
            this.IsConnectionCancelled = false;
        }
        

        public DeviceConnectionEventArgs(int progress, string status)
        {
            this.Progress = progress;
            this.Status = status;
            this.IsConnectionCancelled = false;
        }
        public DeviceConnectionEventArgs(int progress, IDevice device)
        {
            this.Progress = progress;
            this.Device = device;
            this.IsConnectionCancelled = false;
        }
       

        public DeviceConnectionEventArgs(int progress, string status, IDevice device)
        {
            this.Progress = progress;
            this.Status = status;
            this.Device = device;
            this.IsConnectionCancelled = false;
        }
        #endregion


        #region  Public Properties


        /// <summary>
        /// Propertyto obtain the percentage completed
        /// </summary>
        public int Progress { get; set; }


        /// <summary>
        /// Propertyto obtain the status message
        /// </summary>
        public String Status { get; set; }
        
        public IDevice Device { get; set; }

        /// <summary>
        /// IsInProgress and IsDeviceConnected are set by no constructor and start false.
        /// </summary>
        public Boolean IsInProgress { get; set; }

        public int? TimeRemaining { get; set; }

        public Boolean IsDeviceConnected { get; set; }

        public Boolean IsConnectionCancelled { get; set; }
        
        #endregion

    }
}
