using System;
using System.Runtime.InteropServices;

namespace SOLRELIO.DortaTro.WPFCore.COMWrapper
{
    /// <summary>
    /// COM library calls (ole32) of the out-of-process COM servers and the AMS COM lookups.
    /// </summary>
    public static class COMNative
    {
        /// <summary>
        /// Returns an HRESULT, where 0 means the ProgID was found and clsid has been filled in. The
        /// Unicode charset passes the ProgID as UTF-16.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        public static extern int CLSIDFromProgID(string progId, ref Guid clsid);

        /// <summary>
        /// With REGCLS.SUSPENDED, clients cannot reach the class until CoResumeClassObjects is
        /// called. The returned cookie is the value CoRevokeClassObject takes.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern int CoRegisterClassObject(ref Guid clsid, [MarshalAs(UnmanagedType.Interface)] IClassFactory factory,
            CLSCTX context, REGCLS flags, out uint cookie);

        [DllImport("ole32.dll")]
        public static extern int CoResumeClassObjects();

        [DllImport("ole32.dll")]
        public static extern int CoRevokeClassObject(uint cookie);
    }

    /// <summary>
    /// The message loop (user32) and thread calls (kernel32) of the COM servers.
    /// </summary>
    public static class NativeMethod
    {
        /// <summary>
        /// GetMessage returns false once it retrieves this message, which ends a message loop. It
        /// can be sent to another thread with PostThreadMessage.
        /// </summary>
        public const uint WM_QUIT = WindowMessages.WM_QUIT;
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        /// <summary>
        /// These HRESULTs are thrown by the class factory when a create request is refused.
        /// </summary>
        public const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMessage(out MSG msg, IntPtr hWnd, uint messageFilterMin, uint messageFilterMax);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool TranslateMessage([In] ref MSG msg);

        [DllImport("user32.dll")]
        public static extern IntPtr DispatchMessage([In] ref MSG msg);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostThreadMessage(uint threadId, uint msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("kernel32")]
        public static extern uint GetCurrentThreadId();
    }

    public static class WindowMessages
    {
        public const uint WM_QUIT = 0x0012;
    }
}
