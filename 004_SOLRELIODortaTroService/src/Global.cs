/*
 * Works out file locations for the service and hands out shared objects that are built on demand.
 * Path reads the exe's directory once and caches it; GetAbsoultePath and GetCommonAppDataPath
 * strip leading backslashes from a relative path and join it onto either that directory or a fixed
 * folder under the machine-wide application data folder. Configuration loads its XML file from the
 * exe directory on first access. ServerSettings keeps one ini file, created empty if missing and
 * opened in its static constructor, and maps its string properties to fixed section and key pairs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using DPI.Util;


namespace SOLRELIO.DortaTro.Service
{
    public static class Global
    {
        #region Path

        /// <summary>
        /// Cached after the first read, so every later read returns the same string; null or empty
        /// means not yet computed.
        /// </summary>
        private static string _Path;
        public static string Path
        {
            get
            {
                if (string.IsNullOrEmpty(_Path))
                {
                    // Directory path of the current exe.
                    _Path = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);

                    // CodeBase is a URI; its local path has no "file:\" prefix left to strip.
                    if (_Path.Contains("file:\\"))
                    {
                        _Path = _Path.Replace("file:\\", "");
                    }
                }

                return _Path;
            }
        }

        /// <summary>
        /// Get absolute path beneath current exe path
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public static string GetAbsoultePath(string relativePath)
        {
            // The check runs before trimming, so a lone "\" passes, trims to empty and gives Path
            // followed by a trailing backslash.
            Guard.StringNotNullOrEmpty(relativePath, "relativePath");

            // TrimStart removes every leading backslash, not just one, so the join below always
            // puts exactly one separator between the two parts.
            if (relativePath.StartsWith("\\"))
            {
                relativePath = relativePath.TrimStart('\\');
            }

            // Example: with Path "C:\svc" and relativePath "\data.xml", the trim gives "data.xml"
            // and the result is "C:\svc\data.xml".
            return Path + @"\" + relativePath;
        }

        /// <summary>
        /// Get common AppData absolute path
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public static string GetCommonAppDataPath(string relativePath)
        {
            Guard.StringNotNullOrEmpty(relativePath, "relativePath");

            if (relativePath.StartsWith("\\"))
            {
                relativePath = relativePath.TrimStart('\\');
            }

            // This fixed subfolder sits under the all-users application data folder, so the path
            // does not depend on where the exe is installed or on which user runs it.
            string absolutePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\GALRAVIO\AMS Snap-On\Meter Verification";

            return absolutePath + @"\" + relativePath;
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Built and loaded on the first read of Configuration, and the same instance is returned
        /// after that.
        /// </summary>
        static SOLRELIO.Configuration.Configuration _Configuration = null;
        public static SOLRELIO.Configuration.Configuration Configuration
        {
            get
            {
                if (_Configuration == null)
                {
                    _Configuration = new SOLRELIO.Configuration.Configuration();

                    // The leading backslash is stripped inside GetAbsoultePath, so the file is
                    // looked up directly in the exe directory.
                    string absolutePath = Global.GetAbsoultePath(@"\SnapOnServer.xml");
                    bool result = _Configuration.Load(absolutePath);
                }

                return _Configuration;
            }
        }

        #endregion

        /// <summary>
        /// Created once when the class is initialised; Container only returns this one instance.
        /// </summary>
        private static DPIContainer solrelioContainer = new DPIContainer();

        /// <summary>
        /// The service's container, shared by the components that register and resolve each other.
        /// </summary>
        public static DPIContainer Container
        {
            get { return solrelioContainer; }
        }
    }


    public class ServerSettings
    {
        /// <summary>
        /// Every static read and write goes through this one instance.
        /// </summary>
        protected static IniFile iniFile;

        static ServerSettings()
        {
            // Runs once before the first use of ServerSettings, so the ini file is created if
            // needed and opened before GetValue or SetValue run.
            iniFile = inIFile;
        }

        public static IniFile inIFile
        {
            get
            {
                // Built from an empty relative path, so the ini file sits directly in the folder
                // that helper returns.
                string absolutePath = SnapOnApplication.GetCommonAppDataPath("") + @"\Settings.ini";
                
                if (!File.Exists(absolutePath))
                {
                    //create the settings file, if it does not exist
                    StreamWriter newFile = new StreamWriter(absolutePath, true, Encoding.Unicode);
                    // Opening the writer in append mode creates the file if it does not exist, and
                    // closing it right away releases the handle before IniFile opens the path.
                    newFile.Close();
                }
                // Each read of this getter builds a new IniFile object.
                return new IniFile(absolutePath);
            }
            set
            {
                iniFile = value;
            }
        }
        /// <summary>
        /// Whitespace is trimmed before the fallback is chosen: "  15 " gives "15", while "   "
        /// becomes empty and gives defaultValue.
        /// </summary>
        public static string GetValue(string section, string key, string defaultValue = "")
        {
            string value = iniFile.ReadValue(section, key);
            value = value.Trim();
            if (string.IsNullOrEmpty(value))
            {
                value = defaultValue;
            }
            return value;
        }
        public static void SetValue(string section, string key, string value)
        {
            iniFile.WriteValue(section, key, Convert.ToString(value));
        }
        /// <summary>
        /// No default is passed, so an unset or blank entry reads back as an empty string.
        /// </summary>
        public static string TaskDurationMinutes
        {
            get
            {
                return GetValue("TaskDuration", "Minutes");
            }
            set
            {
                SetValue("TaskDuration", "Minutes",value.ToString ());
            }

        }
        /// <summary>
        /// Stored as text under ServiceLimit/Memory; an unset entry reads back as an empty string.
        /// </summary>
        public static string ServiceMemory
        {
            get
            {
                return GetValue("ServiceLimit", "Memory");
            }
            set
            {
                SetValue("ServiceLimit", "Memory", value.ToString());
            }

        }
    }
}
