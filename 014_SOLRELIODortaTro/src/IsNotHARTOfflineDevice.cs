/*
 * Feature flag that is false only for a HART device not reporting "IsOnlineMV"; a HART device with
 * online MV, or any FF device, yields true.
 */
using DPI.Feature;
using DPI;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro {
    public class IsNotHARTOfflineDevice : FeatureBase, IFeature {
        private bool Enable;
        public IsNotHARTOfflineDevice(string value, IDevice device) : base(value, device){
        }

        public override void InitializeFeature() {
            Enable = (_Device.IsFeatureEnabled("IsHARTDevice") && !_Device.IsFeatureEnabled("IsOnlineMV")) ? false : true;
        }

        public bool IsFeatureEnabled(string name) {
            return Enable;
        }
    }
}
