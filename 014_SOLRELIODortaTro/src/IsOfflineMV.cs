using DPI.Feature;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Use object of IsOfflineMV class to find if specific device enable IsOfflineMV feature
    /// </summary>
    public class IsOfflineMV : FeatureBase
    {
        #region Private variables
        private bool Enable;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of IsOfflineMV
        /// </summary>
        /// <param name="value">value</param>
        public IsOfflineMV(string value, IDevice device) : base(value, device)
        {

        }
        #endregion

        #region IFeature Member
        /// <summary>
        /// This method used to initilaize IsOfflineMV feature
        /// </summary>
        public override void InitializeFeature()
        {
            // This is the inverse of IsOnlineMV, so any device that does not report IsOnlineMV as
            // enabled counts as offline.
            Enable = !_Device.IsFeatureEnabled("IsOnlineMV");
        }

        /// <summary>
        /// This method used to check if IsOfflineMV feature is enable
        /// </summary>
        /// <param name="name">name</param>
        /// <returns>value</returns>
        public bool IsFeatureEnabled(string name)
        {
            // The name argument is ignored. This returns false until InitializeFeature has run.
            return Enable;
        }

        #endregion
    }
}
