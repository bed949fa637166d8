/*
 * Feature flag combining two other features through the device: true only when the device reports
 * both "IsHARTDevice" and "IsOnlineMV" enabled at the moment InitializeFeature runs.
 */
using DPI.Feature;
using DPI;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro {
    public class IsHARTOnlineMVDevice : FeatureBase, IFeature {
        private bool Enable;
        public IsHARTOnlineMVDevice(string value, IDevice device) : base(value, device) { }

        public override void InitializeFeature() {
            Enable = (_Device.IsFeatureEnabled("IsHARTDevice") && _Device.IsFeatureEnabled("IsOnlineMV")) ? true : false;
        }

        public bool IsFeatureEnabled(string name) {
            return Enable;
        }
    }
}
