/*
 * Wizard page for viewing a previous report, saving it through a SaveReport bound to the
 * ViewPreviousTestResults widget and the MVReport control. The SaveReport is created on the first
 * Enter and reused on later visits. It saves automatically when the report control signals it has
 * loaded, and again on Finish. Cancel, Finish and widget closing close the report and chart
 * controls, and Back clears the saved-path note.
 */
using System;
using DalraLor;
using DPI;
using SOLRELIO.Controls;
using SOLRELIO.UI;

namespace MeterVerification
{
    internal class PreviousTestReport : MethodPage
    {
        #region MethodPage Members
        private SaveReport _SaveReport = null;
        private StaticTextBlock txtprintNoteWithSavedPath;
        public override void Enter()
        {
            base.Enter();
            // Created only once, because each new SaveReport would subscribe another loaded
            // handler to the same control.
            if (_SaveReport == null)
            {
                _SaveReport = new SaveReport("ViewPreviousTestResults", "MVReport", Controller);
            }
            txtprintNoteWithSavedPath = (Controller.GetControl("PrintNoteWithSavedPath") as StaticTextBlock);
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

        public override void WidgetClosing()
        {
            CloseMVReport();
            base.WidgetClosing();
        }

        /// <summary>
        /// Saves before closing the controls, since Save reads data from the report control.
        /// </summary>
        public override void OnFinish()
        {
            _SaveReport.Save();
            CloseMVReport();
        }
        #endregion MethodPage Members
        #region privateMethods
        private void CloseMVReport()
        {
            try
            {
                IControl printReport = Controller.GetControl("MVReport");
                IControl graphImg = Controller.GetControl("MVGraphImg");
                if(printReport!=null)
                (printReport as MVReportControl).Close();
                if(graphImg!=null)
                (graphImg as MVChartControl).Close();
            }
            catch (Exception ex)
            {
                Log.Error("PreviousTestReport:CloseMVReport - Exception message - ", ex);
            }
        }
        #endregion
        /// <summary>
        /// Clears the note that SaveReport filled with the folder path, so this relies on Enter
        /// having looked up the text block.
        /// </summary>
        public override void OnBack()
        {
            txtprintNoteWithSavedPath.SetLabelText(string.Empty);
            this.Wizard.SetButtonState(MethodPageButtonState.Back);
        }


    }
}
