/*
 * Feature flag that is true when the device's type string is "hart" in any letter case, computed
 * once by InitializeFeature; other protocols such as "ff" leave it false.
 */
using System;
using DPI.Feature;
using DPI;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro {
    public class IsHARTDevice : FeatureBase,IFeature {

        private bool ISHARTDevice;
        public IsHARTDevice(string value, IDevice device) : base(value, device) { }

        public override void InitializeFeature() {
            ISHARTDevice = (_Device.Identity.DeviceType.ToLower() == "hart")?true:false;
        }

        public bool IsFeatureEnabled(string name) {
            return ISHARTDevice;
        }
    }
}
