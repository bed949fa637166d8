/*
 * Reads and writes values in a Windows INI file through the kernel32 profile-string functions,
 * using the stored path on every call.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace SOLRELIO.DortaTro.Service
{
    public class IniFile
    {
        /// <summary>
        /// This field is public and settable, so changing it redirects later reads and writes.
        /// </summary>
        public string path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        //Write Data to the INI File
        public void WriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        //Read data from INI file
        public string ReadValue(string Section, string Key)
        {
            // A missing section or key returns the empty default. Values longer than 1023
            // characters come back truncated to fit the 1024-character buffer.
            StringBuilder temp = new StringBuilder(1024);
            int ret = GetPrivateProfileString(Section, Key, "", temp, 1024, this.path);
            return temp.ToString();
        }
    }
}
