/*
 * Stores report-saving options (destination paths, FTP and network-share details, report type and
 * which report sections to include) as string entries in a per-machine INI file, read and written
 * through the Windows profile-string API. SaveReportSettings keeps one shared IniFile, set up by
 * its static constructor, and every property goes through GetValue or SetValue on it. Values are
 * read from disk on each access and written straight back, so nothing is cached in memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using SOLRELIO.DortaTro;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Linq;

namespace DalraLor
{
    #region "Settings.ini"

    /// <summary>
    /// Thin wrapper over the kernel32 profile functions, bound to one INI file path.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// Full path of the INI file; each read and write goes to this path.
        /// </summary>
        public string path;

        /// <summary>
        /// The returned status is not checked, so a write that fails makes no difference to the
        /// caller.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Passing a null value makes the profile API delete the key rather than store an empty
        /// entry.
        /// </summary>
        public void WriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        public string ReadValue(string Section, string Key)
        {
            // The buffer holds 1024 characters including the terminator, so a longer stored value
            // comes back cut short; a missing key yields the empty default.
            var temp = new StringBuilder(1024);
            GetPrivateProfileString(Section, Key, "", temp, 1024, path);
            return temp.ToString();
        }
    }

    public class SaveReportSettings
    {
        /// <summary>
        /// Shared instance behind GetValue and SetValue; assigning inIFile replaces it.
        /// </summary>
        protected static IniFile iniFile;

        /// <summary>
        /// Runs once before first use, so the INI file exists before any property reads it.
        /// </summary>
        static SaveReportSettings()
        {
            iniFile = inIFile;
        }

        /// <summary>
        /// Each get builds a fresh IniFile for the common app-data file rather than returning the
        /// stored field.
        /// </summary>
        public static IniFile inIFile
        {
            get
            {
                var FilePath = SnapOnApplication.GetCommonAppDataPath("") + "\\SaveReportSettings.ini";
                // Creating the file with a Unicode StreamWriter starts it with a UTF-16 byte order
                // mark, which the profile functions take as a cue to write entries as Unicode.
                if (!File.Exists(FilePath))
                {
                    //Create a file, in case it doesn't exist
                    var sw = new StreamWriter(FilePath, true, Encoding.Unicode);
                    sw.Close();
                }

                return new IniFile(FilePath);
            }
            set
            {
                iniFile = value;
            }
        }

        #region Methods

        /// <summary>
        /// Returns the trimmed stored value, or defaultValue when the key is missing, empty or only
        /// whitespace; for example "  " gives defaultValue, while " x " gives "x".
        /// </summary>
        public static string GetValue(string section, string key, string defaultValue = "")
        {
            var value = iniFile.ReadValue(section, key);

            value = value.Trim();
            if (string.IsNullOrEmpty(value))
            {
                value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Convert.ToString hands a string back unchanged, so a null value reaches
        /// WritePrivateProfileString as null.
        /// </summary>
        public static void SetValue(string section, string key, string value)
        {
            iniFile.WriteValue(section, key, Convert.ToString(value));
        }

        #endregion Methods

        #region PropertyToIniFile

        /// <summary>
        /// Stored under section General; the other path properties keep their values in sections of
        /// their own.
        /// </summary>
        public static string LocalPath
        {
            get
            {
                return GetValue("General", "LocalPath", "");
            }
            set
            {
                SetValue("General", "LocalPath", value);
            }
        }

        public static string FTP
        {
            get
            {
                return GetValue("General", "FTP", "");
            }
            set
            {
                SetValue("General", "FTP", value);
            }
        }

        public static string NetworkDrivePath
        {
            get
            {
                return GetValue("General", "NetworkDrivePath", "");
            }
            set
            {
                SetValue("General", "NetworkDrivePath", value);
            }
        }

        /// <summary>
        /// The section here is named LocalPath, which is a different entry from the
        /// General/LocalPath key above.
        /// </summary>
        public static string LocalDrivePath
        {
            get
            {
                return GetValue("LocalPath", "LocalDrivePath", "");
            }
            set
            {
                SetValue("LocalPath", "LocalDrivePath", value);
            }
        }

        public static string FTPServerAddress
        {
            get
            {
                return GetValue("FTPPath", "FTPServerAddress", "");
            }
            set
            {
                SetValue("FTPPath", "FTPServerAddress", value);
            }
        }

        public static string FTPPort
        {
            get
            {
                return GetValue("FTPPath", "FTPPort", "");
            }
            set
            {
                SetValue("FTPPath", "FTPPort", value);
            }
        }

        public static string FTPUserName
        {
            get
            {
                return GetValue("FTPPath", "FTPUserName", "");
            }
            set
            {
                SetValue("FTPPath", "FTPUserName", value);
            }
        }

        /// <summary>
        /// Held as Base64 of the UTF-8 bytes; for example "abc" is written as "YWJj".
        /// </summary>
        public static string FTPPassword
        {
            get
            {
                // A missing entry reads as "", which decodes to an empty password; a stored value
                // that is not valid Base64 makes FromBase64String throw FormatException.
                byte[] data = Convert.FromBase64String(GetValue("FTPPath", "FTPPassword", ""));
                string decodedString = Encoding.UTF8.GetString(data);
                return decodedString;
            }
            set
            {
                // A null value throws here before anything is written.
                byte[] data = Encoding.UTF8.GetBytes(value);
                string encoded = Convert.ToBase64String(data);
                SetValue("FTPPath", "FTPPassword", encoded);
            }
        }

        public static string FTPFilePath
        {
            get
            {
                return GetValue("FTPPath", "FTPFilePath", "");
            }
            set
            {
                SetValue("FTPPath", "FTPFilePath", value);
            }
        }

        public static string NetworkUserName
        {
            get
            {
                return GetValue("NetworkDrivePath", "NetworkUserName", "");
            }
            set
            {
                SetValue("NetworkDrivePath", "NetworkUserName", value);
            }
        }

        /// <summary>
        /// Uses the same Base64-of-UTF-8 storage as FTPPassword, in the NetworkDrivePath section.
        /// </summary>
        public static string NetworkPassword
        {
            get
            {
                byte[] data = Convert.FromBase64String(GetValue("NetworkDrivePath", "NetworkPassword", ""));
                string decodedString = Encoding.UTF8.GetString(data);
                return decodedString;
            }
            set
            {
                byte[] data = Encoding.UTF8.GetBytes(value);
                string encoded = Convert.ToBase64String(data);
                SetValue("NetworkDrivePath", "NetworkPassword", encoded);
            }
        }


        /// <summary>
        /// Kept under the plain key "Path" in the NetworkDrivePath section.
        /// </summary>
        public static string NetworkPath
        {
            get
            {
                return GetValue("NetworkDrivePath", "Path", "");
            }
            set
            {
                SetValue("NetworkDrivePath", "Path", value);
            }
        }

        public static string NetworkDomainName
        {
            get
            {
                return GetValue("NetworkDrivePath", "NetworkDomainName", "");
            }
            set
            {
                SetValue("NetworkDrivePath", "NetworkDomainName", value);
            }
        }

        public static string ReportType
        {
            get
            {
                return GetValue("ReportType", "Type", "");
            }
            set
            {
                SetValue("ReportType", "Type", value);
            }
        }

        /// <summary>
        /// Written as bool.ToString(), that is "True" or "False"; a missing entry counts as true.
        /// </summary>
        public static bool TubeStiffnessGraph
        {
            get
            {
                // Any stored text containing "false" in any letter case gives false, and any other
                // text gives true; for example "FALSE" gives false, while "0" or "no" give true.
                if (GetValue("SelectOption", "TubeStiffnessGraph", "True").ToLower().Contains("false"))
                    return false;
                else
                    return true;
            }
            set
            {
                SetValue("SelectOption", "TubeStiffnessGraph", value.ToString());
            }
        }

        /// <summary>
        /// Uses the same parsing as TubeStiffnessGraph, but its default is "False", so a missing
        /// entry counts as false.
        /// </summary>
        public static bool TubeStiffnessConfidenceIntervals
        {
            get
            {
                if (GetValue("SelectOption", "TubeStiffnessConfidenceIntervals", "False").ToLower().Contains("false"))
                    return false;
                else
                    return true;
            }
            set
            {
                SetValue("SelectOption", "TubeStiffnessConfidenceIntervals", value.ToString());
            }
        }

        /// <summary>
        /// Defaults to true when missing, like TubeStiffnessGraph.
        /// </summary>
        public static bool CustomerSignature
        {
            get
            {
                if (GetValue("SelectOption", "CustomerSignature", "True").ToLower().Contains("false"))
                    return false;
                else
                    return true;
            }
            set
            {
                SetValue("SelectOption", "CustomerSignature", value.ToString());
            }
        }

        /// <summary>
        /// Defaults to false when missing, like TubeStiffnessConfidenceIntervals.
        /// </summary>
        public static bool WitnessSignature
        {
            get
            {
                if (GetValue("SelectOption", "WitnessSignature", "False").ToLower().Contains("false"))
                    return false;
                else
                    return true;
            }
            set
            {
                SetValue("SelectOption", "WitnessSignature", value.ToString());
            }
        }

        #endregion PropertyToIniFile
    }


    #endregion "Settings.ini"
}
