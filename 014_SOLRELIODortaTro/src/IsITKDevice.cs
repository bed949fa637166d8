/*
 * Feature flag for FF devices whose software revision is 7 or higher; a HART device, or an FF
 * device at revision 6, leaves it false, and the value is fixed when InitializeFeature runs.
 */
using System;
using DPI.Feature;
using DPI;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro {
    public class IsITKDevice : FeatureBase, IFeature {
        private bool ISITKDevice;
        public IsITKDevice(string value, IDevice device) : base(value, device) { }
        public override void InitializeFeature() {
            if (_Device.Identity.DeviceType.ToLower() == "ff" && _Device.Identity.SoftwareRevision >= 7)
                ISITKDevice = true;
            else
                ISITKDevice = false;
        }
        public bool IsFeatureEnabled(string name) {
            return ISITKDevice;
        }
    }
}
