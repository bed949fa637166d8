/*
 * Decides once, in InitializeFeature, whether the connected transmitter qualifies for this flag,
 * and IsFeatureEnabled returns that cached answer for any name. Most listed types qualify by a
 * minimum software revision taken from the device identity and scaled by ten. A few types qualify
 * at any revision. For 5700 FF and 644 HART the decision rests instead on a revision read from the
 * device, and unlisted type codes stay false.
 */
using System;
using DPI.Feature;
using DPI;
using SOLRELIO.Network;
using SOLRELIO.Common;

namespace SOLRELIO.DortaTro {
    public class IsMCSupported : FeatureBase, IFeature {
        /// <summary>
        /// Starts false and is only ever set to true, so a failed check or an unlisted type leaves
        /// it false.
        /// </summary>
        private bool isMCSupported = false;
        /// <summary>
        /// Status of the latest device read made by the 5700 FF or 644 HART branch.
        /// </summary>
        StatusCode statuscode;
        public IsMCSupported(string value, IDevice device) : base(value, device) { }

        public override void InitializeFeature() {
            var deviceTypeCode = _Device.Identity.DeviceTypeCode;
            var deviceSwRevision = _Device.Identity.SoftwareRevision;
            // Scaling by ten keeps the thresholds whole numbers: revision 8 becomes 80 and passes
            // the >= 80 test, revision 7 becomes 70 and fails.
            deviceSwRevision *= 10;
            switch (deviceTypeCode) {
                case (int)FDADeviceType.Transmitter_1100HART:
                case (int)FDADeviceType.Transmitter_2400HART:
                case (int)FDADeviceType.Transmitter_2600HART:
                case (int)FDADeviceType.Transmitter_3100HART:
                case (int)FDADeviceType.Transmitter_3300HART:
                case (int)FDADeviceType.Transmitter_3500HART:
                case (int)FDADeviceType.Transmitter_3095FHART:
                case (int)FDADeviceType.Transmitter_3595HART:
                case (int)FDADeviceType.Transmitter_8712HART:
                case (int)FDADeviceType.Transmitter_8714iHART:
                case (int)FDADeviceType.Transmitter_3051Ifvault:
                case (int)FDADeviceType.Transmitter_3051E031:
                case (int)FDADeviceType.Transmitter_648Wireless:
                case (int)FDADeviceType.Transmitter_3051P031:
                case (int)FDADeviceType.Transmitter_361HART:
                case (int)FDADeviceType.Transmitter_421HART:
                case (int)FDADeviceType.Transmitter_8714iElectromagneticTransmitter:
                case (int)FDADeviceType.Transmitter_5700FoundationFieldbus_6500:
                case (int)FDADeviceType.Transmitter_5700HART_6500:
                case (int)FDADeviceType.Transmitter_Rosemount2140:
                case (int)FDADeviceType.Transmitter_Coriolis5500:
                case (int)FDADeviceType.Transmitter_Coriolis5700FoundationFieldbus:
                    if (deviceSwRevision >= 80) {
                        isMCSupported = true;
                    }
                    break;
                case (int)FDADeviceType.Transmitter_3051CHART:
                    if (deviceSwRevision >= 41) {
                        isMCSupported = true;
                    }
                    break;
                case (int)FDADeviceType.Transmitter_8732MLineHart:
                    if (deviceSwRevision >= 20) {
                        isMCSupported = true;
                    }
                    break;
                case (int)FDADeviceType.Transmitter_8712MLineFF:
                    // Qualifies at any revision, as do Coriolis 4200 and 5700 HART below.
                    isMCSupported = true;
                    break;
                case (int)FDADeviceType.Transmitter_5700FoundationFieldbus:
                    object xmtswrev =null;
                    // The transmitter revision is read and compared unscaled; a failed read leaves
                    // the flag false. 1.2 passes, 1.0 fails, and exactly 1.1 passes because as a
                    // float it widens to slightly more than the double 1.1.
                    statuscode = _Device.Read("TransmitterSoftwareRevision", out xmtswrev);
                    if (StatusCode.IsGood(statuscode) && Convert.ToSingle(xmtswrev) >= 1.1) {
                        isMCSupported = true;
                    }
                    break;
                case (int)FDADeviceType.Transmitter_2700FF:
                    if (deviceSwRevision >= 90) {
                        isMCSupported = true;
                    }
                    break;
                case (int)FDADeviceType.Transmitter_644HART:
                    object tempswrev = null;
                    statuscode = _Device.Read("TransmitterSoftwareRevision", out tempswrev);
                    // Same pattern with 8.5, which a float holds exactly: 8.5 passes, 8.4 fails.
                    if (StatusCode.IsGood(statuscode) && Convert.ToSingle(tempswrev) >= 8.5) {
                        isMCSupported = true;
                    }
                    break;
                case (int)FDADeviceType.Transmitter_Coriolis4200:
                case (int)FDADeviceType.Transmitter_Coriolis5700HART:
                    isMCSupported = true;
                    break;
            }
        }

        public bool IsFeatureEnabled(string name) {
            return isMCSupported;
        }
    }
}
