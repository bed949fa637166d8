/*
 * Opens the ViewPreviousTestResults method widget in a popup whose widgets are created in this
 * wizard's container.
 */
using DPI.DeviceUI;
using SOLRELIO.UI;
using DPI.Windows;
using SOLRELIO.Common;

namespace MeterVerification
{
    public class ViewPreviousButtonResults : OperationBase
    {
        public string ZeroChangeDetails;
        IWidgetController _Controller;

        public ViewPreviousButtonResults(IWidgetController controller) : base(controller)
        {
            _Controller = controller;
        }

        public bool Execute()
        {

            // The popup's widgets are created in the container of this wizard.
            PopupWindow popUp = new PopupWindow(_DeviceWidget.Device) { _Container = (_DeviceWidget.Widget as IControl)?.Container };
            // The current widget is deactivated before the launch call and activated again after
            // it returns; Execute returns true regardless of the outcome.
            _DeviceWidget.Widget.DeactivateWidget();
            popUp.LaunchMethodWidget("ViewPreviousTestResults");
            _DeviceWidget.Widget.ActivateWidget();

            return true;
        }
    }
}
