/*
 * Reads and writes report and general options as strings in a Settings.ini file under the common
 * application data path. The static constructor runs the inIFile getter once, which creates the
 * file if it is missing, and caches the result in iniFile. GetValue and SetValue then work on that
 * cached object. Each typed property maps to one section and key, and the boolean ones turn stored
 * text back into true or false.
 */
using System;
using DPI;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using SOLRELIO.DortaTro;
using NLog;

namespace DalraLor
{
    public class ReportSettings
    {
        static ReportSettings()
        {
            // Caches the IniFile once; later reads of inIFile build a fresh IniFile instead of
            // returning this field.
            iniFile = inIFile;
        }
        protected static IniFile iniFile;
        public static IniFile inIFile
        {
            get
            {
                string filePath = SnapOnApplication.GetCommonAppDataPath("") + @"\" + "Settings.ini";
                if(File.Exists(filePath) == false)
                {
                    // Append mode creates the missing file, and closing it at once leaves it
                    // empty, using UTF-16 encoding.
                    StreamWriter sWriter = new StreamWriter(filePath, true, Encoding.Unicode);
                    sWriter.Close();   
                }
                return new IniFile(filePath);
            }
            set
            {
                // Replaces the cached object used by GetValue and SetValue, so later reads and
                // writes go to the new file.
                iniFile = value;
            }
        }        
        public static string GetValue(string section, string key, string defaultValue = "")
        {
            string value = iniFile.ReadValue(section, key);
            // Surrounding whitespace is removed, so a value made only of spaces falls back to
            // defaultValue just like a missing key.
            value = value.Trim();
            if (string.IsNullOrEmpty(value))
                value = defaultValue;
            return value;
        }
        public static  void SetValue(string section, string key, string value)
        {
                iniFile.WriteValue(section, key, Convert.ToString(value));
        }

        public static string ReportType
        {
            get
            {
                return GetValue("Report", "Format");                
            }
            set
            {
                SetValue("Report", "Format", value.ToString());
            }
        }

        public static string LanguageType
        {
            get
            {
                return GetValue("General", "Language");
            }
            set
            {
                SetValue("General", "Language", value);
            }
        }

        public static bool TubeStiffnessGraph
        {
            get
            {
                // Any stored text containing false in any case gives false, and anything else,
                // such as yes or 0, gives true. A missing key reads the default True, so the graph
                // stays on until turned off.
                if (GetValue("SelectOption", "TubeStiffnessGraph", "True").ToLower().Contains("false"))
                    return false;
                return true;                
            }
            set
            {
                SetValue("SelectOption", "TubeStiffnessGraph", value.ToString());
            }
        }
        public static bool TubeStiffnessConfidenceIntervals
        {
            get
            {
                // The default here is False, so a missing key gives false.
                if (GetValue("SelectOption", "TubeStiffnessConfidenceIntervals", "False").ToLower().Contains("false"))
                    return false;
                return true;
            }
            set
            {
                SetValue("SelectOption", "TubeStiffnessConfidenceIntervals", value.ToString());
            }
        }
        public static bool CustomerSignature
        {
            get
            {
                if (GetValue("SelectOption", "CustomerSignature", "True").ToLower().Contains("false"))
                    return false;
                return true;                
            }
            set
            {
                SetValue("SelectOption", "CustomerSignature", value.ToString());
            }
        }
        public static bool WitnessSignature
        {
            get
            {
                if (GetValue("SelectOption", "WitnessSignature", "False").ToLower().Contains("false"))
                    return false;
                return true;                
            }
            set
            {
                SetValue("SelectOption", "WitnessSignature", value.ToString());
            }
        }
    }
}
