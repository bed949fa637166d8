/*
 * Starts and aborts meter verification on the connected device, driven by one wizard button that
 * Execute handles. To start, it reads the user's output option from three option controls and
 * turns it into a start code and an output-state code. It adds items for the device family (HART
 * or Fieldbus), asks the user to confirm any warning, then writes everything in one batch and
 * records the outcome in the audit trail and log. For Fieldbus devices it reads the diagnostic
 * block's target mode and, after the user confirms, changes it before the start write; it keeps
 * the value read so ResetDiagnosticTargetModeToOOS can write it back later. Dialogs and cursor
 * changes run on the WPF dispatcher.
 */
using System;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using DPI.DeviceUI;
using System.Windows;
using System.Windows.Input;
using SOLRELIO.Common;
using SOLRELIO.UI;
using DPI.Localization;
using DPI.Windows;
using SOLRELIO.DortaTro;
using MVScheduler;

namespace MeterVerification
{
    public class MVStartOperation : OperationBase
    {
        #region Properties
        IWidgetController _Controller;
        IResourceProvider _ResourceProvider;
        string _MsgBoxTitle;
        /// <summary>
        /// Feature flags read once in the constructor; they choose the message keys and which items
        /// get written.
        /// </summary>
        bool IsOnlineMV, IsHARTDevice, IsFFDevice;
        SnapOnDevice _snapOnDevice;
        /// <summary>
        /// Raw FFBlockModeTarget value read by SetDiagnosticTargetModeToOOS; StartMV compares it to
        /// 8.
        /// </summary>
        object _ModeVal;
        /// <summary>
        /// Target mode as read from the device; ResetDiagnosticTargetModeToOOS writes it back
        /// unless it equals 128.
        /// </summary>
        int _FFTargetMode;
        /// <summary>
        /// Switches Execute from starting to aborting; this class only ever sets it to true, after
        /// StartMV succeeds.
        /// </summary>
        public bool MVStarted;
        /// <summary>
        /// Output choice set by SetUserOutputType; it also decides whether Execute aborts and
        /// whether the saved Fieldbus mode is restored.
        /// </summary>
        public AppConstants.MVOutputState MVOutputState;

        #endregion

        #region Constructor
        public MVStartOperation(IWidgetController controller)
            : base(controller)
        {
            _Controller = controller;
            _ResourceProvider = controller.ResourceProvider;
            MVStarted = false;
            // StartMV stores the chosen start code on this device object.
            _snapOnDevice = _DeviceWidget.Device as SnapOnDevice;
            IsOnlineMV = controller.Device.IsFeatureEnabled("IsOnlineMV");
            IsHARTDevice = controller.Device.IsFeatureEnabled("IsHARTDevice");
            IsFFDevice = controller.Device.IsFeatureEnabled("IsFFDevice");
            // Online verification uses a different title key, and its prompts in StartMV and
            // SetDiagnosticTargetModeToOOS use SMV_ message keys instead of MV_ ones.
            if (IsOnlineMV)
            {
                _MsgBoxTitle = _ResourceProvider.GetString("Meter_Verfication");
            }
            else
            {
                _MsgBoxTitle = _ResourceProvider.GetString("MV_Label");
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Works as a toggle: before a successful start it starts verification, and after one it
        /// aborts. It always returns true; success or failure shows only in the controls' enabled
        /// state and in the cursor.
        /// </summary>
        public bool Execute()
        {
            if (!MVStarted)
            {
                ButtonControl buttonControl = _Controller.GetControl("StartMV") as ButtonControl;
                // The Start button and the output options are locked during the start so the
                // chosen option can't change midway; they are unlocked only when StartMV returns
                // false.
                buttonControl.Enabled = false;
                EnableOrDisableOutputTypes(false);

                if (StartMV())
                {
                    //Going to Started state
                    MVStarted = true;
                }
                else
                {
                    //Going Back to Idle state
                    Mouse.OverrideCursor = Cursors.Arrow;
                    // StartMV can return false from several points, some before any cursor change,
                    // so the cursor is set back to Arrow here whatever path was taken.
                    EnableOrDisableOutputTypes(true);
                    buttonControl.Enabled = true;
                }
            }
            else
            {
                // For a Fieldbus device started with MaintainOutput, pressing the button again
                // does not abort.
                if (IsFFDevice && (MVOutputState == AppConstants.MVOutputState.MaintainOutput))
                {
                    // Do nothing so that the status bar can update itself to display Completed.
                }
                else
                {
                    ButtonControl ctrlAbort = _Controller.GetControl("AbortMV") as ButtonControl;
                    ctrlAbort.Enabled = false;
                    // After a successful abort the Wait cursor stays; it goes back to Arrow, and
                    // Abort is re-enabled, only when the abort write fails.
                    Mouse.OverrideCursor = Cursors.Wait;
                    if (!AbortMV())
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        ctrlAbort.Enabled = true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes back the target mode saved by SetDiagnosticTargetModeToOOS. It is skipped when
        /// the saved mode is exactly 128, or when MaintainOutput was chosen, since StartMV then
        /// neither reads nor changes the mode. It returns false, after a log and an audit entry,
        /// only when the write fails. Example: saved 8 gives a write of 8; saved 128 writes nothing
        /// and returns true.
        /// </summary>
        public bool ResetDiagnosticTargetModeToOOS()
        {
            if ((_FFTargetMode != 128) && (MVOutputState != AppConstants.MVOutputState.MaintainOutput))
            {
                string strAuditTxt;
                if (!(StatusCode.IsGood(Device.Write("FFBlockModeTarget", _FFTargetMode))))
                {
                    DPI.Log.Error("Failed to write FFBlockModeTarget to Auto mode");
                    strAuditTxt = _ResourceProvider.GetString("FailedAutomaticMode");
                    AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", strAuditTxt);
                    return false;
                }
                strAuditTxt = _ResourceProvider.GetString("DiagnosticBlockReset");
                AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", strAuditTxt);
            }
            return true;
        }

        /// <summary>
        /// Checks the three options in a fixed order, and each true one overwrites the last, so the
        /// last true one wins. For example, ContinueMeasuring and OutputsatFault both true gives
        /// OutputatFault. If none is true, MVOutputState keeps its earlier value.
        /// </summary>
        public void SetUserOutputType()
        {
            if (Convert.ToBoolean(_DeviceWidget.GetValue("ContinueMeasuring")) == true)
            {
                MVOutputState = AppConstants.MVOutputState.MaintainOutput;
            }
            if (Convert.ToBoolean(_DeviceWidget.GetValue("OutputsHeldatLMV")) == true)
            {
                MVOutputState = AppConstants.MVOutputState.HoldOutput;
            }
            if (Convert.ToBoolean(_DeviceWidget.GetValue("OutputsatFault")) == true)
            {
                MVOutputState = AppConstants.MVOutputState.OutputatFault;
            }
        }

        /// <summary>
        /// Returns true only when the batch write succeeds. It resolves the option, maps it to
        /// codes, builds the items, asks for confirmation, writes, then reports each failure kind
        /// with its own dialog and audit entry.
        /// </summary>
        public bool StartMV()
        {
            int iStart = 0;
            int iOutputState = 0;
            SetUserOutputType();

            string strWarningMsg = "";
            string strAuditTxt = "";
            // MaintainOutput maps to start code 6 and output state 0, HoldOutput to 1 and 0, and
            // OutputatFault to 1 and 1; any other value leaves both at 0. Only HoldOutput and
            // OutputatFault set a warning message.
            switch (MVOutputState)
            {
                case AppConstants.MVOutputState.MaintainOutput:
                    {
                        iStart = 6;
                        iOutputState = 0;
                        break;
                    }
                case AppConstants.MVOutputState.HoldOutput:
                    {
                        strWarningMsg = _ResourceProvider.GetString(IsOnlineMV ? "SMV_LMVOutputWarningMsg" : "MV_LMVOutputWarningMsg");
                        iStart = 1;
                        iOutputState = 0;
                        break;
                    }
                case AppConstants.MVOutputState.OutputatFault:
                    {
                        strWarningMsg = _ResourceProvider.GetString(IsOnlineMV ? "SMV_FaultOutputWarningMsg" : "MV_FaultOutputWarningMsg");
                        iStart = 1;
                        iOutputState = 1;
                        break;
                    }
                default:
                    break;
            }
            // This is stored before the Fieldbus branch, so for a Fieldbus MaintainOutput start
            // the device object keeps 6 even though 1 is written.
            _snapOnDevice.MVStartTypeCode = iStart;
            ItemValueCollection itemValues = new ItemValueCollection();
            if (IsHARTDevice)
            {
                itemValues.Add(new ItemValue("EnableFCFVerification", iStart));
                itemValues.Add(new ItemValue("OutputStateDuringFCFV", iOutputState));
            }

            //FF Device specific assignment
            if (IsFFDevice)
            {
                // With MaintainOutput, Fieldbus writes only EnableFRFVerification set to 1 and
                // leaves the block mode alone. The other options first go through
                // SetDiagnosticTargetModeToOOS, which may ask the user and write the mode
                // directly; it returns false on cancel or on a failed read or write.
                if (MVOutputState == AppConstants.MVOutputState.MaintainOutput)
                {
                    iStart = 1;
                    itemValues.Add(new ItemValue("EnableFRFVerification", iStart));
                }
                else
                {
                    if (SetDiagnosticTargetModeToOOS() == false)
                    {
                        return false;
                    }
                    // When the mode read was 8, FFBlockModeTarget 128 is also added, so it goes
                    // out in the same write as the start codes.
                    if (Convert.ToInt32(_ModeVal) == 8)
                    {
                        itemValues.Add(new ItemValue("FFBlockModeTarget", 128));
                    }

                    itemValues.Add(new ItemValue("EnableFCFVerification", iStart));
                    itemValues.Add(new ItemValue("OutputStateDuringFCFV", iOutputState));

                }

            }
            //WRITE TO DEVICE
            if (strWarningMsg != "")
            {
                // Preset to Cancel; Dispatcher.Invoke runs the dialog synchronously on the UI
                // thread, so the result is set before it is tested. Cancelling returns false
                // before any item in the batch is written.
                DPIMessageBoxResults messageResult = DPIMessageBoxResults.Cancel;
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
              delegate ()
              {
                  messageResult = DPIMessageBox.Show(strWarningMsg, _MsgBoxTitle, DPIMessageBoxButtons.OKCancel,
                      MessageBoxImage.Warning);
              }));
                if (messageResult == DPIMessageBoxResults.Cancel)
                {
                    return false;
                }

            }
            // The Wait cursor appears only after all prompts; every failure branch below sets it
            // back to Arrow.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
            delegate ()
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }));

            ItemResultCollection writeResults;
            DiagnosticInfoCollection diagnostics;
            // One write sends every collected item.
            StatusCode statusCode = Device.Write(new OperationContext(), itemValues, out writeResults, out diagnostics);
            // Status code 5110 is checked first and gets its own access-denied dialog; the log
            // calls it a write that is not supported.
            if (statusCode.Code == 5110)
            {
                DPI.Log.Error("\nMeterVerification failed to start, write not supported!");
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate ()
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    DPIMessageBox.Show(base.ResourceProvider.GetString("WriteAccessDeniedError"),
                        base.ResourceProvider.GetString("MVSnapOnVersion"), DPIMessageBoxButtons.OK, MessageBoxImage.Error);
                }));
                strAuditTxt = _ResourceProvider.GetString("MVFailedToStartMsg");
                AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", strAuditTxt);
                return false;
            }

            // Other failures are split by SpecErrorCode: zero shows the generic start-failed
            // message, and any other value falls through to the next branch.
            if (StatusCode.IsGood(statusCode) == false && statusCode.SpecErrorCode == 0)
            {
                DPI.Log.Error("\nMeterVerification failed to start !");
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
              delegate ()
              {
                  Mouse.OverrideCursor = Cursors.Arrow;
                  DPIMessageBox.Show(_ResourceProvider.GetString("MVFailedToStartMsg"), _MsgBoxTitle, DPIMessageBoxButtons.OK,
                 MessageBoxImage.Error);
              }));
                strAuditTxt = _ResourceProvider.GetString("MVFailedToStartMsg");
                AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", strAuditTxt);
                return false;
            }

            // Here SpecErrorCode is nonzero; statusCode.Message is used as a resource key, and the
            // text it finds is appended to the start-failed text.
            if (StatusCode.IsGood(statusCode) == false)
            {
                string errmsg = _ResourceProvider.GetString("MV_failed_to_Start");
                errmsg = errmsg + " " + _ResourceProvider.GetString(statusCode.Message);

                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate ()
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    DPIMessageBox.Show(errmsg, _MsgBoxTitle, DPIMessageBoxButtons.OK, MessageBoxImage.Error);
                }));

                DPI.Log.Error("\nMeterVerification failed to start Due to " + statusCode.ToString() + "\n");
                AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D",
                   "Failed to start Meter Verification: ");
                return false;
            }

            // On success the Wait cursor is left in place; only the audit entry and the debug log
            // are written.
            strAuditTxt = _ResourceProvider.GetString("MVStarted");
            AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", strAuditTxt);
            DPI.Log.Debug("MeterVerification started successfully!!");
            return true;
        }

        /// <summary>
        /// Sends the stop request. Device type codes 8006, 8007, 22272, 8011 and 8012 get
        /// EnableFCFVerification 5, and all others get 0. HART devices also get
        /// OutputStateDuringFCFV reset to 0 and StiffnessLimitSetpoint set to 0.04 in the same
        /// write. On failure it shows a warning and returns false; on success it writes an audit
        /// entry and sets the progress bar to 0.
        /// </summary>
        private bool AbortMV()
        {
            ItemValueCollection itemValues = new ItemValueCollection();
            if (Device.Identity.DeviceTypeCode == 8006 ||
                Device.Identity.DeviceTypeCode == 8007 ||
                Device.Identity.DeviceTypeCode == 22272 ||
                Device.Identity.DeviceTypeCode == 8011 ||
                Device.Identity.DeviceTypeCode == 8012)
            {
                itemValues.Add(new ItemValue("EnableFCFVerification", 5));
            }
            else
            {
                itemValues.Add(new ItemValue("EnableFCFVerification", 0));
            }
            if (IsHARTDevice)
            {
                itemValues.Add(new ItemValue("OutputStateDuringFCFV", 0));
                itemValues.Add(new ItemValue("StiffnessLimitSetpoint", 0.04));
            }

            ItemResultCollection writeResults;
            DiagnosticInfoCollection diagnostics;
            
            if (StatusCode.IsGood(Device.Write(new OperationContext(), itemValues, out writeResults, out diagnostics)) == false)
            {
                // Unlike the dialogs in StartMV, this one is shown directly, without the
                // dispatcher.
                DPIMessageBox.Show(_Controller.ResourceProvider.GetString("failed_mv_abort_msg"), _MsgBoxTitle, DPIMessageBoxButtons.OK, MessageBoxImage.Warning);
                return false;
            }

            string strAuditTxt = _ResourceProvider.GetString("MVAborted");
            AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", strAuditTxt);
            // The control is looked up on the calling thread; only SetValue runs on the
            // dispatcher.
            var PrgCtrl = _Controller.GetControl("AlgorithmProgress") as ProgressBar;
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
            delegate ()
            {
                PrgCtrl.SetValue(0);
            }));
            return true;
        }

        /// <summary>
        /// Enables or disables the same three controls whose values SetUserOutputType reads.
        /// </summary>
        private void EnableOrDisableOutputTypes(bool bEnable)
        {
            if (bEnable)
            {
                _Controller.EnableControl(_Controller.GetControl("ContinueMeasuring"));
                _Controller.EnableControl(_Controller.GetControl("OutputsHeldatLMV"));
                _Controller.EnableControl(_Controller.GetControl("OutputsatFault"));
            }
            else
            {
                _Controller.DisableControl(_Controller.GetControl("ContinueMeasuring"));
                _Controller.DisableControl(_Controller.GetControl("OutputsHeldatLMV"));
                _Controller.DisableControl(_Controller.GetControl("OutputsatFault"));
            }
        }

        /// <summary>
        /// Reads FFBlockModeTarget into _ModeVal and keeps it as _FFTargetMode. If bit 128 is
        /// already set, nothing else happens; otherwise the user is asked, and on OK 128 is
        /// written. Example: a read of 8 gives 8 &amp; 128 = 0, so it asks and writes 128; a read
        /// of 136 has the bit set and returns true at once. It returns false on a failed read, on
        /// cancel or on a failed write.
        /// </summary>
        private bool SetDiagnosticTargetModeToOOS()
        {
            string strAuditTxt = "";
            StatusCode stuCode = Device.Read("FFBlockModeTarget", out _ModeVal);
            if (!(StatusCode.IsGood(stuCode)))
            {
                DPI.Log.Error("Failed to read FFBlockModeTarget Item");
                return false;
            }
            DPI.Log.Debug(string.Format("FF Actual Mode Value = {0}", _ModeVal.ToString()));
            // Convert.ToInt16 throws if the value read is outside Int16 range.
            _FFTargetMode = Convert.ToInt16(_ModeVal);
            if ((_FFTargetMode & 128) != 128)
            {
                DPIMessageBoxResults messageResult =
                    DPIMessageBoxResults.Cancel;
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                  delegate ()
                  {
                      messageResult = DPIMessageBox.Show(
                              _ResourceProvider.GetString(IsOnlineMV ? "SMV_DiagnosticBlockWillBeOOS" : "MV_DiagnosticBlockWillBeOOS"), _MsgBoxTitle,
                              DPIMessageBoxButtons.OKCancel, MessageBoxImage.Question);
                  }));
                if (messageResult == DPIMessageBoxResults.Cancel)
                {
                    return false;
                }
                else
                {

                    if (!(StatusCode.IsGood(Device.Write("FFBlockModeTarget", 128))))
                    {
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                        delegate ()
                        {
                            DPIMessageBox.Show(_ResourceProvider.GetString("FailedToSetDiagnosticBlock"), _MsgBoxTitle, DPIMessageBoxButtons.OK,
                            MessageBoxImage.Error);
                        }));
                        DPI.Log.Error("Failed to set the diagnostic block to Out Of Service (OOS) mode");
                        strAuditTxt = _ResourceProvider.GetString("FailedDiagnosticBlockToOOS");
                        AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", strAuditTxt);
                        return false;
                    }
                    strAuditTxt = _ResourceProvider.GetString("DiagBlockOOS");
                    AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", strAuditTxt);
                    DPI.Log.Debug("FF Target Mode set to OOS mode successfully");
                }
            }

            return true;

        }
        #endregion
    }
}
