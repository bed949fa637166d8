using System;
using System.Runtime.InteropServices;
using DPI;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;
using Velledex.AMS.Public.ComLineLauncher.Interop;

namespace MeterVerification
{
    /// <summary>
    /// The out-of-process COM server AMS launches the program through: Run registers the launch
    /// class (AMSComLaunch) and runs the message loop until AMS has handed over the device
    /// (launchSnapOn) or Exit is called.
    /// </summary>
    public class AMSComServer : COMServer
    {
        private static readonly AMSComServer _Instance = new AMSComServer();

        public static AMSComServer Instance
        {
            get { return _Instance; }
        }

        private AMSComServer()
        {
        }

        protected override void PreMessageLoop()
        {
            Guid clsid = new Guid(AMSComLaunch.ClassId);
            int hr = COMNative.CoRegisterClassObject(ref clsid, new ComLaunchClassFactory(), SOLRELIO.DortaTro.WPFCore.COMWrapper.CLSCTX.LOCAL_SERVER,
                SOLRELIO.DortaTro.WPFCore.COMWrapper.REGCLS.MULTIPLEUSE | SOLRELIO.DortaTro.WPFCore.COMWrapper.REGCLS.SUSPENDED, out _CookieObj);
            if (hr != 0)
                throw new ApplicationException("CoRegisterClassObject failed w/err 0x" + hr.ToString("X"));

            hr = COMNative.CoResumeClassObjects();
            if (hr != 0)
            {
                if (_CookieObj != 0)
                    COMNative.CoRevokeClassObject(_CookieObj);
                throw new ApplicationException("CoResumeClassObjects failed w/err 0x" + hr.ToString("X"));
            }

            _MainThreadID = NativeMethod.GetCurrentThreadId();
            _LockCount = 0;
            _GCTimer = new System.Threading.Timer(GarbageCollect, null, 5000, 5000);
        }
    }

    /// <summary>
    /// The class factory of AMSComLaunch.
    /// </summary>
    public class ComLaunchClassFactory : SOLRELIO.DortaTro.WPFCore.COMWrapper.IClassFactory
    {
        public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            if (IntPtr.Zero != pUnkOuter)
                Marshal.ThrowExceptionForHR(NativeMethod.CLASS_E_NOAGGREGATION);

            if (riid == new Guid(AMSComLaunch.ClassId)
                || riid == typeof(ISnapOnLaunchInterface).GUID
                || riid == new Guid("00020400-0000-0000-C000-000000000046") // IDispatch
                || riid == new Guid("00000000-0000-0000-C000-000000000046")) // IUnknown
            {
                ppvObject = Marshal.GetComInterfaceForObject(new AMSComLaunch(), typeof(ISnapOnLaunchInterface));
            }
            else
            {
                Marshal.ThrowExceptionForHR(NativeMethod.E_NOINTERFACE);
            }
            return 0;
        }

        public int LockServer(bool fLock)
        {
            return 0;
        }
    }

    /// <summary>
    /// Keeps the COM server running while an instance lives.
    /// </summary>
    [ComVisible(false)]
    public class ReferenceCountedObject
    {
        public ReferenceCountedObject()
        {
            AMSComServer.Instance.Lock();
        }

        ~ReferenceCountedObject()
        {
            AMSComServer.Instance.Unlock();
        }
    }

    /// <summary>
    /// The launch class AMS creates for the Meter Verification entry of a device's Snap-On menu:
    /// launchSnapOn hands over the device as XML (PROTOCOL, AMSTAG, PLANTSERVERNAME, AMSUSERNAME,
    /// OPCMONIKER, HART_DEVICE_TYPE/REVISION or DEVICE_TYPE_ID/DEVICE_REVISION), kept in AMSdata,
    /// and ends the wait in AMSComServer.Run.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid(AMSComLaunch.ClassId)]
    [ComVisible(true)]
    public class AMSComLaunch : ReferenceCountedObject, SnapOnLaunchInterface
    {
        internal const string ClassId = "8C5B2E47-3D1F-4A69-9E0B-5F7A1C2D3E48";

        public static string AMSdata { get; private set; }

        /// <summary>Run by regasm: registers this executable as the class's local server, as 005's launch class does.</summary>
        [ComRegisterFunction]
        public static void Register(Type t)
        {
            MVScheduler.COMHelper.RegasmRegisterLocalServer(t);
        }

        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            MVScheduler.COMHelper.RegasmUnregisterLocalServer(t);
        }

        public void launchSnapOn(string operation, string amsdata)
        {
            Log.Debug(string.Format("launchSnapOn: operation = {0}, amsdata = {1}", operation, amsdata));
            AMSdata = amsdata;
            AMSComServer.Instance.Exit();
        }
    }
}
