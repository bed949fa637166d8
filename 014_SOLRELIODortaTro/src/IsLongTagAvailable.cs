using DPI.Feature;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Use object of IsLongTagAvailable class to find if specific device enable IsLongTagAvailable feature
    /// </summary>
    public class IsLongTagAvailable : FeatureBase
    {
        #region Private variables
        private bool Enable;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of IsLongTagAvailable
        /// </summary>
        /// <param name="value">value</param>
        public IsLongTagAvailable(string value, IDevice device) : base(value, device)
        {

        }
        #endregion

        #region IFeature Member
        /// <summary>
        /// This method used to initilaize IsLongTagAvailable feature
        /// </summary>
        public override void InitializeFeature()
        {
            // The result is computed once here and cached; later changes to the device are not
            // seen until this runs again. && binds tighter than ||, so the revision check (7 or
            // higher) applies only to IsFFDevice. Codes 8006 and 8011 also drive Is5700CDevice and
            // Is4200Device.
            Enable = (_Device.IsFeatureEnabled("Is8XX") ||
                      _Device.IsFeatureEnabled("IsFFDevice") && _Device.Identity.SoftwareRevision >= 7 ||
                       _Device.Identity.DeviceTypeCode == 7973 ||
                       _Device.Identity.DeviceTypeCode == 7972 ||
                       _Device.Identity.DeviceTypeCode == 7978 ||
                       _Device.Identity.DeviceTypeCode == 7975 ||
                       _Device.Identity.DeviceTypeCode == 7977 ||
                       _Device.Identity.DeviceTypeCode == 7974 ||
                       _Device.Identity.DeviceTypeCode == 8006 ||
                       _Device.Identity.DeviceTypeCode == 8007 ||
                       _Device.Identity.DeviceTypeCode == 22272 ||
                       _Device.Identity.DeviceTypeCode == 8011 ||
                       _Device.Identity.DeviceTypeCode == 8012);
        }

        /// <summary>
        /// This method used to check if IsLongTagAvailable feature is enable
        /// </summary>
        /// <param name="name">name</param>
        /// <returns>value</returns>
        public bool IsFeatureEnabled(string name)
        {
            // The name argument is ignored. This returns false until InitializeFeature has run,
            // because a bool field defaults to false.
            return Enable;
        }

        #endregion
    }
}
