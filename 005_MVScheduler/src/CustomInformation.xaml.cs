/*
 * Shows a dialog for viewing and editing the customer details of a meter verification task. Each
 * constructor fills the text boxes from a customer info object: the task's own in one constructor,
 * the group task's in the other. When that object is null, the global settings are used instead.
 * Typing sets IsDirty through the TextChanged handler. Save copies all six boxes back into the
 * stored task, creating its info object if needed, while an unchanged form or Cancel just closes.
 * The location and application service fields are made visible only for the AutoReport format.
 */
using SOLRELIO.Common;
using SOLRELIO.DortaTro.WPFCore;
using DPI.Windows;
using DalraLor;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SnapOnApp = SOLRELIO.DortaTro.SnapOnApplication;

namespace MVScheduler
{
    public partial class CustomInformation : Window
    {
        /// <summary>
        /// Logic for Custom Information.
        /// </summary>
        /// <param name="mvTask"></param>

        bool IsDirty;

        /// <summary>
        /// Task whose customer info BtnOk_Click writes to. In the group constructor the boxes are
        /// filled from the group task, but saving still targets this task.
        /// </summary>
        private MeterVerificationTaskDefinition _MVTask;

        /// <summary>
        /// Holds SaveReportSettings.ReportType for ShowLocationAppService, which compares it
        /// against the AutoReport name.
        /// </summary>
        private string reportFormat = string.Empty;

        /// <summary>
        /// ShowLocationAppService runs only after InitializeComponent because it sets the
        /// visibility of named layout elements that the XAML creates.
        /// </summary>
        public CustomInformation(ref MeterVerificationTaskDefinition mvTask)
        {
            InitializeComponent();
            _MVTask = mvTask;
            ShowLocationAppService();
            // The task's own info takes priority, and the global settings are only a fallback. If
            // both are missing, every box keeps its XAML default.
            if (_MVTask.MeterVerificationCustomerInfo != null)
            {
                TxtOwnerName.Text = _MVTask.MeterVerificationCustomerInfo.InstrumentOwner;
                TxtCompany.Text = _MVTask.MeterVerificationCustomerInfo.CompanyName;
                TxtContact.Text = _MVTask.MeterVerificationCustomerInfo.ContactName;
                TxtTelephone.Text = _MVTask.MeterVerificationCustomerInfo.ContactNumber;
                TxtLocation.Text = _MVTask.MeterVerificationCustomerInfo.Location;
                TxtAppService.Text = _MVTask.MeterVerificationCustomerInfo.ApplicationService;
            }
            else
            {
                GlobalSettingsDefinition gSettings = Global.GetGlobalSettings();
                if (gSettings != null && gSettings.MeterVerificationCustomerInfo != null)
                {
                    TxtOwnerName.Text = gSettings.MeterVerificationCustomerInfo.InstrumentOwner;
                    TxtCompany.Text = gSettings.MeterVerificationCustomerInfo.CompanyName;
                    TxtContact.Text = gSettings.MeterVerificationCustomerInfo.ContactName;
                    TxtTelephone.Text = gSettings.MeterVerificationCustomerInfo.ContactNumber;
                    TxtLocation.Text = gSettings.MeterVerificationCustomerInfo.Location;
                    TxtAppService.Text = gSettings.MeterVerificationCustomerInfo.ApplicationService;
                    // IsDirty is cleared after the defaults are copied in, so pressing Save
                    // without typing anything closes without writing these global values into the
                    // task.
                    IsDirty = false;
                }
            }
            this.Icon = new BitmapImage(new Uri(@"pack://application:,,,/MVScheduler;component\Images\NewGalravioMvSchedulerIcon.ico"));
        }


        /// <summary>
        /// Binds ApplicationCommands.Help to this window's handlers and then localises the labels.
        /// The single-task constructor does not call ApplyLabels itself, so this is where its
        /// labels get their text.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Add the event handler for Help command.
            CommandBinding helpBinding = new CommandBinding(ApplicationCommands.Help);
            helpBinding.CanExecute += new CanExecuteRoutedEventHandler(CanHelpExecute);
            helpBinding.Executed += new ExecutedRoutedEventHandler(HelpExecuted);
            CommandBindings.Add(helpBinding);
            ApplyLabels();
        }

        private void CustomInformation_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void CanHelpExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Function to open help file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Language ID 1041 selects the _JP help file; any other ID uses the default file.
            string chmFileName = (Global.GetLangID() == 1041) ? "GALRAVIOMvScheduler_JP.chm" : "GALRAVIOMvScheduler.chm";
            string filename = SnapOnApp.GetAbsoultePath(@"\" + chmFileName);
            // Opens the help file at the customer information topic.
            System.Windows.Forms.Help.ShowHelp(null, filename, @"SpecifyingCustomerInformation.htm");
        }

        /// <summary>
        /// Window constructor for Group view
        /// </summary>
        /// <param name="mvGrpTask"></param>
        /// <param name="mvTask"></param>
        public CustomInformation(MeterVerificationGroupTaskDefinition mvGrpTask, ref MeterVerificationTaskDefinition mvTask)
        {
            // In the group variant, the group's customer info is preferred over the task's own, so
            // the form starts from the group's values.
            InitializeComponent();
            _MVTask = mvTask;
            ShowLocationAppService();
            if (mvGrpTask.MeterVerificationCustomerInfo != null)
            {
                TxtOwnerName.Text = mvGrpTask.MeterVerificationCustomerInfo.InstrumentOwner;
                TxtCompany.Text = mvGrpTask.MeterVerificationCustomerInfo.CompanyName;
                TxtContact.Text = mvGrpTask.MeterVerificationCustomerInfo.ContactName;
                TxtTelephone.Text = mvGrpTask.MeterVerificationCustomerInfo.ContactNumber;
                TxtLocation.Text = mvGrpTask.MeterVerificationCustomerInfo.Location;
                TxtAppService.Text = mvGrpTask.MeterVerificationCustomerInfo.ApplicationService;
            }
            else
            {
                GlobalSettingsDefinition gSettings = Global.GetGlobalSettings();
                if (gSettings != null && gSettings.MeterVerificationCustomerInfo != null)
                {
                    TxtOwnerName.Text = gSettings.MeterVerificationCustomerInfo.InstrumentOwner;
                    TxtCompany.Text = gSettings.MeterVerificationCustomerInfo.CompanyName;
                    TxtContact.Text = gSettings.MeterVerificationCustomerInfo.ContactName;
                    TxtTelephone.Text = gSettings.MeterVerificationCustomerInfo.ContactNumber;
                    TxtLocation.Text = gSettings.MeterVerificationCustomerInfo.Location;
                    TxtAppService.Text = gSettings.MeterVerificationCustomerInfo.ApplicationService;
                    IsDirty = false;
                }
            }
            // This constructor localises the labels immediately rather than leaving it to
            // Window_Loaded.
            ApplyLabels();
        }

        /// <summary>
        /// Apply Labels
        /// </summary>
        private void ApplyLabels()
        {
            //Localization
            CustomerInfoWindow.Title = Global.GetString("Customer_Info");
            tbInstrOwner.Text = Global.GetString("Instrument_Owner");
            tbCompany.Text = Global.GetString("Company_label");
            tbContactName.Text = Global.GetString("Contact_Name");
            tbTelephone.Text = Global.GetString("Telephone_label");
            tbLocation.Text = Global.GetString("location");
            tbAppService.Text = Global.GetString("application_service");
            // The OK button is captioned with the Save string because BtnOk_Click is what writes
            // the values back.
            btnOk.Content = Global.GetString("Save");
            btnCancel.Content = Global.GetString("res_Cancel");
        }

        /// <summary>
        /// Event for OK button for mapping the customer info.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // If nothing has been typed, the dialog closes without touching the task, so a null
            // customer info stays null.
            if(!IsDirty)
            {                
                this.Close();
                return;
            }

            if (_MVTask.MeterVerificationCustomerInfo == null)
            {
                // The info object is created only when there are edits to store.
                _MVTask.MeterVerificationCustomerInfo = new MeterVerificationCustomerInfo();
            }

            // All six fields are copied, including location and application service even when
            // their layouts are hidden, so those values are written back as they were loaded.
            _MVTask.MeterVerificationCustomerInfo.InstrumentOwner = TxtOwnerName.Text;
            _MVTask.MeterVerificationCustomerInfo.CompanyName = TxtCompany.Text;
            _MVTask.MeterVerificationCustomerInfo.ContactName = TxtContact.Text;
            _MVTask.MeterVerificationCustomerInfo.ContactNumber = TxtTelephone.Text;
            _MVTask.MeterVerificationCustomerInfo.Location = TxtLocation.Text;
            _MVTask.MeterVerificationCustomerInfo.ApplicationService = TxtAppService.Text;
            this.Close();
        }

        private void Control_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Marks the form as edited; BtnOk_Click checks this flag to decide whether to write
            // anything back.
            IsDirty = true;
        }

        /// <summary>
        /// Event for cancel button
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing, so _MVTask keeps its previous customer info.
            this.Close();
        }

        private void TxtOwnerName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The check runs before the character is inserted, so a box can reach 20 characters:
            // at 19 the next key is accepted, and at 20 it is rejected with a warning. Typing over
            // a selection when the box is full is rejected as well. The length is read from
            // sender, so the handler works for any text box it is attached to.
            if ((sender as System.Windows.Controls.TextBox).Text.Length >= 20)
            {
                // Marking the input handled stops the character from reaching the text box.
                e.Handled = true;
                DPIMessageBox.Show(Global.GetString("CharacterLimitTxtTwenty"), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Warning);
                return;
            }
        }
        private void ShowLocationAppService()
        {
            reportFormat = SaveReportSettings.ReportType;
            if (!string.IsNullOrEmpty(reportFormat))
            {
                // The fields are shown only when the report type equals the AutoReport enum name
                // exactly. Otherwise their visibility stays as declared in XAML.
                if (reportFormat == SOLRELIO.DortaTro.WPFCore.IFMReportFormatType.AutoReport.ToString())
                {
                    LocationLayout.Visibility = System.Windows.Visibility.Visible;
                    AppServiceLayout.Visibility = System.Windows.Visibility.Visible;
                }

            }

        }
    }
}
