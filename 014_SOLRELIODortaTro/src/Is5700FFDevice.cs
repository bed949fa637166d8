/*
 * Feature flag that is true only when the device's type code equals the 5700 Foundation Fieldbus
 * code; IsFeatureEnabled ignores its name argument and returns false until InitializeFeature has
 * run.
 */
using DPI.Feature;
using DPI;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro {
    public class Is5700FFDevice : FeatureBase, IFeature {

        private bool IS5700FFDevice;
        public Is5700FFDevice(string value, IDevice device) : base(value, device) { }

        public override void InitializeFeature() {
            IS5700FFDevice = (_Device.Identity.DeviceTypeCode == (int)FDADeviceType.Transmitter_5700FoundationFieldbus) ? true : false ;
        }

        public bool IsFeatureEnabled(string name) {
            return IS5700FFDevice;
        }
    }
}
