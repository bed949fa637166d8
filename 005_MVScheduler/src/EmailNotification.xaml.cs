/*
 * Edits the SMTP account, recipient and notification-type settings stored on a meter verification
 * task through a WPF window, and can send a test message with them. A constructor fills the
 * controls from the task's own settings or, failing that, from the global settings. The text,
 * password and radio-button change handlers raise IsDirty. Save copies every control back into the
 * task object the caller passed, creating its settings object on first save, but only when IsDirty
 * is set; Cancel closes without writing. The test button validates the fields, sends one message
 * through SmtpClient and turns any failure into a localized message via a resource key.
 */
using SOLRELIO.DortaTro.WPFCore;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Net;
using DPI.Windows;
using SOLRELIO.Common;
using System.Net.Mail;
namespace MVScheduler
{
    /// <summary>
    /// Interaction logic for EmailNotification.xaml
    /// </summary>
    public partial class EmailNotification : Window
    {
        /// <summary>
        /// Maps the SMTP status codes the test send reports specially to resource keys, not to
        /// display text; codes missing from it fall back to the GeneralFailure key in
        /// BtnTestAccSettings_Click.
        /// </summary>
        Dictionary<SmtpStatusCode, string> SmtpErrorMessage = new Dictionary<SmtpStatusCode, string>();
        /// <summary>
        /// Set by the edit handlers; BtnOK_Click writes nothing back to the task while it is false.
        /// </summary>
        bool IsDirty;
        /// <summary>
        /// Shared with the caller: BtnOK_Click changes this object in place, so the caller sees
        /// saved settings without the window returning anything.
        /// </summary>
        MeterVerificationTaskDefinition _MVTask = null;
        string _MsgBoxTitle = null;
        /// <summary>
        /// Task settings take precedence, and global settings are shown only when the task has
        /// none; language labels and the Help binding are applied later, on Loaded.
        /// </summary>
        public EmailNotification(ref MeterVerificationTaskDefinition mvtask)
        {
            InitializeComponent();
            // Fills the map the catch block of the test send looks status codes up in.
            InitializeSMTErrorCodes();
            _MVTask = mvtask;
            _MsgBoxTitle = Global.GetString("EmailNotificationWinTitle");
            if (_MVTask.MeterVerificationEmailAccountInfo != null)
            {
                SetEmailSettings(_MVTask.MeterVerificationEmailAccountInfo);
            }
            else
            {
                GlobalSettingsDefinition GlobalSettings = Global.GetGlobalSettings();
                if (GlobalSettings != null && GlobalSettings.MeterVerificationEmailAccountInfo != null)
                {
                    SetEmailSettings(GlobalSettings.MeterVerificationEmailAccountInfo);
                    // Clears the flag after filling controls from the global defaults, so pressing
                    // Save without any edit leaves the task's own settings null rather than
                    // copying the defaults in.
                    IsDirty = false;
                }
            }
            Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MVScheduler;component\\Images\\NewGalravioMvSchedulerIcon.ico"));
            Loaded += new RoutedEventHandler(EmailNotification_Loaded);
        }
        private void InitializeSMTErrorCodes()
        {
            SmtpErrorMessage[SmtpStatusCode.MailboxBusy] = "MailboxBusy";
            SmtpErrorMessage[SmtpStatusCode.MailboxNameNotAllowed] = "MailboxNameNotAllowed";
            SmtpErrorMessage[SmtpStatusCode.MailboxUnavailable] = "MailboxUnavailable";
        }

        void EmailNotification_Loaded(object sender, RoutedEventArgs e)
        {
            // Binds the Help command at load time; CanHelpExecute always allows it, so help is
            // available whatever the form holds.
            CommandBinding cb = new CommandBinding(ApplicationCommands.Help);
            cb.CanExecute += new CanExecuteRoutedEventHandler(CanHelpExecute);
            cb.Executed += new ExecutedRoutedEventHandler(HelpExecuted);
            this.CommandBindings.Add(cb);
            ApplyLabels();
        }
        private void CanHelpExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // 1041 is the Windows locale ID for Japanese, which selects the Japanese help file;
            // any other language gets the default file.
            String ChmFile = Global.GetLangID() == 1041 ? "GALRAVIOMvScheduler_JP.chm" : "GALRAVIOMvScheduler.chm";

            // The backslash-prefixed name is resolved by GetAbsoultePath, and ShowHelp then opens
            // the email-notification topic inside that CHM.
            string filePath = SOLRELIO.DortaTro.SnapOnApplication.GetAbsoultePath(@"\" + ChmFile);
            System.Windows.Forms.Help.ShowHelp(null, filePath, "SpecifyingEmailNotificationParameters.htm");
        }

        /// <summary>
        /// Apply langauge specific labels
        /// </summary>
        void ApplyLabels()
        {
            // Runs from the Loaded handler, after InitializeComponent has created these controls,
            // and replaces their captions with localized strings.
            EmailNotificationWindow.Title = Global.GetString("EmailNotificationWinTitle");
            gbSendingAcc.Header = Global.GetString("SendingAccount");
            gpSMTPServer.Header = Global.GetString("SMTPServerGroup");
            tbAccName.Text = Global.GetString("AccountName");
            tbEmailAddress.Text = Global.GetString("EmailAddress");
            tbPwd.Text = Global.GetString("Password");
            tbOutgoingMailServer.Text = Global.GetString("OutgoingMailServer");
            tbPort.Text = Global.GetString("Port");
            tbDefaultText.Text = Global.GetString("DefaultSMTPPort");
            gbRecipients.Header = Global.GetString("Recipients");
            tbTo.Text = Global.GetString("To");
            tbCC.Text = Global.GetString("Cc");
            gbNotificationType.Header = Global.GetString("NotificationType");
            RbtnAllResult.Content = Global.GetString("AllResult");
            RbtnFailAbort.Content = Global.GetString("FailedAbortResult");
            btnTestAccSet.Content = Global.GetString("TestAccSetting");
            btnOk.Content = Global.GetString("Save");
            btnClose.Content = Global.GetString("res_Cancel");
            cbUseSSL.Content = Global.GetString("UseSSL");
            

        }
        /// <summary>
        /// Shows the group task's settings (or the global ones) but Save writes only into mvTask's
        /// settings, never into mvGrpTask.
        /// </summary>
        public EmailNotification(MeterVerificationGroupTaskDefinition mvGrpTask, ref MeterVerificationTaskDefinition mvTask)
        {
            InitializeComponent();
            _MVTask = mvTask;
            if (mvGrpTask.MeterVerificationEmailAccountInfo != null)
            {
                SetEmailSettings(mvGrpTask.MeterVerificationEmailAccountInfo);
            }
            else
            {
                GlobalSettingsDefinition GlobalSettings = Global.GetGlobalSettings();
                if (GlobalSettings != null && GlobalSettings.MeterVerificationEmailAccountInfo != null)
                {
                    SetEmailSettings(GlobalSettings.MeterVerificationEmailAccountInfo);
                    IsDirty = false;
                }
            }
            Loaded += new RoutedEventHandler(EmailNotification_Loaded);
        }

        /// <summary>
        /// SEtEMail
        /// </summary>
        void SetEmailSettings(MeterVerificationEmailAccountInfo emailAccountInfo)
        {
            // A null or empty stored value leaves the control as it is rather than clearing it.
            if (!string.IsNullOrEmpty(emailAccountInfo.AccountName))
            {
                TxtAccName.Text = emailAccountInfo.AccountName;
            }

            if (!string.IsNullOrEmpty(emailAccountInfo.EmailAddress))
            {
                TxtEmailAddress.Text = emailAccountInfo.EmailAddress;
            }

            if (!string.IsNullOrEmpty(emailAccountInfo.SMTPServerName))
            {
                TxtOutgngMailSvr.Text = emailAccountInfo.SMTPServerName;
            }

            if (!string.IsNullOrEmpty(emailAccountInfo.Password))
            {

                // Stored passwords are Base64 text; the control shows the decoded value, and
                // BtnOK_Click re-encodes it with Global.Base64Encode.
                TxtPassWrd.Password = Global.Base64Decode(emailAccountInfo.Password);
            }

            cbUseSSL.IsChecked = emailAccountInfo.UseSSL;
            // Port is copied unconditionally, so a stored 0 appears as the text "0".
            TxtPort.Text = Convert.ToString(emailAccountInfo.PortNumber);

            if (!string.IsNullOrEmpty(emailAccountInfo.ToList))
            {
                TxtTO.Text = emailAccountInfo.ToList;
            }
            if (!string.IsNullOrEmpty(emailAccountInfo.CcList))
            {
                TxtCC.Text = emailAccountInfo.CcList;
            }
            // NotificationType 0 checks the all-results button; any other value, e.g. 1 or 2,
            // checks the failed/abort button.
            bool result = (emailAccountInfo.NotificationType == 0) ? true : false;
            RbtnAllResult.IsChecked = result;
            RbtnFailAbort.IsChecked = !result;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Nothing edited: close without touching the task, so a task with no settings stays
            // null.
            if (!IsDirty)
            {
                Close();
                return;
            }

            if (_MVTask.MeterVerificationEmailAccountInfo == null)
            {
                // First save on a task with no settings creates the object the fields are copied
                // into.
                _MVTask.MeterVerificationEmailAccountInfo = new MeterVerificationEmailAccountInfo();
            }
            int PortNumber = 0;
            // TryParse leaves 0 when the text is empty or too large for Int32, e.g. "99999999999",
            // so 0 is saved as the port in those cases; typed input is limited to digits by
            // TxtPort_PreviewTextInput.
            Int32.TryParse(TxtPort.Text, out PortNumber);

            _MVTask.MeterVerificationEmailAccountInfo.PortNumber = PortNumber;
            _MVTask.MeterVerificationEmailAccountInfo.AccountName = TxtAccName.Text;
            _MVTask.MeterVerificationEmailAccountInfo.EmailAddress = TxtEmailAddress.Text;
            _MVTask.MeterVerificationEmailAccountInfo.SMTPServerName = TxtOutgngMailSvr.Text;
            _MVTask.MeterVerificationEmailAccountInfo.Password = Global.Base64Encode(TxtPassWrd.Password);
            _MVTask.MeterVerificationEmailAccountInfo.PortNumber = PortNumber;
            _MVTask.MeterVerificationEmailAccountInfo.ToList = TxtTO.Text;
            _MVTask.MeterVerificationEmailAccountInfo.CcList = TxtCC.Text;
            // Saved as 0 for all results and 1 otherwise, matching how SetEmailSettings reads it
            // back.
            _MVTask.MeterVerificationEmailAccountInfo.NotificationType = (RbtnAllResult.IsChecked == true) ? 0 : 1;
            _MVTask.MeterVerificationEmailAccountInfo.UseSSL = cbUseSSL.IsChecked.Value;
            Close();
        }

        /// <summary>
        /// Splits a semicolon separated address string into a list
        /// </summary>
        List<string> GetEmailAddressList(string emailaddres)
        {
            List<string> list = new List<string>();
            int last_pos = 0;
            int pos = 0;
            while ((pos = emailaddres.IndexOf(';', last_pos)) != -1)
            {
                list.Add(emailaddres.Substring(last_pos, pos - last_pos));
                last_pos = pos + 1;
            }
            if (last_pos == 0)
            {
                list.Add(emailaddres);
            }
            if (last_pos != 0)
            {
                list.Add(emailaddres.Substring(last_pos));
            }
            return list;
        }


        private void BtnTestAccSettings_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateControls())
            {
                return;
            }

            // Wait cursor during the blocking Send; the finally block restores the arrow on both
            // success and failure.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            int PortNumber = 0;
            // An out-of-range port, e.g. 70000 or the 0 left by a failed parse, makes the
            // SmtpClient.Port setter throw inside the try, which ends as the GeneralFailure
            // message.
            Int32.TryParse(TxtPort.Text, out PortNumber);
            string wpfreference = string.Empty;
            try
            {
                string subject = Global.ResourceProvider.GetString("MVEmailTestMessage");
                string msgbody = Global.ResourceProvider.GetString("MVEmailTestMessageBody");

                MailMessage myMessage = new MailMessage();
                myMessage.Subject = subject;
                myMessage.Body = msgbody;
                if (!string.IsNullOrEmpty(TxtTO.Text))
                {
                    // Addresses are split on ';' only and each piece goes to To.Add; a malformed
                    // address throws FormatException, which the catch reports as
                    // MailboxUnavailable.
                    string[] allTo = TxtTO.Text.Split(';');
                    foreach (string toAddresses in allTo)
                    {
                        myMessage.To.Add(toAddresses);
                    }
                }
                if (!string.IsNullOrEmpty(TxtCC.Text))
                {
                    string[] allCC = TxtCC.Text.Split(';');
                    foreach (string ccAddresses in allCC)
                    {
                        myMessage.CC.Add(ccAddresses);
                    }
                }

                // The sender address also serves as the login user name for the credentials below.
                myMessage.From =  new MailAddress(TxtEmailAddress.Text);
                SmtpClient SmtpServer = new SmtpClient();
                SmtpServer.Host = TxtOutgngMailSvr.Text;
                SmtpServer.Port = PortNumber;
                SmtpServer.UseDefaultCredentials = false;
                SmtpServer.Credentials = new NetworkCredential(TxtEmailAddress.Text, TxtPassWrd.Password);
                // Three minutes: TimeSpan(0, 3, 0) is 180,000 ms, the unit SmtpClient.Timeout
                // expects.
                SmtpServer.Timeout = Convert.ToInt32(new TimeSpan(0, 3, 0).TotalMilliseconds);
                SmtpServer.EnableSsl = cbUseSSL.IsChecked.Value;
                SmtpServer.Send(myMessage);
                DPIMessageBox.Show(Global.GetString("EmailSentSuccessfully"), Global.GetString("TestEmailTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Information);
            }
            catch (Exception connErr)
            {
                // Key resolution order: a mapped SMTP status code, then FormatException as
                // MailboxUnavailable, then GeneralFailure for anything else, e.g. an SmtpException
                // with a code outside the map.
                if (connErr is System.Net.Mail.SmtpException)
                {
                    System.Net.Mail.SmtpException smtpEx = connErr as System.Net.Mail.SmtpException;
                    if (SmtpErrorMessage.ContainsKey(smtpEx.StatusCode))
                    {
                        wpfreference = SmtpErrorMessage[smtpEx.StatusCode];
                    }

                }
                if (connErr is System.FormatException)
                {
                    wpfreference = "MailboxUnavailable";
                }
                if (string.IsNullOrEmpty(wpfreference))
                {
                    wpfreference = "GeneralFailure";
                }
                DPI.Log.Debug(string.Format("Email sending exception = {0}", connErr.Message, connErr));
                // The key chosen above is turned into display text only here, just before it is
                // shown.
                wpfreference = Global.GetString(wpfreference);
                DPIMessageBox.Show(wpfreference, Global.GetString("TestEmailTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Stops at the first empty field and shows one message for it; To and Cc are checked as a
        /// pair, so either one being filled is enough.
        /// </summary>
        bool ValidateControls()
        {
            if (string.IsNullOrEmpty(TxtAccName.Text))
            {
                DPI.Windows.DPIMessageBox.Show(Global.GetString("PleaseEnterAccName"), _MsgBoxTitle,
                        SOLRELIO.Common.DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return false;
            }

            if (string.IsNullOrEmpty(TxtEmailAddress.Text))
            {
                DPI.Windows.DPIMessageBox.Show(Global.GetString("PleaseEnterEmailAddress"), _MsgBoxTitle,
                        SOLRELIO.Common.DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return false;
            }

            if (string.IsNullOrEmpty(TxtOutgngMailSvr.Text))
            {
                DPI.Windows.DPIMessageBox.Show(Global.GetString("PleaseEnterOutgoingEmailserver"), _MsgBoxTitle,
                        SOLRELIO.Common.DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return false;
            }

            if (string.IsNullOrEmpty(TxtPassWrd.Password))
            {
                DPI.Windows.DPIMessageBox.Show(Global.GetString("PleaseEnterPassowrd"), _MsgBoxTitle,
                       SOLRELIO.Common.DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return false;
            }


            if (string.IsNullOrEmpty(TxtPort.Text))
            {
                DPI.Windows.DPIMessageBox.Show(Global.GetString("PleaseEnterPortNumber"), _MsgBoxTitle,
                        SOLRELIO.Common.DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return false;
            }

            if (string.IsNullOrEmpty(TxtTO.Text) && string.IsNullOrEmpty(TxtCC.Text))
            {
                DPI.Windows.DPIMessageBox.Show(Global.GetString("PleaseEnterToAddress"), _MsgBoxTitle,
                        SOLRELIO.Common.DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Any text change marks the form dirty, which is what lets BtnOK_Click save.
        /// </summary>
        private void editControlTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            IsDirty = true;
        }

        private void radioBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// Closes without saving, whatever IsDirty says.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void password_Changed(object sender, RoutedEventArgs e)
        {
            IsDirty = true;
        }

        private void TxtPort_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Matches any run of non-digits, so setting Handled rejects typed input such as "8a"
            // or "-" and only digits reach the port box.
            System.Text.RegularExpressions.Regex _regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regext Pattern to except only integers
            e.Handled = _regex.IsMatch(e.Text);
        }

        void OnPreviewExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Pasted text does not go through PreviewTextInput; marking Paste handled drops it,
            // keeping the port box digit-only where this handler is attached.
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void EmailNotificationWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
