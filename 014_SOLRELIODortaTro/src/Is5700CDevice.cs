using DPI.Feature;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Use object of Is5700CDevice class to find if specific device enable Is5700CDevice feature
    /// </summary>
    public class Is5700CDevice : FeatureBase
    {
        #region Private variables
        private bool _Is5700CDevice;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of Is5700CDevice
        /// </summary>
        /// <param name="value">value</param>
        public Is5700CDevice(string value, IDevice device) : base(value, device)
        {
            
        }
        #endregion

        #region IFeature Member
        /// <summary>
        /// This method used to initilaize Is5700CDevice feature
        /// </summary>
        public override void InitializeFeature()
        {
            // Only the type code decides this; revision and other features are not checked. Code
            // 8006 also enables IsLongTagAvailable.
            _Is5700CDevice = (_Device.Identity.DeviceTypeCode == 8006);
        }

        /// <summary>
        /// This method used to check if Is5700CDevice feature is enable
        /// </summary>
        /// <param name="name">name</param>
        /// <returns>value</returns>
        public bool IsFeatureEnabled(string name)
        {
            // The name argument is ignored. This returns false until InitializeFeature has run.
            return _Is5700CDevice;
        }

        #endregion
    }
}
