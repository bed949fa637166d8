/*
 * Wizard page that records the connected device's identity for the audit trail and, when the user
 * presses Next, stops them leaving while a data sync is still running. Enter caches the
 * AMSDeviceIdentity and the Is2700FFDevice feature flag. OnNext relies on those cached fields, so
 * Enter must run first. OnNext checks the DeviceInfoPageMediator registered on the widget
 * controller, may copy the tag value back into the cached identity, and only then invokes the
 * callback that loads the next page.
 */
using System;
using System.Windows;
using SOLRELIO.Common;
using DPI.Localization;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;
using DPI.Windows;
using MVScheduler;

namespace MeterVerification
{
    internal class DeviceInfoPage : MethodPage
    {
        private AMSDeviceIdentity _Identity;
        private bool Is2700FFDevice;


        #region MethodPage Members

        public override void Enter()
        {
            base.Enter();

            // The cast yields null when the device identity is not an AMSDeviceIdentity, and
            // AuditTrail then receives that null.
            _Identity = Controller.Device.Identity as AMSDeviceIdentity;
            AuditTrail.Identity = _Identity;
            Is2700FFDevice = Controller.Device.IsFeatureEnabled("Is2700FFDevice");
        }

        public override void OnNext(LoadNextCallback callback)
        {
            DeviceInfoPageMediator mediator = (Controller as WidgetController).MediatorCollection["DeviceInfoPageMediator"] as DeviceInfoPageMediator;

            // The prompt appears only while an online sync is unfinished; offline devices or a
            // completed sync go straight on.
            if (mediator.SyncCompleted == false && Controller.Device.IsFeatureEnabled("IsOnlineMV"))
            {
                DPIMessageBoxResults res = DPIMessageBox.Show(Controller.ResourceProvider.GetString("SyncWarning"),
                                                           Controller.ResourceProvider.GetString("MVSnapOnVersion"),
                                                            DPIMessageBoxButtons.YesNo, MessageBoxImage.Question);
                // No abandons the sync: StopSync is raised, SyncCompleted is set so a later Next
                // does not ask again, and the wait control is hidden. Yes returns without invoking
                // the callback, so the page stays where it is.
                if (res == DPIMessageBoxResults.No)
                {
                    mediator.StopSync = true;
                    mediator.SyncCompleted = true;
                    Controller.HideControl(Controller.GetControl("SyncDataWait"));
                }
                else
                {
                    return;
                }
            }

            if (Is2700FFDevice)
            {
                // Only for software revisions 5 and 6 is the Tag_Str8 value copied into the cached
                // identity, after which ClearHotItem is called on that item.
                if (Controller.Device.Identity.SoftwareRevision == 5 || Controller.Device.Identity.SoftwareRevision == 6)
                {
                    _Identity.DeviceTag = Convert.ToString(Controller.GetValue("Tag_Str8"));
                    Controller.GetControl("Tag_Str8");
                    Controller.ClearHotItem("Tag_Str8");
                }
            }
            Wizard.SetButtonState(MethodPageButtonState.Next);
            var bindableItemCollection = (Controller as WidgetController).BindableItemCollection;

            callback.Invoke();
        }

        public override void OnCancel()
        {
            base.OnCancel();
        }

        #endregion
    }
}
