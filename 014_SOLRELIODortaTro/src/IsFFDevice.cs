/*
 * Feature flag that is true when the device's type string equals "ff" in any letter case;
 * InitializeFeature caches the comparison and IsFeatureEnabled returns it whatever name is passed.
 */
using System;
using DPI.Feature;
using DPI;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro {
    public class ISFFDevice : FeatureBase,IFeature {

        private bool IsFFDevice;
        public ISFFDevice(string value, IDevice device) : base(value, device) { }

        public override void InitializeFeature() {
            IsFFDevice = (_Device.Identity.DeviceType.ToLower() == "ff") ? true : false;
        }

        public bool IsFeatureEnabled(string name) {
            return IsFFDevice;
        }
    }
}
