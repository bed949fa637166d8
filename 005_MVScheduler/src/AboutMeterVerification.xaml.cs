/*
 * The About window loads one embedded icon as both its image and its window icon, and fills its
 * label texts from localized strings once it has loaded; the OK button closes it.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace MVScheduler
{
    /// <summary> class to manage AboutMeterVerification WIndow </summary>
    /// <seealso cref="System.Windows.Window" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    public partial class AboutMeterVerification : Window
    {
        #region Public Constructors

        public AboutMeterVerification()
        {
            InitializeComponent();
            // The pack URI names a resource compiled into the MVScheduler assembly, not a file on
            // disk.
            Image.Source = new BitmapImage(new System.Uri("pack://application:,,,/MVScheduler;component\\Images\\NewGalravioMvSchedulerIcon.ico"));
            Icon = new BitmapImage(new System.Uri("pack://application:,,,/MVScheduler;component\\Images\\NewGalravioMvSchedulerIcon.ico")); ;
            Loaded += AboutMeterVerification_Loaded;
        }

        #endregion Public Constructors

        #region Private Methods

        private void AboutMeterVerification_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyLabels();
        }

        private void ApplyLabels()
        {
            // Every text here comes from Global.GetString by key, so the displayed wording is set
            // by the string resources rather than the XAML.
            AboutWindow.Title = Global.GetString("AboutWindowTitle");
            lblMVSchedulerVer.Content = Global.GetString("MVSVersion");
            TxtBuild.Text = Global.GetString("BuildNumberRevUpdate");
            TxtCopyRight.Text = Global.GetString("CopyRight");
            TxtRightsReserved.Text = Global.GetString("AllRightsReserved");
            BtnOk.Content = Global.GetString("res_Ok");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion Private Methods
    }
}
