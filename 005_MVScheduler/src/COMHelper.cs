using System;
using Microsoft.Win32;

namespace MVScheduler
{
    /// <summary>
    /// Registry work of regasm for an out-of-process (LocalServer32) COM class: the AMSComLaunch
    /// ComRegisterFunction/ComUnregisterFunction of 005 and 003 call it, so "regasm MVScheduler.exe"
    /// (or MeterVerification.exe) registers that executable, the class's own, as the local server AMS starts.
    /// </summary>
    public static class COMHelper
    {
        /// <summary>
        /// regasm has written HKCR\CLSID\{clsid} with an InprocServer32 key (mscoree.dll); the class lives
        /// in its executable instead, so that key is replaced by LocalServer32 naming the executable.
        /// </summary>
        public static void RegasmRegisterLocalServer(Type t)
        {
            if (t == null)
                throw new ArgumentNullException("t");

            using (RegistryKey keyCLSID = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + t.GUID.ToString("B"), true))
            {
                if (keyCLSID == null)
                    throw new InvalidOperationException("CLSID key of " + t.FullName + " not found; run regasm first");

                keyCLSID.DeleteSubKeyTree("InprocServer32", false);

                using (RegistryKey subkey = keyCLSID.CreateSubKey("LocalServer32"))
                {
                    subkey.SetValue("", t.Assembly.Location, RegistryValueKind.String);
                }
            }
        }

        /// <summary>
        /// Removes the whole HKCR\CLSID\{clsid} key of the class (regasm /u leaves LocalServer32 behind).
        /// </summary>
        public static void RegasmUnregisterLocalServer(Type t)
        {
            if (t == null)
                throw new ArgumentNullException("t");

            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + t.GUID.ToString("B"), false);
        }
    }
}
