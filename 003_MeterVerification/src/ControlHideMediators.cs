/*
 * Hides or shows three meter-verification controls on a device widget depending on whether the
 * device has the "IsMCSupported" feature enabled. The constructor reads the flag once, and
 * Initialize applies it to each control the widget returns by name.
 */
using SOLRELIO.Common;
using SOLRELIO.UI;
using DPI.DeviceUI.Mediators;
using SOLRELIO.Controls;

namespace MeterVerification
{
    public class ControlHideMediators : WidgetMediatorBase
    {

        #region Constructor

        /// <summary>
        /// Cached feature flag: true hides the three controls, false shows them.
        /// </summary>
        private bool _IsControlHide;
        public ControlHideMediators(string name, IWidgetController controller, WidgetDefinition widgetDefinition)
            : base(name, controller, widgetDefinition)
        {
            // The flag is read only here, so a feature change after construction is not reflected
            // until a new mediator is built.
            _IsControlHide = controller.Device.IsFeatureEnabled("IsMCSupported");
        }

        #endregion

        public override void Initialize()
        {
            // A lookup that yields null is skipped below, leaving that control unchanged.
            IControl GrpMeterCommInvalidOptic = this._DeviceWidget.GetControl("LastMVResultGrp");
            IControl ReportAvailTxt = this._DeviceWidget.GetControl("ReportAvailTxt");
            IControl ReportBAckBtnAvailTxt = this._DeviceWidget.GetControl("ReportBAckBtnAvailTxt");
            //In C# null is used instead of NIL
            if (GrpMeterCommInvalidOptic != null)
            {
                GroupBoxLayout oGroupBoxLayout = GrpMeterCommInvalidOptic as GroupBoxLayout;
                // Visibility is set in both branches, so the control is shown when the flag is
                // off, whatever its prior state.
                if (_IsControlHide)
                {
                    oGroupBoxLayout.Visible = false;
                }
                else
                {
                    oGroupBoxLayout.Visible = true;
                }
            }
            if (ReportAvailTxt != null)
            {
                StaticTextBlock oStaticTextBlock = ReportAvailTxt as StaticTextBlock;
                if (_IsControlHide)
                {
                    oStaticTextBlock.Visible = false;
                }
                else
                {
                    oStaticTextBlock.Visible = true;
                }
            }
            if (ReportBAckBtnAvailTxt != null)
            {
                // The back-button text follows the same rule as the report text above.
                StaticTextBlock oStaticTextBlock = ReportBAckBtnAvailTxt as StaticTextBlock;
                if (_IsControlHide)
                {
                    oStaticTextBlock.Visible = false;
                }
                else
                {
                    oStaticTextBlock.Visible = true;
                }
            }        
        }
    }
}
