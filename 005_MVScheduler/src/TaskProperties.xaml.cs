/*
 * Dialog that shows a meter verification task's properties, fills its labels from localized
 * strings once loaded and shows the local time zone. On close it writes an edited transmitter tag
 * back into the task. A text-changed handler sets a flag that the close handler checks before
 * copying the tag. The parameterless constructor leaves the task reference unset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SOLRELIO.DortaTro.WPFCore;

namespace MVScheduler
{
    /// <summary>
    /// Interaction logic for TaskProperties.xaml
    /// </summary>
    public partial class TaskProperties : Window
    {
        /// <summary>
        /// Set by any text change routed to Control_TextChanged and never cleared. After one edit,
        /// closing copies the tag even if the original text was typed back.
        /// </summary>
        bool _IsTransmitterTagModified;

        MeterVerificationTaskDefinition _MVTask;

        /// <summary>
        /// overloaded constructor for taskproperties window
        /// </summary>
        /// <param name="mvtask">MeterVerificationTask object</param>
        public TaskProperties(ref MeterVerificationTaskDefinition mvtask)
        {
            InitializeComponent();
            // Keeps a reference to the caller's object, so the tag written in the close handler is
            // visible through the variable the caller passed.
            _MVTask = mvtask;
            TxtTimeZone.Text = GetCurrentTimeZoneInfo();
            this.Icon = new BitmapImage(new Uri(@"pack://application:,,,/MVScheduler;component\Images\NewGalravioMvSchedulerIcon.ico"));
            this.Loaded += TaskProperties_Loaded;
        }

       
        public TaskProperties()
        {
            InitializeComponent();
            TxtTimeZone.Text = GetCurrentTimeZoneInfo();
            this.Icon = new BitmapImage(new Uri(@"pack://application:,,,/MVScheduler;component\Images\NewGalravioMvSchedulerIcon.ico"));
            this.Loaded += TaskProperties_Loaded;
        }

        /// <summary>
        /// applies the labels once the taskproerties window is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TaskProperties_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyLabels();
        }

        /// <summary>
        /// Applies the label to the UI
        /// </summary>
        private void ApplyLabels()
        {
            TaskPropertiesWindow.Title = Global.GetString("TaskProperties");
            GrpSheduleProperties.Header = Global.GetString("DeviceInfo") ;
            tbAMSTag.Text= Global.GetString("AMSTag") ;
            tbManufacturer.Text= Global.GetString("Manufacturer");
            tbDeviceType.Text= Global.GetString("DeviceType");
            tbDevRev.Text= Global.GetString("DevRev");
            LblTransmiterTag.Text= Global.GetString("TransmitterTag") ;
            GrpTestInformation.Header= Global.GetString("TestInformation");
            tbTestName.Text= Global.GetString("Test_Name");
            tbNote.Text= Global.GetString("Note");
            tbOutputBehavior.Text= Global.GetString("OutputBehavior");
            GrpScheduleProperties.Header= Global.GetString("ScheduleProperties") ;
            NxtSchedldTime.Text= Global.GetString("NxtScheduledTest");
            tbTimeZone.Text= Global.GetString("TimeZone") ;
            btnClose.Content= Global.GetString("Close");

        }


        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // The tag is written back only after a text change and when the box is not exactly one
            // space. An empty box passes this test and writes an empty string.
            if (_IsTransmitterTagModified && (TxtTransmitterTag.Text !=" ") )
            {
                _MVTask.FFDeviceTag = TxtTransmitterTag.Text;
            }
            this.Close();
        }

        private string GetCurrentTimeZoneInfo()
        {
            System.TimeZone localZone = System.TimeZone.CurrentTimeZone;

            try
            {
                // The zone's standard name is used as the lookup id. When no id matches, only
                // TimeZoneNotFoundException is caught and an empty string is shown; other
                // exceptions leave the method.
                TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById(localZone.StandardName);
                return tzi.DisplayName;
            }
            catch (TimeZoneNotFoundException)
            {
                //we don't care, in this case return empty string
            }

            return string.Empty;
        }

        private void Control_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any control wired to this handler sets the flag, so it records any text edit, not
            // only edits to the transmitter tag.
            _IsTransmitterTagModified = true;
        }


    }
}
