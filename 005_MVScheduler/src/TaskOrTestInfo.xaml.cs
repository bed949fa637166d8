/*
 * A WPF dialog that edits the test name, note and automatic-report flag of a meter verification
 * task. Either constructor prefills the fields, from the task's own test info or from a group
 * task's test info, and checks the report option when no info exists. Text and checkbox handlers
 * set a dirty flag. Save copies the fields into the task's test info, creating it if absent, but
 * only once that flag is set, then closes. On load, the dialog binds the Help command to a
 * language-specific help file and applies localized labels.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using SOLRELIO.DortaTro.WPFCore;
using DPI.Windows;

namespace MVScheduler
{
    /// <summary>
    /// Interaction logic for TaskOrTestInfo.xaml
    /// </summary>
    public partial class TaskOrTestInfo : Window
    {
        /// <summary>
        /// Set by any text or checkbox change; BtnOK_Click leaves the task untouched while this
        /// stays false.
        /// </summary>
        bool IsDirty;
        /// <summary>
        /// The task that Save writes into; with the group constructor the fields come from the
        /// group task, yet edits are still stored here.
        /// </summary>
        MeterVerificationTaskDefinition _MVTask = null;
        public TaskOrTestInfo(ref MeterVerificationTaskDefinition mvTask)
        {
            InitializeComponent();
            _MVTask = mvTask;
            if (_MVTask.MeterVerificationTestInfo != null)
            {
                TxtTestName.Text = _MVTask.MeterVerificationTestInfo.TestName;
                TxtNote.Text = _MVTask.MeterVerificationTestInfo.TestNote;
                GenerateReportRadioBtn.IsChecked = _MVTask.MeterVerificationTestInfo.GenerateReport;


            }
            else {
                GenerateReportRadioBtn.IsChecked = true;
            }
         
                this.Icon = new BitmapImage(new Uri("pack://application:,,,/MVScheduler;component\\Images\\NewGalravioMvSchedulerIcon.ico"));


            // The first constructor applies labels only through this handler, so they appear once
            // the window loads.
            this.Loaded += TaskOrTestInfo_Loaded;
        }

        void TaskOrTestInfo_Loaded(object sender, RoutedEventArgs e)
        {
            // The binding is added on load, so Help is routed to HelpExecuted from this window.
            CommandBinding helpBinding = new CommandBinding(ApplicationCommands.Help);
            helpBinding.CanExecute += CanHelpExecute;
            helpBinding.Executed += HelpExecuted;
            CommandBindings.Add(helpBinding);

            ApplyLabels();
        }

        void CanHelpExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Language ID 1041 selects the _JP help file; any other ID uses the default one.
            string fileName = Global.GetLangID() == 1041 ? "GALRAVIOMvScheduler_JP.chm" : "GALRAVIOMvScheduler.chm";

            string helpFile = SnapOnApplication.GetAbsoultePath("\\" + fileName);

            // Opens the compiled help file at the topic for this dialog.
            System.Windows.Forms.Help.ShowHelp(null, helpFile, "SpecifyingTaskTestInfo.htm");
        }



        public TaskOrTestInfo(MeterVerificationGroupTaskDefinition mvGrpTask, ref MeterVerificationTaskDefinition mvTask)
        {
            InitializeComponent();
            _MVTask = mvTask;
            if (mvGrpTask.MeterVerificationTestInfo != null)
            {
                TxtTestName.Text = mvGrpTask.MeterVerificationTestInfo.TestName;
                TxtNote.Text = mvGrpTask.MeterVerificationTestInfo.TestNote;
                GenerateReportRadioBtn.IsChecked = mvGrpTask.MeterVerificationTestInfo.GenerateReport;

            }
            else {
                GenerateReportRadioBtn.IsChecked = true;
            }

            // Labels are set here and then again by TaskOrTestInfo_Loaded.
            ApplyLabels();

            this.Loaded += TaskOrTestInfo_Loaded;
        }

        void ApplyLabels()
        {
            TestInformationWindow.Title = Global.GetString("TaskOrTestInformation");
            tbTestName.Text = Global.GetString("TaskOrTestName");
            tbNote.Text = Global.GetString("Note");
            gbReportGeneration.Header = Global.GetString("ReportGeneration");
            GenerateReportRadioBtn.Content = Global.GetString("GenerateReportAutomatically");
            btnOk.Content = Global.GetString("Save");
            btnCancel.Content = Global.GetString("res_Cancel");
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // An unchanged dialog closes without creating an empty test info object on the task.
            if (!IsDirty)
            {
                Close();
                return;
            }

            if (_MVTask.MeterVerificationTestInfo == null)
            {
                // A task with no test info gets a new object, so the assignments below have a
                // target.
                _MVTask.MeterVerificationTestInfo = new MeterVerificationTestInfo();
            }

            _MVTask.MeterVerificationTestInfo.TestName = TxtTestName.Text;
            _MVTask.MeterVerificationTestInfo.TestNote = TxtNote.Text;
            _MVTask.MeterVerificationTestInfo.GenerateReport = GenerateReportRadioBtn.IsChecked.Value;

            Close();
        }

        private void exitControl_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            IsDirty = true;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            IsDirty = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TxtOwnerName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var tbTextBox = sender as System.Windows.Controls.TextBox;
            // With MaxLength 50 and 50 characters already typed, the warning shows the localized
            // limit text filled with 50.
            if ((tbTextBox.Text.Length) >= tbTextBox.MaxLength)
            {
                DPIMessageBox.Show(string.Format(Global.GetString("CharacterLimitTxt"), tbTextBox.MaxLength), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Warning);
                return;
            }
        }
    }
}
