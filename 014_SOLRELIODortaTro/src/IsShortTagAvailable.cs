using DPI.Feature;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Use object of IsShortTagAvailable class to find if specific device enable IsShortTagAvailable feature
    /// </summary>
    public class IsShortTagAvailable : FeatureBase
    {
        #region Private variables
        private bool Enable;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of IsShortTagAvailable
        /// </summary>
        /// <param name="value">value</param>
        public IsShortTagAvailable(string value, IDevice device) : base(value, device)
        {

        }
        #endregion

        #region IFeature Member
        /// <summary>
        /// This method used to initilaize IsShortTagAvailable feature
        /// </summary>
        public override void InitializeFeature()
        {
            // This checks Is2700FFDevice, not the IsFFDevice name used by the long-tag check.
            // Nothing here keeps a device from having both short and long tags.
            Enable = (_Device.IsFeatureEnabled("IsHARTDevice") ||
                     (_Device.IsFeatureEnabled("Is2700FFDevice") && _Device.Identity.SoftwareRevision < 7));
        }

        /// <summary>
        /// This method used to check if IsShortTagAvailable feature is enable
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
