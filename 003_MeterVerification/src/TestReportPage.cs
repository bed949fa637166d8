/*
 * Wizard page that shows the report of the run just finished and saves it through a SaveReport
 * bound to the MeterWidgetVerification widget and the MVReport control. The SaveReport is created
 * on the first Enter, and its control-loaded handler saves automatically. ReEnter saves again on
 * every return to the page. Cancel, Finish and widget closing close the report and chart controls,
 * and Finish also switches to the wait cursor.
 */
using System.Windows.Input;
using DalraLor;
using System;
using DPI;
using SOLRELIO.Controls;
using DPI.Localization;
using SOLRELIO.UI;


namespace MeterVerification
{
    internal class TestReportPage : MethodPage
    {
        #region MethodPage Members
        private SaveReport _SaveReport = null;

        public override void Enter()
        {
            base.Enter();

            // Created only once, so re-entering does not add a second loaded handler to the report
            // control.
            if (_SaveReport == null)
            {
                _SaveReport = new SaveReport("MeterWidgetVerification", "MVReport", Controller);
            }
        }

        public override void ReEnter()
        {
            base.ReEnter();
            // Depends on Enter having created _SaveReport. Saving again writes a new set of files
            // from the report as it currently stands.
            _SaveReport.Save();
        }

        public override void OnNext(LoadNextCallback callback)
        {
            var bindableItemCollection = (Controller as WidgetController).BindableItemCollection;
            
            callback.Invoke();
        }

        public override void OnCancel()
        {
            CloseMVReport();
            base.OnCancel();
        }

        public override void OnFinish()
        {
            // The wait cursor is set before the controls close, so it shows while they shut down.
            Mouse.OverrideCursor = Cursors.Wait;
            CloseMVReport();
        }
        #endregion MethodPage Members

        #region WidgetBase Members

        public override void WidgetClosing()
        {
            CloseMVReport();
            base.WidgetClosing();
        }
        #endregion WidgetBase Members

        private void CloseMVReport()
        {
            try
            {
                IControl printReport = Controller.GetControl("MVReport");
                IControl graphImg = Controller.GetControl("MVGraphImg");
                if (printReport != null)
                    (printReport as MVReportControl).Close();
                if (graphImg != null)
                    (graphImg as MVChartControl).Close();
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in TestReportPage:CloseMVReport ", ex);
            }
        }

        /// <summary>
        /// After the base handling, Next is selected again as this page's button state.
        /// </summary>
        public override void OnBack()
        {
            base.OnBack();
            this.Wizard.SetButtonState(MethodPageButtonState.Next);
        }
    }
}
