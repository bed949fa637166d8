using DPI.Feature;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Use object of Is4200Device class to find if specific device enable Is4200Device feature
    /// </summary>
    public class Is4200Device : FeatureBase
    {
        #region Private variables
        private bool _Is4200Device;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of Is4200Device
        /// </summary>
        /// <param name="value"></param>
        public Is4200Device(string value, IDevice device) : base(value, device)
        {

        }
        #endregion

        #region IFeature Member
        /// <summary>
        /// This method used to initilaize Is4200Device feature 
        /// </summary>
        public override void InitializeFeature()
        {
            // Only the type code decides this; revision and other features are not checked. Code
            // 8011 also enables IsLongTagAvailable.
            _Is4200Device = (_Device.Identity.DeviceTypeCode == 8011);
        }

        /// <summary>
        /// This method used to check if Is4200Device feature is enable
        /// </summary>
        /// <param name="name">name</param>
        /// <returns>value</returns>
        public bool IsFeatureEnabled(string name)
        {
            // The name argument is ignored. This returns false until InitializeFeature has run.
            return _Is4200Device;
        }

        #endregion
    }
}
