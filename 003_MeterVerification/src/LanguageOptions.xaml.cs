using System.Windows;
using DalraLor;
using SOLRELIO.Network;

namespace MeterVerification
{
    /// <summary>
    /// The Options dialog: report format (plain or with location/application) and what the
    /// report holds (tube stiffness graph, confidence intervals, customer and witness signature),
    /// kept in Settings.ini through DalraLor.ReportSettings. The pages lock parts of it once a
    /// run has started (SnapOnNote says so).
    /// </summary>
    public partial class LanguageOptions : Window
    {
        public LanguageOptions(IDevice device)
        {
            InitializeComponent();
            // An owned window stays in front of its owner and closes along with it.
            Owner = MeterVerificationWindowOwner.WindowOwner;
            Title = device.ResourceProvider.GetString("Options");
            SnapOnReportOptions.Header = device.ResourceProvider.GetString("ReportOptions");
            StandardReport.Content = device.ResourceProvider.GetString("StandardReport");
            LocationReport.Content = device.ResourceProvider.GetString("LocationReport");
            TubeStiffnessGraph.Content = device.ResourceProvider.GetString("TubeStiffnessGraph");
            TubeStiffnessConfidenceIntervals.Content = device.ResourceProvider.GetString("TubeStiffnessConfidenceIntervals");
            CustomerSignature.Content = device.ResourceProvider.GetString("CustomerSignature");
            WitnessSignature.Content = device.ResourceProvider.GetString("WitnessSignature");
            SnapOnNote.Text = device.ResourceProvider.GetString("OptionsNote");
            BtnOk.Content = device.ResourceProvider.GetString("res_Ok");
            BtnCancel.Content = device.ResourceProvider.GetString("res_Cancel");
        }

        /// <summary>
        /// Shows the stored settings.
        /// </summary>
        public void LoadSMVFormat()
        {
            // Any stored value other than the location id's number, such as "0", an empty value or
            // an unknown one, is shown as Standard.
            bool location = ReportSettings.ReportType == ((int)ReportType.HMIProcessLocationId).ToString();
            LocationReport.IsChecked = location;
            StandardReport.IsChecked = !location;
            TubeStiffnessGraph.IsChecked = ReportSettings.TubeStiffnessGraph;
            TubeStiffnessConfidenceIntervals.IsChecked = ReportSettings.TubeStiffnessConfidenceIntervals;
            CustomerSignature.IsChecked = ReportSettings.CustomerSignature;
            WitnessSignature.IsChecked = ReportSettings.WitnessSignature;
        }

        /// <summary>
        /// Only settings whose controls are enabled are written back. Settings the pages have
        /// locked keep their stored values.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (SnapOnReportOptions.IsEnabled)
                ReportSettings.ReportType = LocationReport.IsChecked == true ? ((int)ReportType.HMIProcessLocationId).ToString() : "0";
            if (TubeStiffnessGraph.IsEnabled)
                ReportSettings.TubeStiffnessGraph = TubeStiffnessGraph.IsChecked == true;
            if (TubeStiffnessConfidenceIntervals.IsEnabled)
                ReportSettings.TubeStiffnessConfidenceIntervals = TubeStiffnessConfidenceIntervals.IsChecked == true;
            if (CustomerSignature.IsEnabled)
                ReportSettings.CustomerSignature = CustomerSignature.IsChecked == true;
            if (WitnessSignature.IsEnabled)
                ReportSettings.WitnessSignature = WitnessSignature.IsChecked == true;
            // Setting DialogResult closes a dialog opened with ShowDialog and makes ShowDialog
            // return true.
            DialogResult = true;
        }
    }
}
