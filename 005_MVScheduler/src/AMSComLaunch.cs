/*
 * COM-visible object through which the AMS side asks the scheduler to open its Add Task window or
 * passes it a user name. Incoming COM calls only record their data in static fields shared by
 * every instance. AddTasktoSchedule then queues ShowAddTask on the UI dispatcher, which consumes
 * the LaunchAddTask flag, passes the user name to Global and shows the dialog modally.
 * launchSnapOn pulls the user name out of its text argument with GetAmsDataFromXml. Register and
 * Unregister hand the type to COMHelper during regasm registration and unregistration.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DPI;
using System.Windows;
using System.Windows.Threading;
using SingleInstanceDemoApp.ConsoleApp;
using Microsoft.Practices.Unity;
using Velledex.AMS.Public.ComLineLauncher.Interop;


namespace MVScheduler
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients see only the interfaces listed on the class, and
    /// the Guid binds it to ClassId.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid(AMSComLaunch.ClassId)]
    [ComVisible(true)]
    public class AMSComLaunch :ReferenceCountedObject, IAMSComLaunch, SnapOnLaunchInterface, ISnapOnLaunchInterface
    {
        /// <summary>
        /// ComLaunchClassFactory.CreateInstance compares the requested id against this value.
        /// </summary>
        internal const string ClassId = "F7516622-1B4F-4207-A915-7876F6A039EE";
        internal const string InterfaceId = "71621911-AEC7-42B5-957A-95585E7ACE8D";
        
        public static Dispatcher dispatcher = null;
        public static bool IsSchedulerLaunchedfromMV = false;
        private static Bootstrapper BootStrapper = null;
        /// <summary>
        /// ShowAddTask clears this before showing the window, so each setting produces at most one
        /// dialog.
        /// </summary>
        public static bool LaunchAddTask = false;
        /// <summary>
        /// Every instance shares this, and both AddTasktoSchedule and launchSnapOn overwrite it, so
        /// the latest call wins.
        /// </summary>
        public static string AMSUserName = string.Empty;
        public static string AmsData = string.Empty;

        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [System.Runtime.InteropServices.ComRegisterFunction()]
        
        public static void Register(Type t)
        {
            try
            {
                COMHelper.RegasmRegisterLocalServer(t);
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured in Register ", ex);
                // Rethrowing makes the registration step itself fail instead of only logging.
                throw ex;
            }
        }
       
        
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [System.Runtime.InteropServices.ComUnregisterFunction()]
        public static void Unregister(Type t)
        {
            try
            {
                COMHelper.RegasmUnregisterLocalServer(t);            
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured in Unregister ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Records the request and its data in the static fields, then opens the Add Task window on
        /// the scheduler's UI thread (the COM call arrives on another thread). Before the
        /// application has set the dispatcher the request stays recorded in LaunchAddTask.
        /// </summary>
        public void AddTasktoSchedule(string AMSDataUserName, string AMSData)
        {
            // Launch AddTask
            Log.Debug("Enter AMSComLaunch:AddTasktoSchedule");
            LaunchAddTask = true;
            AMSUserName = AMSDataUserName;
            AmsData = AMSData;
            Log.Debug(string.Format("AMSComLaunch:AddTasktoSchedule AMS data = {0}", AmsData));
            if (dispatcher != null)
            {
                dispatcher.BeginInvoke(new Action(ShowAddTask));
            }
            Log.Debug("Exit AMSComLaunch:AddTasktoSchedule");
        }

        /// <summary>
        /// Runs on the UI thread: hands the AMS user to the service and shows the Add Task window
        /// owned by the scheduler's main window.
        /// </summary>
        private static void ShowAddTask()
        {
            // A duplicate callback queued by a second request finds the flag already cleared and
            // returns, unless yet another request has set it again.
            if (!LaunchAddTask)
                return;
            LaunchAddTask = false;
            try
            {
                // This is set before the window is constructed, so AddTask can read it from the
                // start.
                Global.SetAMSUserName(AMSUserName);
                AddTask addFrm = new AddTask();
                addFrm.Owner = MeterVerificationSchedulerWindowOwner.WindowOwner;
                // ShowDialog keeps this dispatcher callback open until the dialog closes.
                addFrm.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured in AMSComLaunch:ShowAddTask ", ex);
            }
        }

        public void launchSnapOn(string operation, string amsdata)
        {
            // GetData From parameter:amsdata  e.g. <AMSDATA><Operation>Add</Operation><AMSUSERNAME>Admin</AMSUSERNAME>
            Log.Debug("launchSnapOn from SNAP-ON menu Executed");
            Log.Debug(string.Format("XML data from AMS amsdata = {0}, operation = {1}", amsdata, operation));
            // The operation argument is only logged, and the user name becomes null if the tag is
            // absent.
            AMSUserName = GetAmsDataFromXml(amsdata, "AMSUSERNAME");
        }

        /// <summary>
        /// A plain text search, not an XML parse, that takes the first opening and first closing
        /// tag; for example "&lt;A&gt;&lt;X&gt;bob&lt;/X&gt;&lt;/A&gt;" with "X" gives iStop 3,
        /// then 6, and iEnd 9, so Substring(6, 3) returns "bob".
        /// </summary>
        public string GetAmsDataFromXml(string xmlData, string element)
        {
            Log.Debug("Enter AMSComLaunch:GetAmsDataFromXml");
            Log.Debug(xmlData);
            string xml = xmlData;
            string value = null;

            try
            {
                string sStart = "<" + element + ">";
                string sEnd = "</" + element + ">";
                int iStop = xml.IndexOf(sStart);
                int iEnd = xml.IndexOf(sEnd);
                // If either tag is missing, or the closing tag comes first, the result stays null;
                // "<X></X>" yields an empty string.
                if (iStop >= 0 && iEnd >= 0 && iEnd > iStop)
                {
                    iStop += sStart.Length;
                    value = xml.Substring(iStop, (iEnd - iStop));
                }
            }
            catch (Exception ex)
            {
                // A null xmlData throws inside IndexOf and ends up here, so the method returns
                // null.
                Log.Error($"Exception Captured in AMSComLaunch:GetAmsDataFromXml, {ex}");
            }
            Log.Debug("Exit AMSComLaunch:GetAmsDataFromXml");
            return value;
        }

        private void AddTask(string AMSTag, string data)
        {
        }
        /// <summary>
        /// Brings the named MainWindow from the bootstrapper's container to the front, and does
        /// nothing unless BootStrapper and its Container are set.
        /// </summary>
        private static void SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
        {
            if (args == null)
                return;

            try
            {
                Action<bool> action = (x) =>
                {
                    if ((BootStrapper != null) && (BootStrapper.Container != null))
                    {
                        try
                        {
                            MainWindow wn = BootStrapper.Container.Resolve<MainWindow>("SchedulerMainWindow");
                            if (wn != null)
                            {
                                wn.Activate();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Exception Captured in AMSComLaunch:SingleInstanceCallback ", ex);
                        }
                    }
                };
                // Invoke runs the action synchronously on the application's UI thread; if
                // Application.Current is null, the outer catch logs the exception.
                Application.Current.Dispatcher.Invoke(action, true);
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured in AMSComLaunch:SingleInstanceCallback ", ex);
            }
        }
    }
}
