/*
 * Feature flag that is true only when the device's type code equals the 2700 FF transmitter code,
 * computed once in InitializeFeature and returned for any feature name.
 */
using DPI.Feature;
using DPI;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro {
    public class Is2700FFDevice : FeatureBase, IFeature {

        private bool IS2700FFDevice;
        public Is2700FFDevice(string value, IDevice device) : base(value, device) { }

        public override void InitializeFeature() {
            IS2700FFDevice = (_Device.Identity.DeviceTypeCode == (int)FDADeviceType.Transmitter_2700FF) ? true : false;
        }

        public bool IsFeatureEnabled(string name) {
            return IS2700FFDevice;
        }
    }
}
