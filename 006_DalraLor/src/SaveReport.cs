using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DPI.Localization;
using DPI.Windows;
using SOLRELIO.Common;

namespace DalraLor
{
    /// <summary>
    /// The scheduler's "save report" window: where the scheduled runs' reports go — a local folder,
    /// a network share (domain, user, password) and/or an FTP server — kept in
    /// SaveReportSettings.ini ([General] LocalPath/NetworkDrivePath/FTP = True|False, [LocalPath],
    /// [NetworkDrivePath], [FTPPath]; passwords Base64). Apply raises PropertyChanged("OnApply")
    /// when the window was opened to test the destinations: the owner then tests each enabled one,
    /// sets TestingStatus and adds to ExceptionMessage; the settings are saved and the window
    /// closes when TestingStatus is true, else the messages are shown.
    /// </summary>
    public class SaveReport : Window, INotifyPropertyChanged
    {
        private readonly IResourceProvider _ResourceProvider;
        /// <summary>
        /// Fixed at construction: true makes Apply raise "OnApply" before saving, false saves at
        /// once.
        /// </summary>
        private readonly bool _TestDestinations;

        private readonly CheckBox _ToFolder = new CheckBox();
        private readonly TextBox _FolderPath = new TextBox();
        private readonly CheckBox _ToNetwork = new CheckBox();
        private readonly TextBox _NetworkPath = new TextBox();
        private readonly TextBox _NetworkDomain = new TextBox();
        private readonly TextBox _NetworkUser = new TextBox();
        private readonly PasswordBox _NetworkPassword = new PasswordBox();
        private readonly CheckBox _ToFTP = new CheckBox();
        private readonly TextBox _FTPHost = new TextBox();
        private readonly TextBox _FTPPort = new TextBox();
        private readonly TextBox _FTPPath = new TextBox();
        private readonly TextBox _FTPUser = new TextBox();
        private readonly PasswordBox _FTPPassword = new PasswordBox();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="testDestinations">true: Apply lets the owner test the destinations first
        /// ("OnApply"); false: Apply saves at once.</param>
        public SaveReport(IResourceProvider resourceProvider, bool testDestinations)
        {
            _ResourceProvider = resourceProvider;
            _TestDestinations = testDestinations;
            // Both start as "no failures", so reading them before the first Apply reports success.
            ExceptionMessage = new List<string>();
            TestingStatus = true;
            Width = 460;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Layout first: Section attaches the Checked handlers, so when LoadSettings checks a
            // box its fields become enabled.
            BuildLayout();
            LoadSettings();
        }

        /// <summary>Result of the owner's destination test (OnApply).</summary>
        public bool TestingStatus { get; set; }

        /// <summary>Messages of failed destination tests (OnApply).</summary>
        public List<string> ExceptionMessage { get; private set; }

        public bool IsSaveReportToFolder()
        {
            return _ToFolder.IsChecked == true;
        }

        public bool IsSaveReportToNetwork()
        {
            return _ToNetwork.IsChecked == true;
        }

        public bool IsSaveReportToFTP()
        {
            return _ToFTP.IsChecked == true;
        }

        public string SaveReportToFolderPath()
        {
            return _FolderPath.Text.Trim();
        }

        public string SaveReportToNetworkPath()
        {
            return _NetworkPath.Text.Trim();
        }

        public string NetworkDomainName()
        {
            return _NetworkDomain.Text.Trim();
        }

        public string DomainUserName()
        {
            return _NetworkUser.Text.Trim();
        }

        /// <summary>
        /// Returned as typed; only the text fields are trimmed.
        /// </summary>
        public string DomainPassword()
        {
            return _NetworkPassword.Password;
        }

        /// <summary>FilePath, Host, Port, UserName, Password.</summary>
        public Dictionary<string, string> GetFTPSettings()
        {
            return new Dictionary<string, string>
            {
                { "FilePath", _FTPPath.Text.Trim() },
                { "Host", _FTPHost.Text.Trim() },
                { "Port", _FTPPort.Text.Trim() },
                { "UserName", _FTPUser.Text.Trim() },
                { "Password", _FTPPassword.Password }
            };
        }

        /// <summary>
        /// Writes the stored run of <paramref name="amsTag"/> at <paramref name="runTime"/> to
        /// <paramref name="destinationPath"/> as CSV (MVReportDocument), labelled in this window's language.
        /// </summary>
        public void ExportSMVDataToCSVFile(string destinationPath, DateTime runTime, string amsTag,
            MeterVerificationContext meterVerificationContext, FDADeviceConfiguration fdaDeviceConfiguration)
        {
            MVReportDocument.WriteCsv(destinationPath, runTime, amsTag, meterVerificationContext, _ResourceProvider);
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Reset on every Apply so a previous test's failures do not carry over; handlers only
            // need to set false and add messages.
            ExceptionMessage.Clear();
            TestingStatus = true;
            // PropertyChanged handlers run synchronously, so their TestingStatus and messages are
            // in place for the check below. Without testing, TestingStatus stays true.
            if (_TestDestinations)
                OnPropertyChanged("OnApply");

            // One message per line; nothing is saved and the window stays open for corrections.
            if (!TestingStatus)
            {
                DPIMessageBox.Show(string.Join(Environment.NewLine, ExceptionMessage), Title);
                return;
            }
            SaveSettings();
            // Setting DialogResult closes a window opened with ShowDialog.
            DialogResult = true;
        }

        private void LoadSettings()
        {
            _ToFolder.IsChecked = IsTrue(SaveReportSettings.LocalPath);
            _FolderPath.Text = SaveReportSettings.LocalDrivePath;
            _ToNetwork.IsChecked = IsTrue(SaveReportSettings.NetworkDrivePath);
            _NetworkPath.Text = SaveReportSettings.NetworkPath;
            _NetworkDomain.Text = SaveReportSettings.NetworkDomainName;
            _NetworkUser.Text = SaveReportSettings.NetworkUserName;
            _NetworkPassword.Password = SaveReportSettings.NetworkPassword;
            _ToFTP.IsChecked = IsTrue(SaveReportSettings.FTP);
            _FTPHost.Text = SaveReportSettings.FTPServerAddress;
            _FTPPort.Text = SaveReportSettings.FTPPort;
            _FTPPath.Text = SaveReportSettings.FTPFilePath;
            _FTPUser.Text = SaveReportSettings.FTPUserName;
            _FTPPassword.Password = SaveReportSettings.FTPPassword;
        }

        private void SaveSettings()
        {
            // bool.ToString writes "True" or "False", which IsTrue reads back.
            SaveReportSettings.LocalPath = IsSaveReportToFolder().ToString();
            SaveReportSettings.LocalDrivePath = SaveReportToFolderPath();
            SaveReportSettings.NetworkDrivePath = IsSaveReportToNetwork().ToString();
            SaveReportSettings.NetworkPath = SaveReportToNetworkPath();
            SaveReportSettings.NetworkDomainName = NetworkDomainName();
            SaveReportSettings.NetworkUserName = DomainUserName();
            SaveReportSettings.NetworkPassword = DomainPassword();
            SaveReportSettings.FTP = IsSaveReportToFTP().ToString();
            Dictionary<string, string> ftp = GetFTPSettings();
            SaveReportSettings.FTPServerAddress = ftp["Host"];
            SaveReportSettings.FTPPort = ftp["Port"];
            SaveReportSettings.FTPFilePath = ftp["FilePath"];
            SaveReportSettings.FTPUserName = ftp["UserName"];
            SaveReportSettings.FTPPassword = ftp["Password"];
        }

        /// <summary>
        /// A case-insensitive "true" gives true; null, "False" or any other text gives false, so a
        /// missing or damaged entry leaves the destination off.
        /// </summary>
        private static bool IsTrue(string value)
        {
            bool result;
            return bool.TryParse(value, out result) && result;
        }

        private void BuildLayout()
        {
            StackPanel root = new StackPanel { Margin = new Thickness(10) };

            root.Children.Add(Section(_ToFolder, "SaveReportToFolder",
                Field("Path", _FolderPath, BrowseButton())));
            root.Children.Add(Section(_ToNetwork, "SaveReportToNetwork",
                Field("Path", _NetworkPath, null), Field("DomainName", _NetworkDomain, null),
                Field("UserName", _NetworkUser, null), Field("Password", _NetworkPassword, null)));
            root.Children.Add(Section(_ToFTP, "SaveReportOnFTP",
                Field("Host", _FTPHost, null), Field("Port", _FTPPort, null), Field("Path", _FTPPath, null),
                Field("UserName", _FTPUser, null), Field("Password", _FTPPassword, null)));

            // IsDefault makes Enter run Apply; IsCancel makes Escape or Cancel close the window
            // with DialogResult false.
            Button apply = new Button { Content = GetString("Apply"), MinWidth = 80, Margin = new Thickness(4), IsDefault = true };
            apply.Click += Apply_Click;
            Button cancel = new Button { Content = GetString("Cancel"), MinWidth = 80, Margin = new Thickness(4), IsCancel = true };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(apply);
            buttons.Children.Add(cancel);
            root.Children.Add(buttons);
            Content = root;
        }

        /// <summary>
        /// The checkbox is the group header and switches its fields: they are enabled only while it
        /// is checked.
        /// </summary>
        private GroupBox Section(CheckBox enabled, string key, params FrameworkElement[] fields)
        {
            enabled.Content = GetString(key);
            StackPanel panel = new StackPanel();
            foreach (FrameworkElement field in fields)
            {
                panel.Children.Add(field);
                // At build time the boxes are still unchecked, so the fields start disabled until
                // LoadSettings checks them.
                field.IsEnabled = enabled.IsChecked == true;
            }
            // One handler serves Checked and Unchecked; any state but checked disables the fields.
            RoutedEventHandler toggle = (sender, e) =>
            {
                foreach (FrameworkElement field in fields)
                    field.IsEnabled = enabled.IsChecked == true;
            };
            enabled.Checked += toggle;
            enabled.Unchecked += toggle;
            return new GroupBox { Header = enabled, Content = panel, Margin = new Thickness(0, 0, 0, 8) };
        }

        private FrameworkElement Field(string key, Control input, Button button)
        {
            Grid row = new Grid { Margin = new Thickness(2) };
            // The label gets 110 units, the input takes the rest, the optional button its own
            // width.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            TextBlock label = new TextBlock { Text = GetString(key), VerticalAlignment = VerticalAlignment.Center };
            // The label stays in column 0, the default.
            Grid.SetColumn(input, 1);
            row.Children.Add(label);
            row.Children.Add(input);
            if (button != null)
            {
                Grid.SetColumn(button, 2);
                row.Children.Add(button);
            }
            return row;
        }

        private Button BrowseButton()
        {
            Button browse = new Button { Content = "...", MinWidth = 30, Margin = new Thickness(4, 0, 0, 0) };
            browse.Click += (sender, e) =>
            {
                using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // The browser opens at the current path; Cancel leaves the text unchanged.
                    dialog.SelectedPath = _FolderPath.Text;
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        _FolderPath.Text = dialog.SelectedPath;
                }
            };
            return browse;
        }

        private string GetString(string key)
        {
            string text = _ResourceProvider != null ? _ResourceProvider.GetString(key) : null;
            return string.IsNullOrEmpty(text) ? key : text;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
