/*
 * Holds the scheduler client's shared static state and sends task, device, settings and utility
 * requests to the scheduler service through the channel proxy of a lazily created WCFClient. Task
 * definitions are kept in a local list that mirrors the service. A single task change reaches the
 * local list only after the service accepts it, and the bulk sync reconciles the list locally
 * before pushing it whole. Changes are announced through the TaskListModified event. Localized
 * strings and FDA device metadata are loaded on first use, with the language read from a shared
 * Settings.ini. IniFile wraps the Win32 profile functions, and PipeServer raises an event with
 * each UTF-8 message received on a named pipe, then reopens the pipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.DortaTro;
using SOLRELIO.Common;


using System.IO;
using DPI.Localization;
using DPI;
using SOLRELIO.Core;
using KellermanSoftware.CompareNetObjects;
using DalraLor;
using SOLRELIO.Configuration;
using DPI.Util;
using System.Threading;


[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MeterVerification.Tests")]

namespace MVScheduler
{
    public static class Global
    {
        #region Fields
        public static ISchedulerMainWindow _MainWindow;
        static SnapOnTaskDefinitionList _SnapOnTaskDefinitionList = null;

        static FDADeviceConfiguration _FDADeviceConfiguration = null;

        static IResourceProvider _ResourceProvider = null;
        /// <summary>
        /// Created once when the type is initialized and shared by every user of Global.
        /// </summary>
        public static MeterVerificationContext MeterVerificationContext = new MeterVerificationContext();       
        public static WCFClient _WCFClient;
        /// <summary>
        /// Defaults to COMInterface until other code assigns a different launch method.
        /// </summary>
        public static LaunchMethod launchMethod = LaunchMethod.COMInterface;
        public enum LaunchMethod
        {
            COMInterface,
            CommandLineInterface,
            LaunchFrmMV
        }

        public static string xmlDataFrmMV = string.Empty;
        public static bool AddTaskWndFromMVIsOpen = false;


        #endregion Fields

        #region Properties

        /// <summary>
        /// Starts null and is never created in this class, so it must be assigned before the task
        /// methods run; UpdateOrCreateTaskList reads it outside any catch.
        /// </summary>
        public static SnapOnTaskDefinitionList TaskDefinitionList
        {
            get { return _SnapOnTaskDefinitionList; }
            set { _SnapOnTaskDefinitionList = value; }
        }

        /// <summary>
        /// Backing delegate for TaskListModified, kept as a field so Global can test it for null
        /// and invoke it after task changes.
        /// </summary>
        private static TaskListModifiedEventHandler _TaskListModified = null;

        /// <summary>
        /// The client is created on first access and reused; assigning null makes the next access
        /// build a new one, because the getter tests the shared _WCFClient field.
        /// </summary>
        public static WCFClient WCFConnection
        {
            get
            {
                if (_WCFClient == null)
                {
                    _WCFClient = new WCFClient();

                }
                return _WCFClient;
            }
            set
            {
                _WCFClient = value;
            }
        }

        /// <summary>
        /// Loaded from the generic FDA XML file on first access and cached; assigning null causes a
        /// fresh load on the next get.
        /// </summary>
        public static FDADeviceConfiguration FDADeviceConfiguration
        {
            get
            {
                if (_FDADeviceConfiguration == null)
                {

                    _FDADeviceConfiguration = new FDADeviceConfiguration();
                    _FDADeviceConfiguration.Load(SnapOnApplication.GetAbsoultePath("\\AppData\\Devices\\Generic\\FDA\\FDA_Generic.xml"));
                }
                return _FDADeviceConfiguration;
            }
            set { _FDADeviceConfiguration = value; }
        }

        /// <summary>
        /// The provider is built once: the package is rooted at the executing assembly's folder and
        /// the language file is chosen by the Language value in Settings.ini.
        /// </summary>
        public static IResourceProvider ResourceProvider
        {
            get
            {
                if (_ResourceProvider == null)
                {
                    // CodeBase is a URI, so its local path gives the plain folder path for the
                    // package.
                    string assemblyPath = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                    DPIPackage package = new DPIPackage(assemblyPath);
                    // The field is assigned before the language file is read, so if the load fails
                    // or the ini value cannot be converted, the unloaded provider stays cached and
                    // later gets do not retry.
                    _ResourceProvider = new DPI.Localization.ResourceProvider() { Package = package };
                    IniFile ini = new IniFile(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\GALRAVIO\AMS Snap-On\Meter Verification\Settings.ini");
                    // Used when the Language key is missing or empty; a value such as 1036 instead
                    // selects AppData\Languages\1036\Application.lang.
                    int iMVLanguageCode = 1033;
                    string languageCode = ini.ReadValue("General", "Language");
                    if (!string.IsNullOrEmpty(languageCode))
                    {
                        // Convert.ToInt16 throws for non-numeric text or values outside the Int16
                        // range, and this getter has no catch.
                        iMVLanguageCode = Convert.ToInt16(languageCode);
                    }
                    string resFilePath = package.GetFileAbsoultePath(string.Format("AppData\\Languages\\{0}\\Application.lang", iMVLanguageCode));

                    // The message box button captions are replaced only when the file loads; on
                    // failure they keep their previous values and only an error is logged.
                    if (!_ResourceProvider.Load(resFilePath))
                    {
                        Log.WriteErrorMessage(string.Format("Scheduler Service::LoadResourceFile: Failed to load the resource file for the language ID {0}", iMVLanguageCode));
                    }
                    else
                    {
                        //Update all string values in resources
                        DPI.Windows.DPIMessageBoxButton.btn_Apply = _ResourceProvider.GetString("res_Apply");
                        DPI.Windows.DPIMessageBoxButton.btn_Cancel = _ResourceProvider.GetString("res_Cancel");
                        DPI.Windows.DPIMessageBoxButton.btn_Discard = _ResourceProvider.GetString("res_Discard");
                        DPI.Windows.DPIMessageBoxButton.btn_No = _ResourceProvider.GetString("res_No");
                        DPI.Windows.DPIMessageBoxButton.btn_OK = _ResourceProvider.GetString("res_Ok");
                        DPI.Windows.DPIMessageBoxButton.btn_Yes = _ResourceProvider.GetString("res_Yes");
                    }
                }
                return _ResourceProvider;
            }
            set { _ResourceProvider = value; }
        }
        

        #endregion Properties

        #region Events
        /// <summary>
        /// Custom accessors route subscriptions into _TaskListModified. RemoveTask raises it on
        /// success, UpdateOrCreateTask raises it only when the service accepted the change, and
        /// UpdateOrCreateTaskList raises it at its end.
        /// </summary>
        public static event TaskListModifiedEventHandler TaskListModified
        {
            add { _TaskListModified += value; }
            remove { _TaskListModified -= value; }
        }
        #endregion Events
        #region Public Methods

        /// <summary>
        /// The service removal runs first, so if it throws, the local list is left unchanged, no
        /// event is raised and the exception is only logged.
        /// </summary>
        public static void RemoveTask(SnapOnTaskDefinition taskDef)
        {
            try
            {
                WCFConnection._ChannelProxy.RemoveTask(taskDef.ID);
                TaskDefinitionList.Remove(taskDef);
                if (_TaskListModified != null)
                {
                    _TaskListModified();
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Exception occurred in Global.RemoveTask", ex);
            }
        }

        /// <summary>
        /// Returns the service's list as is, or null when the service returns null or the call
        /// throws; the closing debug entry is written only on those null paths.
        /// </summary>
        public static AMSDeviceInfoList GetAvailableDeviceList()
        {
            Log.Debug("Global.GetAvailableDeviceList : Begin");

            AMSDeviceInfoList amsDevicesList = null;

            try
            {
                amsDevicesList = WCFConnection._ChannelProxy.GetAvailableDeviceList();

                if (amsDevicesList != null)
                {
                    Log.Debug(String.Format("Global.GetAvailableDeviceList : Device List Count = {0}", amsDevicesList.Count()));
                    return amsDevicesList;
                }
                Log.Debug(String.Format("Global.GetAvailableDeviceList : Device List Count is null"));
            }
            catch (System.Exception ex)
            {
                Log.Error("Exception occurred in Global.GetAvailableDeviceList", ex);
            }

            Log.Debug("Global.GetAvailableDeviceList : End");
            return null;
        }



        #region Public Methods CR 13624

        /// <summary>
        /// Fetches the full device list from the service on every call and returns the first entry
        /// whose AMSTag matches exactly (case-sensitive); null when nothing matches, the list is
        /// empty or the call fails.
        /// </summary>
        public static AMSDeviceInfo GetAMSInfoByTag(string amsTag)
        {
            AMSDeviceInfo amsDev = null;

            try
            {
                AMSDeviceInfoList amsDevicesList = WCFConnection._ChannelProxy.GetAvailableDeviceList();
                if (amsDevicesList != null && amsDevicesList.Count > 0)
                {
                    amsDev = amsDevicesList.Where(i => i.AMSTag == amsTag).FirstOrDefault();
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Exception occurred in Global.GetAMSInfoByTag", ex);
            }
            return amsDev;
        }

        #endregion Public Methods CR 13624

        /// <summary>
        /// True when the service accepted the task (added or updated).
        /// </summary>
        public static bool UpdateOrCreateTask(SnapOnTaskDefinition taskDef)
        {
            
            // Stays false unless the service call returns true, so a rejected or failed call
            // leaves the local list and subscribers untouched.
            bool bTaskChanged = false;
            try
            {
                // Matching is by ID only; an absent ID goes to the service's add call, and a
                // present one goes to its update call.
                SnapOnTaskDefinition serverItem = TaskDefinitionList.FirstOrDefault(i => i.ID == taskDef.ID);

                if (serverItem == null)
                {
                    if (WCFConnection._ChannelProxy.AddTask(taskDef))
                    {
                        TaskDefinitionList.Add(taskDef);
                        bTaskChanged = true;
                    }
                }
                else
                {
                    if (WCFConnection._ChannelProxy.UpdateTask(taskDef))
                    {
                        // The old entry is removed and the new one appended, so an updated task
                        // moves to the end of the local list.
                        TaskDefinitionList.Remove(serverItem);
                        TaskDefinitionList.Add(taskDef);
                        bTaskChanged = true;
                    }
                }

                if (bTaskChanged && _TaskListModified != null)
                {
                    _TaskListModified();
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Exception occurred in Global.RemoveTask", ex);
            }
            return bTaskChanged;
        }

        /// <summary>
        /// Reconciles the local list with a complete new set of definitions in two phases, then
        /// pushes the whole list to the service. For example, with local {A, B, G(d1, d2)} and new
        /// {A', G(d1), C}, B is removed, d2 leaves G, A is replaced if it differs from A', and C is
        /// appended.
        /// </summary>
        public static bool UpdateOrCreateTaskList(List<SnapOnTaskDefinition> taskDefList)
        {
            // Iterates a copy so entries can be removed from TaskDefinitionList inside the loop.
            // This phase has no catch, so a failing service call ends the method with an exception
            // before the bulk push.
            foreach (var serverItem in TaskDefinitionList.ToList())
            {
                // A group definition derives from the device definition, so it is tested first.
                if (serverItem is MeterVerificationGroupTaskDefinition)
                {
                    MeterVerificationGroupTaskDefinition mvGrpTasksDefintion = serverItem as MeterVerificationGroupTaskDefinition;
                    // The stored group is looked up in the new set by ID; if it is absent, the
                    // whole group is dropped locally and on the service.
                    var grp = taskDefList.Where(i => i.ID == mvGrpTasksDefintion.ID).FirstOrDefault();

                    if (grp == null)
                    {
                        TaskDefinitionList.Remove(serverItem);
                        WCFConnection._ChannelProxy.RemoveTask(serverItem.ID);
                    }
                    else
                    {
                        var grpTask = grp as MeterVerificationGroupTaskDefinition;
                        //if grp is present, delete the device tasks of this group that are no longer present.
                        List<MeterVerificationTaskDefinition> devToRemove = new List<MeterVerificationTaskDefinition>();
                        // Device tasks of the stored group whose IDs are missing from the new
                        // group's DeviceList are removed on the service immediately and collected
                        // for later.
                        foreach (MeterVerificationTaskDefinition mvTaskDef in mvGrpTasksDefintion.DeviceList)
                        {
                            var mvdev = grpTask.DeviceList.Where(i => i.ID == mvTaskDef.ID).FirstOrDefault();
                            
                            
                            if (mvdev == null)
                            {
                                devToRemove.Add(mvTaskDef);
                                WCFConnection._ChannelProxy.RemoveTask(mvTaskDef.ID);
                            }
                            
                            
                        }
                        // The stored group's DeviceList is pruned only after its enumeration has
                        // finished, using the collected list.
                        foreach (MeterVerificationTaskDefinition mv in devToRemove)
                        {
                            mvGrpTasksDefintion.DeviceList.Remove(mv);
                        }
                    }
                }

                else if (serverItem is MeterVerificationTaskDefinition)
                {
                    //Check if the task is present in the updated list 
                    var task = taskDefList.Where(i => i.ID == serverItem.ID).FirstOrDefault();
                    // Plain device tasks absent from the new set are removed locally and on the
                    // service; definitions of other types are left as they are in this phase.
                    if (task == null)
                    {
                        TaskDefinitionList.Remove(serverItem);
                        WCFConnection._ChannelProxy.RemoveTask(serverItem.ID);
                    }                          
                }
            }
            // Each new definition is either appended when its ID is unknown or compared with the
            // stored one; a failure is logged per item and the loop continues.
            foreach (var taskDef in taskDefList)
            {
                try
                {
                    SnapOnTaskDefinition serverItem = TaskDefinitionList.FirstOrDefault(i => i.ID == taskDef.ID);

                    if (serverItem == null)
                    {
                        TaskDefinitionList.Add(taskDef);
                    }
                    else
                    {
                        // Deep comparison with Compare-NET-Objects, ignoring any AMSDeviceInfo
                        // member, so a difference in that member alone does not cause a
                        // replacement.
                        CompareLogic logic = new CompareLogic()
                        {
                            Config = new ComparisonConfig()
                            {
                                MembersToIgnore = new List<string> { "AMSDeviceInfo"}
                            }
                        };
                        ComparisonResult compResult =
                        logic.Compare(serverItem, taskDef);
                        // A replacement removes the stored entry and appends the new one, so
                        // changed items move to the end of the list.
                        if (!compResult.AreEqual)
                        {
                            TaskDefinitionList.Remove(serverItem);
                            TaskDefinitionList.Add(taskDef);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error("Exception occurred in Global.RemoveTask", ex);
                }
            }
            // The complete reconciled list is sent in one call, including items that were
            // unchanged.
            WCFConnection._ChannelProxy.AddOrUpdateTaskList(TaskDefinitionList);
            // Blocks the calling thread for two seconds before subscribers are notified.
            Thread.Sleep(2000);
            if (_TaskListModified != null)
            {
                _TaskListModified();
            }
            // Returns true whenever the end is reached; failures in the first phase or in the bulk
            // push surface as exceptions rather than false.
            return true;
        }

        /// <summary>
        /// Goes through the ResourceProvider property, so the first call triggers loading of the
        /// language file.
        /// </summary>
        public static string GetString(string stringID)
        {
            return ResourceProvider.GetString(stringID);
        }

        /// <summary>
        /// Get the language ID
        /// </summary>
        public static int GetLangID()
        {
            // Reads the same ini key as ResourceProvider without caching; a missing key yields an
            // empty string from ReadValue, which falls back to 1033.
            IniFile ini = new IniFile(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\GALRAVIO\AMS Snap-On\Meter Verification\Settings.ini");
            int iMVLanguageCode = 1033;
            string languageCode = ini.ReadValue("General", "Language");
            if (!string.IsNullOrEmpty(languageCode))
            {
                iMVLanguageCode = Convert.ToInt16(languageCode);
            }
            return iMVLanguageCode;
        }

        /// <summary>
        /// Returns an empty string when the enumeration name is unknown and the localized "unknown"
        /// text when the code matches no item; a matching item's label is used as a resource ID.
        /// </summary>
        public static string GetEnumStringForCode(string enumname, string code)
        {
            string returnstring = "";
            if (FDADeviceConfiguration != null)
            {
                EnumerationDefinition enumdef = FDADeviceConfiguration.GetEnumeration(enumname);
                if (enumdef != null)
                {
                    EnumItemDefinition item = enumdef.GetItemMatchingValue(code) as EnumItemDefinition;
                    if (item != null)
                    {
                        returnstring = ResourceProvider.GetString(item.Label);
                    }
                    else
                    {
                        returnstring = ResourceProvider.GetString("unknown");
                    }
                }
            }

            return returnstring;
        }

        /// <summary>
        /// Two lookups are chained: the item's "Unit" property holds the name of another variable
        /// definition, and that definition is returned; null if either step finds nothing.
        /// </summary>
        public static VariableDefinition GetUnitDefinitionForItem(string name)
        {
            VariableDefinition itemDef = GetVariableDefinition(name);
            if (itemDef != null && itemDef.ContainsElement("Unit"))
            {
                PropertyDefinition proItem = itemDef.GetElement("Unit") as PropertyDefinition;
                if (proItem != null)
                {
                    return GetVariableDefinition(proItem.Value);
                }
            }
            return null;
        }

        /// <summary>
        /// Any exception in the lookup is logged and turned into a null result instead of being
        /// passed to the caller.
        /// </summary>
        public static VariableDefinition GetVariableDefinition(string name)
        {
            try
            {
                Guard.StringNotNullOrEmpty(name, "name");

                // If the section is not a VariableSection, the cast gives null and the next call
                // throws, which the catch turns into null.
                VariableSection varSection =
                    FDADeviceConfiguration.GetSection("variableSection") as VariableSection;

                VariableDefinition varDef =
                        varSection.GetElement(name) as VariableDefinition;

                return varDef;
            }
            catch (Exception ex)
            {
                Log.Error("Terminal Image Could not found" + ex);
            }
            return null;
        }

        /// <summary>
        /// Follows the unit definition's "Enum" property to an enumeration in enumerationSection
        /// and returns the raw label of the first item whose value equals unitCode. The label is
        /// not localized, and the result is empty when nothing matches.
        /// </summary>
        public static string GetUnitText(VariableDefinition unitDataItem, int unitCode)
        {
            Guard.ArgumentNotNull(unitCode, "unitCode");

            string Unit = "";

            if (unitDataItem != null)
            {
                PropertyDefinition enumItem = unitDataItem.GetElement("Enum") as PropertyDefinition;
                if (enumItem != null)
                {
                    EnumerationDefinition enumDef = FDADeviceConfiguration.GetSection("enumerationSection").GetElement(enumItem.Value) as EnumerationDefinition;
                    if (enumDef != null)
                    {
                        foreach (var item in enumDef.Children)
                        {
                            EnumItemDefinition enumItemDefinition = (EnumItemDefinition)item;

                            // Each item value is converted with Convert.ToInt32, so a stored "3"
                            // matches unitCode 3; a non-numeric value throws here, and this method
                            // has no catch.
                            if (Convert.ToInt32(enumItemDefinition.Value) == unitCode)
                            {
                                Unit = enumItemDefinition.Label;
                                break;
                            }

                        }
                    }
                }
            }
            return Unit;
        }


        /// <summary>
        /// Maps 0, 1 and 2 to resource IDs and returns the localized text; any other value passes
        /// an empty ID to GetString.
        /// </summary>
        public static string GetOutputType(int OutputType)
        {
            string retStr = "";

            if (OutputType == 2)
            {
                retStr = "Outputs_unaffected";
            }
            else if (OutputType == 0)
            {
                retStr = "Outputs_at_LMV";
            }
            else if (OutputType == 1)
            {
                retStr = "Outputs_at_fault";
            }
            return Global.GetString(retStr);
        }

        /// <summary>
        /// The service call's outcome is not inspected, so true is returned whenever the call does
        /// not throw, and exceptions reach the caller.
        /// </summary>
        public static bool SendMail(MeterVerificationTaskDefinition mvTaskDef, int code, bool testMsg)
        {
            WCFConnection._ChannelProxy.SendMail(mvTaskDef, code, "", testMsg);
            return true;
        }

        /// <summary>
        /// Returns null when the service call throws, after logging it.
        /// </summary>
        public static GlobalSettingsDefinition GetGlobalSettings()
        {
            GlobalSettingsDefinition gsDef = null;
            try
            {
                gsDef = WCFConnection._ChannelProxy.GetGlobalSettingsDefinition();
            }
            catch (System.Exception ex)
            {
                Log.Error("Exception occurred in Global.GetGlobalSettings", ex);
                return null;
            }
            return gsDef;
        }

        /// <summary>
        /// Has no catch, so a service failure reaches the caller.
        /// </summary>
        public static void UpdateGlobalSettings(GlobalSettingsDefinition globalSettins)
        {
            WCFConnection._ChannelProxy.UpdateGlobalSettings(globalSettins);

        }


        /// <summary>
        /// Failures are only logged; the caller cannot tell whether the state reached the service.
        /// </summary>
        public static void NotifySchedulerStateToService(bool value)
        {
            try
            {
                WCFConnection._ChannelProxy.SetSchedulerSate(value);
            }
            catch (System.Exception ex)
            {
                Log.Error("Exception occurred in Global.NotifySchedulerStateToService", ex);
            }
        }

        /// <summary>
        /// Falls back to 0 when the service call fails; IsDeviceSupported(0) and IsOnlineDevice(0,
        /// …) both return false.
        /// </summary>
        public static int ParseAndGetDeviceTypeCode(string AMSId, string protocol)
        {
            int deviceTypeCode = 0;
            try
            {
                deviceTypeCode = WCFConnection._ChannelProxy.ParseAndGetDeviceTypeCode(AMSId, protocol);
            }
            catch (System.Exception ex)
            {
                Log.Error("Exception occurred in Global.ParseAndGetDeviceTypeCode", ex);

            }
            return deviceTypeCode;
        }     

        /// <summary>
        /// A failed call is logged and reported as not running.
        /// </summary>
        public static bool GetSchedulerState()
        {
            bool running = false;
            try
            {
                running = WCFConnection._ChannelProxy.GetSchedulerState();
            }
            catch (System.Exception ex)
            {
                Log.Error("Exception occurred in Global.GetSchedulerState", ex);
            }
            return running;
        }

        /// <summary>
        /// Failures are logged and not passed to the caller.
        /// </summary>
        public static void SetAMSUserName(string amsData)
        {
            try
            {
                WCFConnection._ChannelProxy.SetAMSUserName(amsData);
            }
            catch (System.Exception ex)
            {
                Log.Error("Exception occurred in Global.SetAMSUserName", ex);
            }
        }

        /// <summary>
        /// Codes with a threshold are online only at or above a minimum revision; the codes in the
        /// last group are online at any revision, and unlisted codes are never online.
        /// </summary>
        public static bool IsOnlineDevice(int deviceTypeCode, int softwareRevision)
        {

            bool result = false;
            try
            {
                // The revision is an int, so multiplying by 10 compares whole numbers against
                // tenths: revision 5 becomes 50, below 53, so the first group is false; revision 6
                // becomes 60 and passes.
                softwareRevision *= 10;

                switch (deviceTypeCode)
                {
                    //SFX
                    case 36:
                    case 37:
                    case 38:
                    case 39:
                    case 41:
                    case 42:
                    case 361:
                        {
                            if (softwareRevision >= 53) //MIN SUPPORT 5.3
                                result = true;
                            break;
                        }
                    case 8192:
                        {
                            if (softwareRevision >= 57) //MIN SUPPORT 5.7
                                result = true;
                            break;
                        }
                    // Threshold 38 means revision 4 (40) passes and revision 3 (30) fails; for
                    // case 65, a threshold of 80 requires revision 8 or higher.
                    case 52:
                        {
                            if (softwareRevision >= 38)
                                result = true;
                            break;
                        }
                    case 65:
                        {
                            if (softwareRevision >= 80)
                                result = true;
                            break;
                        }
                    case 7972:
                    case 7973:
                    case 7974:
                    case 7975:
                    case 7977:
                    case 7978:
                    case 8006:
                    case 8007:
                    case 8011:
                    case 8012:
                    case 22272:
                        result = true;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Exception occurred in Global.IsOnlineDevice", ex);
            }

            return result;
        }

        /// <summary>
        /// Accepts exactly the same 21 codes that IsOnlineDevice lists, but without any revision
        /// check.
        /// </summary>
        public static bool IsDeviceSupported(int deviceTypeCode)
        {

            bool result = false;
            try
            {

                switch (deviceTypeCode)
                {
                    //SFX
                    case 36:
                    case 37:
                    case 38:
                    case 39:
                    case 41:
                    case 42:
                    case 52:
                    case 65:
                    case 361:
                    case 7972:
                    case 7973:
                    case 7974:
                    case 7975:
                    case 7977:
                    case 7978:
                    case 8006:
                    case 8007:
                    case 8011:
                    case 8012:
                    case 8192:
                    case 22272:


                        result = true;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Exception occurred in Global.IsDeviceSupported", ex);
            }

            return result;
        }



        #region CR 21279

        /// <summary>
        /// String encode
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public static string Base64Encode(string plainText)
        {
            // Null or empty input returns an empty string without calling the service; a failed
            // call also yields an empty string.
            string retStr = "";
            if (!string.IsNullOrEmpty(plainText))
            {
                try
                {
                    retStr = WCFConnection._ChannelProxy.Base64Encode(plainText);
                }
                catch (System.Exception ex)
                {
                    Log.Error("Exception occurred in Global.Base64Encode", ex);
                    retStr = "";
                }
            }
            else
                return "";
            return retStr;
        }

        /// <summary>
        /// String decode
        /// </summary>
        /// <param name="base64EncodedData"></param>
        /// <returns></returns>
        public static string Base64Decode(string base64EncodedData)
        {
            // Mirrors Base64Encode: the service does the decoding, and empty input or a failed
            // call both return an empty string.
            string retStr = "";
            if (!string.IsNullOrEmpty(base64EncodedData))
            {
                try
                {
                    retStr = WCFConnection._ChannelProxy.Base64Decode(base64EncodedData);
                }
                catch (System.Exception ex)
                {
                    Log.Error("Exception occurred in Global.Base64Encode", ex);
                    retStr = "";
                }
            }
            else
                return "";

            return retStr;
        }
        #endregion CR 21279

        /// <summary>
        /// Only sends the request; any reply arrives outside this method, and failures are just
        /// logged.
        /// </summary>
        public static void RequestMVStatus(string amsTag)
        {
            try
            {
                WCFConnection._ChannelProxy.RequestTaskStatus(amsTag);
            }
            catch (System.Exception ex)
            {
                Log.Error("Exception occurred in Global.RequestMVStatus", ex);
            }
        }

        #endregion Public Methods

    }
    #region "IniFile Class"
    /// <summary>
    /// Thin wrapper over the Win32 profile functions; each call reads or writes the file at path
    /// directly, with no caching.
    /// </summary>
    public class IniFile
    {
        public string path;

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
            string key, string val, string filePath);
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
                 string key, string def, System.Text.StringBuilder retVal,
            int size, string filePath);

        /// <summary>
        /// INIFile Constructor.
        /// </summary>
        /// <PARAM name="INIPath"></PARAM>
        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        public void WriteValue(string Section, string Key, string Value)
        {
            // The Win32 return value is ignored, so a failed write is not reported.
            WritePrivateProfileString(Section, Key, Value, this.path);
        }


        /// <summary>
        /// The empty default passed to the API makes a missing section or key come back as an empty
        /// string.
        /// </summary>
        public string ReadValue(string Section, string Key)
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder(1024);
            // The buffer holds 1024 characters, so longer values are cut to fit.
            GetPrivateProfileString(Section, Key, "", temp, 1024, this.path);
            return temp.ToString();
        }
    }
    #endregion "IniFile Class"

    /// <summary>
    /// Receives text messages from other processes over a single-instance named pipe and hands each
    /// one to PipeMessage subscribers.
    /// </summary>
    internal class PipeServer
    {
        #region "Pipe Events"
        public delegate void DelegateMessage(string Reply);
        public event DelegateMessage PipeMessage;

        #endregion "Pipe Events"

        /// <summary>
        /// Kept so the callback can reopen a pipe under the same name after each message.
        /// </summary>
        string _pipeName;         //holds pipeName that being listend

        #region Public Method"

        /// <summary>
        /// Returns immediately after starting an asynchronous wait; any exception while creating
        /// the pipe is swallowed, and no listening takes place.
        /// </summary>
        public void Listen(string PipeName)
        {
            try
            {
                _pipeName = PipeName;
                // Inbound only and limited to one instance, so just one sender can be connected at
                // a time.
                System.IO.Pipes.NamedPipeServerStream Pipereader = new System.IO.Pipes.NamedPipeServerStream(PipeName, System.IO.Pipes.PipeDirection.In, 1, System.IO.Pipes.PipeTransmissionMode.Byte, System.IO.Pipes.PipeOptions.Asynchronous);

                Pipereader.BeginWaitForConnection(WaitForConnectionCallBack, Pipereader);

            }
            catch (System.Exception)
            {

            }
        }
        #endregion Public Method"

        #region Private Methods"

        /// <summary>
        /// Handles one client per connection. It reads the whole message, raises PipeMessage, then
        /// closes the pipe and opens a fresh one under the same name so the next sender can
        /// connect.
        /// </summary>
        private void WaitForConnectionCallBack(IAsyncResult iar)
        {
            // Because the replacement pipe is created only at the end, an exception anywhere in
            // this block is swallowed and no further wait is started.
            try
            {
                System.IO.Pipes.NamedPipeServerStream Pipereader = (System.IO.Pipes.NamedPipeServerStream)iar.AsyncState;//get current pipe

                Pipereader.EndWaitForConnection(iar);//end waiting for connection
                // Messages longer than 500 bytes are read in several chunks by the loop below.
                byte[] buffer = new byte[500];//decalare byte buffer
                // The sender writes its message and closes its end, so the pipe is read in chunks
                // until Read returns 0; only the bytes received are decoded.
                MemoryStream received = new MemoryStream();
                int count;
                while ((count = Pipereader.Read(buffer, 0, buffer.Length)) > 0)//read pipe
                {
                    received.Write(buffer, 0, count);
                }
                string text = System.Text.Encoding.UTF8.GetString(received.ToArray());//convert received message from byte to string
                // Subscribers run synchronously on the thread-pool thread completing the wait,
                // before the pipe is closed, so a slow handler delays the next listener.
                PipeMessage(text);//send message to subscribers
                Pipereader.Close();//close pipe
                Pipereader = null;//dispose pipe

                //create new pipe

                Pipereader = new System.IO.Pipes.NamedPipeServerStream(_pipeName, System.IO.Pipes.PipeDirection.In, 1, System.IO.Pipes.PipeTransmissionMode.Byte, System.IO.Pipes.PipeOptions.Asynchronous);

                // Chains the next wait to this same callback, keeping one pipe listening for each
                // message.
                Pipereader.BeginWaitForConnection(WaitForConnectionCallBack, Pipereader);
            }
            catch
            {
            }
        }

        #endregion Private Methods"
    }
}
