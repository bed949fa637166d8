/*
 * Reads one boolean device setting when the feature is initialized and answers whether the "Gas"
 * or "Liquid" flow type applies: Gas when the setting is true, Liquid when it is false.
 */
using System;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    public class FlowTypeFeatureHandler : DPI.Feature.FeatureBase
    {
        // this will work for any BOOL/BIT value that will define the FEATURE SUPPORT for the device.
        private const int CACHE_TIME = 15000;
        private bool featureEnabled;
        private DateTime lastUpdatedTime = DateTime.MinValue;
        public FlowTypeFeatureHandler(string value, IDevice device) : base(value, device)
        {
        }

        #region FeatureBase implements
        public override void InitializeFeature()
        {
            featureEnabled = _Device.ReadValue<bool>("EnableGasStdVolCalcs");
        }
        public bool IsFeatureEnabled(string name)
        {
            // Any other name returns false, and until InitializeFeature runs featureEnabled is
            // false, so only "Liquid" reports true.
            if (name == "Gas" && featureEnabled)
            {
                return true;
            }
            if (name == "Liquid" && !featureEnabled)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
