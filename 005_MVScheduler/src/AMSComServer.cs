/*
 * Holds one process-wide instance of a COM local server. Before the message loop starts, it
 * registers a class factory, resumes activation, records the loop thread and starts a periodic
 * timer.
 */
using System;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;

namespace MVScheduler
{
    public class AMSComServer : COMServer
    {
        private static AMSComServer _Instance = new AMSComServer();

        /// <summary>
        /// Gets this instance.
        /// </summary>
        public static AMSComServer Instance { get { return _Instance; } }

        /// <summary>
        /// Constructor
        /// </summary>
        private AMSComServer()
        {
        }

        /// <summary>
        /// Registers with COM
        /// </summary>
        protected override void PreMessageLoop()
        {
            var clsid = new Guid("F7516622-1B4F-4207-A915-7876F6A039EE");

            // The factory is registered suspended, so COM hands out no objects until
            // CoResumeClassObjects succeeds. MULTIPLEUSE lets one registered factory serve several
            // clients.
            int hr = COMNative.CoRegisterClassObject(ref clsid, new ComLaunchClassFactory(), CLSCTX.LOCAL_SERVER, REGCLS.MULTIPLEUSE | REGCLS.SUSPENDED, out _CookieObj);
            if (hr != 0)
                throw new ApplicationException("CoRegisterClassObject failed w/err 0x" + hr.ToString("X"));

            hr = COMNative.CoResumeClassObjects();
            if (hr != 0)
            {
                // A failed resume revokes the registration made above, using the cookie that
                // CoRegisterClassObject filled in, before throwing.
                if (_CookieObj != 0)
                    COMNative.CoRevokeClassObject(_CookieObj);

                throw new ApplicationException("CoResumeClassObjects failed w/err 0x" + hr.ToString("X"));
            }

            _MainThreadID = NativeMethod.GetCurrentThreadId();
            _LockCount = 0;

            // The GarbageCollect callback runs after 5000 ms and then every 5000 ms on a
            // thread-pool thread.
            _GCTimer = new System.Threading.Timer(new System.Threading.TimerCallback(GarbageCollect), null, 5000, 5000);
        }
    }
}
