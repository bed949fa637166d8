/*
 * Shows a read-only dialog with the details of one AMS device. The constructor copies each
 * property of the supplied AMSDeviceInfo into its text box. It then chooses the device ID caption,
 * margins and value according to the protocol, and substitutes a localised placeholder when the
 * description is null. A Loaded handler subscribed at the end of the constructor registers the
 * Help command and localises the field captions.
 */
using SOLRELIO.DortaTro.WPFCore;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MVScheduler
{
    public partial class DeviceInformation : Window
    {
        /// <summary>
        /// Logic for Device Information.
        /// </summary>
        /// <param name="amsDeviceInfo"></param>
        public DeviceInformation(AMSDeviceInfo amsDeviceInfo)
        {
            InitializeComponent();

            // A null device info leaves every box at its XAML default, but the icon and the Loaded
            // handler are still set up.
            if (amsDeviceInfo != null)
            {
                //Bind the device information
                TxtAMSID.Text = amsDeviceInfo.AMSId;
                TxtAMSTag.Text = amsDeviceInfo.AMSTag;
                TxtPlantServer.Text = amsDeviceInfo.PlantServer;
                TxtManufacture.Text = amsDeviceInfo.Manufacturer;
                TxtDeviceType.Text = amsDeviceInfo.DevType;
                TxtDeviceRev.Text = amsDeviceInfo.DevRev;
                TxtProtocol.Text = amsDeviceInfo.Protocol;
                TxtStatus2.Text = amsDeviceInfo.Status2;
                TxtStatus.Text = amsDeviceInfo.Status;
                TxtSisDevice.Text = amsDeviceInfo.SISDevice;
                TxtMajorCategory.Text = amsDeviceInfo.MajorCategory;
                TxtMinorCategory.Text = amsDeviceInfo.MinorCategory;


                // The protocol is read back from TxtProtocol and compared case-insensitively, so
                // "FF" or "Hart" also match. Any other protocol leaves the device ID caption and
                // box as declared in XAML.
                if (String.Compare(TxtProtocol.Text, "ff", true) == 0)
                {
                    DeviceIDLabel.Text = Global.GetString("FFDeviceID");
                    // For FF the caption gets a bottom margin of 10, against 20 for HART; the ID
                    // box gets 20 in both cases.
                    DeviceIDLabel.Margin = new Thickness(0, 0, 0, 10);
                    TxtDeviceId.Margin = new Thickness(5, 0, 0, 20);
                    TxtDeviceId.Text = amsDeviceInfo.FFDeviceId;
                }
                else if (String.Compare(TxtProtocol.Text, "hart", true) == 0)
                {
                    DeviceIDLabel.Text = Global.GetString("HARTDeviceID");
                    DeviceIDLabel.Margin = new Thickness(0, 0, 0, 20);
                    TxtDeviceId.Margin = new Thickness(5, 0, 0, 20);
                    TxtDeviceId.Text = amsDeviceInfo.HartDeviceId;
                }

                // Only null triggers the placeholder; an empty description is shown as an empty
                // box.
                if (amsDeviceInfo.DeviceDescription != null)
                {
                    TxtDeviceDes.Text = amsDeviceInfo.DeviceDescription;
                }
                else
                {
                    TxtDeviceDes.Text = Global.GetString("NotConfigured");
                }
            }
            this.Icon = new BitmapImage(new Uri(@"pack://application:,,,/MVScheduler;component\Images\NewGalravioMvSchedulerIcon.ico"));
            // The help binding and the caption localisation wait for Loaded, so the captions keep
            // their XAML text until then.
            this.Loaded += DeviceInformation_Loaded;

        }

        /// <summary>
        /// Device info window load event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceInformation_Loaded(object sender, RoutedEventArgs e)
        {
            // Add the event handler for Help command.
            CommandBinding helpBinding = new CommandBinding(ApplicationCommands.Help);
            helpBinding.CanExecute += new CanExecuteRoutedEventHandler(CanHelpExecute);
            helpBinding.Executed += new ExecutedRoutedEventHandler(HelpExecuted);
            CommandBindings.Add(helpBinding);
            ApplyLabel();
        }

        /// <summary>
        /// Event handler for CanExecute of the HelpCommand
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">Event argument</param>
        private void CanHelpExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Returning false keeps the Help command disabled in this dialog, so HelpExecuted is
            // not reached through this binding even though it is registered.
            e.CanExecute = false;
        }

        /// <summary>
        /// Event handler for Execute of the HelpCommand.
        /// This launches the help.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">Event arguments</param>
        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Uses the same help-file choice as the customer dialog: language ID 1041 picks the
            // _JP file.
            string chmFileName = (Global.GetLangID() == 1041) ? "GALRAVIOMvScheduler_JP.chm" : "GALRAVIOMvScheduler.chm";
            string filename = SOLRELIO.DortaTro.SnapOnApplication.GetAbsoultePath(@"\" + chmFileName);
            // Opens the help file at the device information topic.
            System.Windows.Forms.Help.ShowHelp(null, filename, @"DeviceInformationDialog.htm");
        }

        /// <summary>
        /// Apply labels
        /// </summary>
        private void ApplyLabel()
        {
            //Localization
            tbAMSTag.Text = Global.GetString("AMSTag");
            // Only the fixed captions are set here; the device ID caption is set in the
            // constructor according to the protocol.
            tbAMSID.Text = Global.GetString("AMSID");
            tbPlantServer.Text = Global.GetString("PlantServer");
            tbManufacturer.Text = Global.GetString("Manufacturer");
            tbDeviceType.Text = Global.GetString("DeviceType");
            tbDevRev.Text = Global.GetString("DevRev");
            tbProtocol.Text = Global.GetString("Protocol");
            tbStatus2.Text = Global.GetString("Status2");
            tbStatus.Text = Global.GetString("Status");
            tbSisDevice.Text = Global.GetString("SisDevice");
            tbMajorCategory.Text = Global.GetString("MajorCategory");
            tbMinorCategory.Text = Global.GetString("MinorCategory");
            tbDD.Text = Global.GetString("DeviceDescription");
            btnClose.Content = Global.GetString("Close");
        }

        /// <summary>
        /// Close the dialog
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing anything back, since this dialog only displays data.
            this.Close();
        }
    }
}
