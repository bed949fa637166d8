/*
 * Negation of the device's answer for the feature name "Is8XX": true whenever that query returns
 * false, fixed when InitializeFeature runs.
 */
using DPI;
using DPI.Feature;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro {
    public class IsNot8XX : FeatureBase, IFeature {
        private bool ISNot8XX;

        public IsNot8XX(string value, IDevice device) : base(value, device) { }

        public override void InitializeFeature() {
            ISNot8XX = (_Device.IsFeatureEnabled("Is8XX")) ? false : true;
        }

        public bool IsFeatureEnabled(string name) {
            return ISNot8XX;
        }
    }
}
