/*
 * Decides once, in two stages, whether the device qualifies for online MV. A switch over the type
 * code sets a candidate from the identity software revision scaled by ten, or sets it outright for
 * some types. If the device reports "Is8XX" the candidate is the answer. Otherwise a core software
 * revision read from the device must also exceed 3.5. IsFeatureEnabled returns the cached result
 * for any name.
 */
using System;
using DPI.Feature;
using DPI;
using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Client;

namespace SOLRELIO.DortaTro {
    public class IsOnlineMV : FeatureBase, IFeature {
        private bool _IsOnlineMV;

        public IsOnlineMV(string value, IDevice device)
            : base(value, device) {
        }

        public override void InitializeFeature() {
            // Candidate result; unlisted type codes reach the default branch and keep it false.
            bool value = false;
            var deviceTypeCode = _Device.Identity.DeviceTypeCode;
            var deviceSwRevision = _Device.Identity.SoftwareRevision;
            // Thresholds below are in tenths of the identity revision: revision 6 becomes 60 and
            // clears the >= 53 check for the HART group, revision 5 becomes 50 and does not.
            deviceSwRevision *= 10;
            switch (deviceTypeCode) {
                case (int)FDADeviceType.Transmitter_1100HART:
                case (int)FDADeviceType.Transmitter_2400HART:
                case (int)FDADeviceType.Transmitter_2600HART:
                case (int)FDADeviceType.Transmitter_3100HART:
                case (int)FDADeviceType.Transmitter_3300HART:
                case (int)FDADeviceType.Transmitter_3500HART:
                case (int)FDADeviceType.Transmitter_361HART:
                    if (deviceSwRevision >= 53) {
                        value = true;
                    }
                    break;
                case (int)FDADeviceType.Transmitter_2700FF:
                    if (deviceSwRevision >= 57) {
                        value = true;
                    }
                    break;
                case (int)FDADeviceType.Transmitter_8714iHART:
                    if (deviceSwRevision >= 38) {
                        value = true;
                    }
                    break;
                case (int)FDADeviceType.Transmitter_3051CHART:
                    // This case and 3095F compare strictly, so a scaled value of exactly 35 fails
                    // here while 36 passes.
                    if (deviceSwRevision > 35) {
                        value = true;
                    }
                    break;
                case (int)FDADeviceType.Transmitter_3095FHART:
                    if (deviceSwRevision > 30) {
                        value = true;
                    }
                    break;
                case (int)FDADeviceType.Transmitter_644HART:
                    if (deviceSwRevision >= 80) {
                        value = true;
                    }
                    break;
                case (int)FDADeviceType.Transmitter_648Wireless:
                    if (deviceSwRevision >= 14) {
                        value = true;
                    }
                    break;
                case (int)FDADeviceType.Transmitter_3051E031:
                    if (deviceSwRevision >= 23) {
                        value = true;
                    }
                    break;
                case (int)FDADeviceType.Transmitter_8732MLineHart:
                case (int)FDADeviceType.Transmitter_8712MLineFF:
                case (int)FDADeviceType.Transmitter_8714iElectromagneticTransmitter:
                case (int)FDADeviceType.Transmitter_5700FoundationFieldbus:
                case (int)FDADeviceType.Transmitter_5700FoundationFieldbus_6500:
                case (int)FDADeviceType.Transmitter_5700HART_6500:
                case (int)FDADeviceType.Transmitter_Rosemount2140:
                case (int)FDADeviceType.Transmitter_Coriolis5500:
                case (int)FDADeviceType.Transmitter_Coriolis5700FoundationFieldbus:
                case (int)FDADeviceType.Transmitter_Coriolis4200:
                case (int)FDADeviceType.Transmitter_Coriolis5700HART:
                    // These types qualify at any revision, still subject to the core revision
                    // check below.
                    value = true;
                    break;
                default:
                    break;
            }
            // For devices reporting "Is8XX" the candidate stands alone and no further device read
            // is made.
            if (_Device.IsFeatureEnabled("Is8XX")) {
                _IsOnlineMV = value;
            } else {
                object swrev = null;
                // If this read fails, _IsOnlineMV is not assigned and keeps its previous value,
                // false on the first call.
                if (StatusCode.IsGood(_Device.Read("AttachedCoreSoftwareRevision", out swrev))) {
                    float swrev_float = Convert.ToSingle(swrev);
                    // Both conditions must hold and the comparison is strict: a core revision of
                    // 3.5 fails, 3.6 passes.
                    if (value && swrev_float > 3.5) {
                        _IsOnlineMV = true;
                    } else {
                        _IsOnlineMV = false;
                    }
                }
            }
        }

        public bool IsFeatureEnabled(string name) {
            return _IsOnlineMV;
        }
    }
}
