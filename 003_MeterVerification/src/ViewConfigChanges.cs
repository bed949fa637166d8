/*
 * Shows ConfigChangeDetails in an information dialog titled with the ConfigChangedTitle resource,
 * run on the UI thread through Dispatcher.Invoke; Execute always returns true.
 */
using System;
using DPI.DeviceUI;
using SOLRELIO.UI;
using System.Windows;
using DPI.Windows;
using SOLRELIO.Common;

namespace MeterVerification
{
    public class ViewConfigChanges : OperationBase
    {
        /// <summary>
        /// Shown as it is; callers set it before calling Execute.
        /// </summary>
        public string ConfigChangeDetails;
        IWidgetController _Controller;

        public ViewConfigChanges(IWidgetController controller) : base(controller)
        {
            _Controller = controller;
        }

        public bool Execute()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
               delegate ()
               {
                   DPIMessageBox.Show(ConfigChangeDetails, _Controller.ResourceProvider.GetString("ConfigChangedTitle"), DPIMessageBoxButtons.OK,
                   MessageBoxImage.Information);
               }));
            return true;
        }
    }
}
