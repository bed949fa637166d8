/*
 * Shows ZeroChangeDetails in an information dialog titled with the ZeroChangedTitle resource, run
 * on the UI thread through Dispatcher.Invoke; Execute always returns true.
 */
using System;
using DPI.DeviceUI;
using SOLRELIO.UI;
using System.Windows;
using DPI.Windows;
using SOLRELIO.Common;

namespace MeterVerification
{
    public class ViewZeroChanges : OperationBase
    {
        #region Public Fields
        /// <summary>
        /// Shown unchanged; it must be set before Execute is called for the dialog to have any
        /// content.
        /// </summary>
        public string ZeroChangeDetails;
        #endregion
        IWidgetController _Controller;
        public ViewZeroChanges(IWidgetController controller) : base(controller)
        {
            _Controller = controller;
        }

        public bool Execute()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
              delegate ()
              {
                  DPIMessageBox.Show(ZeroChangeDetails, _Controller.ResourceProvider.GetString("ZeroChangedTitle"), DPIMessageBoxButtons.OK,
                  MessageBoxImage.Information);
              }));
            return true;
        }
    }
}
