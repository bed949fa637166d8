/*
 * Sets up the meter verification start page. Initialize picks which output-behaviour radio button
 * is visible and checked, based on the online flag and the device type. It also starts a
 * background loop that shows the status text while the data source reports Suspended. Each user
 * value change redraws the icon and warning text for the chosen output option, and AfterSubscribe
 * hides the wait text once the subscription has updated.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Media.Imaging;

using DPI;
using SOLRELIO.UI;
using SOLRELIO.DortaTro;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Controls;
using DPI.DeviceUI.Mediators;
using System.Threading;

namespace MeterVerification
{
    public class MVStartPageMediator : WidgetMediatorBase
    {

        /// <summary>
        /// Read once in the constructor; it decides which output options are offered and which
        /// warning resource keys are used.
        /// </summary>
        private bool IsOnlineMV;
        private bool IsHARTDevice;
        /// <summary>
        /// Intialize members
        /// </summary>
        /// <param name="name"></param>
        /// <param name="controller"></param>
        /// <param name="widgetDefinition"></param> 
        public MVStartPageMediator(string name, IWidgetController controller, WidgetDefinition widgetDefinition) : base(name, controller, widgetDefinition)
        {
            IsOnlineMV = controller.Device.IsFeatureEnabled("IsOnlineMV");
            IsHARTDevice = controller.Device.IsFeatureEnabled("IsHARTDevice");
        }

        /// <summary>
        /// Initializes the contents of the widget.
        /// </summary>
        public override void Initialize()
        {
            RadioButton ContinueMeasuring = _DeviceWidget.GetControl("ContinueMeasuring") as RadioButton;
            // Online verification offers ContinueMeasuring, except on the MV-only type code, which
            // hides it and preselects OutputsHeldatLMV; offline verification always hides it and
            // preselects OutputsHeldatLMV.
            if (IsOnlineMV)
            {
                if (Device.Identity.DeviceTypeCode == (int)AppConstants.DeviceType.CODE_MV_ONLY)
                {
                    (_DeviceWidget.GetControl("ContinueMeasuring") as RadioButton).Visibility = Visibility.Collapsed;
                    (_DeviceWidget.GetControl("OutputsHeldatLMV") as RadioButton).SetDataItemChecked(true);
                    // UpdateOutputType fills in the icon and note for the preselected option.
                    UpdateOutputType("OutputsHeldatLMV");
                }
                else
                {
                    ContinueMeasuring.SetDataItemChecked(true);
                }
            }
            else
            {
                if (ContinueMeasuring != null)
                {
                    ContinueMeasuring.Visible = false;
                }
                (_DeviceWidget.GetControl("OutputsHeldatLMV") as RadioButton).SetDataItemChecked(true);
                UpdateOutputType("OutputsHeldatLMV");
            }
            // Each Initialize starts a new status thread that is never stopped or aborted; it runs
            // until MeterVerificationApplication.Exit.
            Thread Communicationstatuscheck = new Thread(UpdateCommunicationStatus);
            Communicationstatuscheck.Start();
        }

        /// <summary>
        /// Hides waiting screen after system read is completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        public override void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        {
            base.AfterSubscribe(sender, eventArgs);
            _DeviceWidget.HideControl(_DeviceWidget.GetControl("ScreenWaitTxt"));
        }

        /// <summary>
        /// Controls communication status dialog
        /// </summary>
        private void UpdateCommunicationStatus()
        {
            // The control is looked up once, before the loop; if it is null, the loop still polls
            // but changes nothing on the page.
            StaticTextBlock deviceCommunicationStatus = _DeviceWidget.GetControl("CommunicationStatus") as StaticTextBlock;
            while (!MeterVerificationApplication.Exit)
            {
                try
                {
                    int CommStatus = Device.DataSource.GetCommunicationStatus();
                    // Only the Suspended status shows the text; every other status hides it.
                    bool Toggle = CommStatus == ((int)DataSourceFlagEventArgs.CommunicationStatus.Suspended) ? true : false;
                    if (deviceCommunicationStatus != null)
                    {
                        deviceCommunicationStatus.Visible = Toggle;
                        if (Toggle)
                        {
                            string message = "";
                            if (CommStatus == ((int)DataSourceFlagEventArgs.CommunicationStatus.Suspended))
                            {
                                message = _DeviceWidget.ResourceProvider.GetString("CommunicationStatus");
                            }
                            deviceCommunicationStatus.SetLabelText(message);
                        }
                    }
                    // Exceptions are logged and the loop continues after the same delay.
                    Thread.Sleep(2000);
                }
                catch (Exception Ex)
                {
                    Log.Error("MVStartPageMediator:UpdateCommunicationStatus - Exception message - ", Ex);
                    Thread.Sleep(2000);
                }
            }
        }

        /// <summary>
        /// Invoked when the user changes the output selection. Updates image and warning message
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        public override void UserValueChanged(object sender, DataItemEventArgs eventArgs)
        {
            // Every user value change is passed on to UpdateOutputType by its item name.
            base.UserValueChanged(sender, eventArgs);
            UpdateOutputType(eventArgs.Item.Name);
        }

        /// <summary>
        /// Updates appropriate warning message
        /// </summary>
        /// <param name="Name">Type of output selected Ex. Continue measuring, Output at LMV</param>
        private void UpdateOutputType(string Name)
        {
            ImageControl imageControl = _DeviceWidget.GetControl("Output_Behaviour_Image") as ImageControl;
            StaticTextBlock Output_Behaviour_Note = _DeviceWidget.GetControl("Output_Behaviour_Note") as StaticTextBlock;
            // The bitmap is built between BeginInit and EndInit so that UriSource is set before it
            // loads; ContinueMeasuring gets a tick icon and both held-output options get an
            // exclamation icon.
            BitmapImage staticTextImage = new BitmapImage();
            staticTextImage.BeginInit();
            switch (Name)
            {
                case "ContinueMeasuring":
                    staticTextImage.UriSource = new Uri("/MeterVerification;component/AppData/Images/TickMark.ico", UriKind.Relative);
                    Output_Behaviour_Note.SetLabelText(_DeviceWidget.ResourceProvider.GetString("Continue_Measure_warning"));
                    break;
                case "OutputsHeldatLMV":
                    staticTextImage.UriSource = new Uri("/MeterVerification;component/AppData/Images/ExlamatoryMark.ico", UriKind.Relative);
                    // Both held-output cases use the SMV_ resource key for online verification and
                    // the MV_ key otherwise.
                    Output_Behaviour_Note.SetLabelText(_DeviceWidget.ResourceProvider.GetString(IsOnlineMV ? "SMV_Outputs_at_LMV_warning" : "MV_Outputs_at_LMV_warning"));
                    break;
                case "OutputsatFault":
                    staticTextImage.UriSource = new Uri("/MeterVerification;component/AppData/Images/ExlamatoryMark.ico", UriKind.Relative);
                    Output_Behaviour_Note.SetLabelText(_DeviceWidget.ResourceProvider.GetString(IsOnlineMV ? "SMV_Outputs_at_fault_warning" : "MV_Outputs_at_fault_warning"));
                    break;
            }
            staticTextImage.EndInit();
            imageControl.Source = staticTextImage;
        }
    }
}
