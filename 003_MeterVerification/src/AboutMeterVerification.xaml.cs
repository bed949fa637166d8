using System;
using System.Windows;
using System.Windows.Media.Imaging;
using SOLRELIO.Network;

namespace MeterVerification
{
    /// <summary>
    /// The About box: version, build and copyright texts from the device's language file; the
    /// title names Smart Meter Verification when the device verifies online.
    /// </summary>
    public partial class AboutMeterVerification : Window
    {
        public AboutMeterVerification(IDevice device)
        {
            InitializeComponent();
            BitmapImage icon = new BitmapImage(new Uri("pack://application:,,,/MeterVerification;component/AppData/Images/NewGalravioMeterVerificationIcon.ico"));
            Image.Source = icon;
            Icon = icon;
            Title = device.ResourceProvider.GetString(device.IsFeatureEnabled("IsOnlineMV") ? "MVSmartAboutWindowTitle" : "MVAboutWindowTitle");
            lblVersion.Content = device.ResourceProvider.GetString("MVSnapOnVersion");
            TxtBuild.Text = device.ResourceProvider.GetString("BuildNumberRevUpdate");
            TxtCopyRight.Text = device.ResourceProvider.GetString("CopyRight");
            TxtRightsReserved.Text = device.ResourceProvider.GetString("AllRightsReserved");
            BtnOk.Content = device.ResourceProvider.GetString("res_Ok");
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
