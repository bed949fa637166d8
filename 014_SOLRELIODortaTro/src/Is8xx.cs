// Class    : Is8xx
// Abstract : Returns true if the device type is 8xx else false.

using DPI;
using DPI.Feature;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro {
    /// <summary>
    /// Feature flag covering exactly three transmitter types: 8712 HART, 8714i HART and Coriolis
    /// 4200.
    /// </summary>
    public class Is8xx : FeatureBase, IFeature {
        private bool Is8XX = false;

        public Is8xx(string value, IDevice device) : base(value, device) { }

        public override void InitializeFeature() {
            var deviceCode = _Device.Identity.DeviceTypeCode;

            // Any other code leaves the flag false, including related types such as 8732 M-Line
            // HART or 8712 M-Line FF.
            Is8XX = (deviceCode == (int)FDADeviceType.Transmitter_8712HART || deviceCode == (int)FDADeviceType.Transmitter_8714iHART || deviceCode == (int)FDADeviceType.Transmitter_Coriolis4200);
        }

        /// <summary>
        /// The name argument is not used.
        /// </summary>
        public bool IsFeatureEnabled(string name) {
            return Is8XX;
        }
    }
}
