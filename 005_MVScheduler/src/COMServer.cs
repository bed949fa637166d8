/*
 * Runs a Win32 message loop that keeps a COM local server alive for as long as objects hold locks
 * on it. Run allows only one loop at a time: it calls the PreMessageLoop hook, pumps messages
 * until WM_QUIT arrives, then runs PostMessageLoop cleanup. Lock and Unlock adjust a shared
 * counter atomically; when Unlock brings it to zero, or when Exit is called, WM_QUIT is posted to
 * _MainThreadID, which ends the loop.
 */
using System;
using System.Threading;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;

namespace MVScheduler
{
    public class COMServer
    {
        protected object _SyncRoot = new object();
        protected bool _IsRunning = false;
        protected uint _MainThreadID = 0;
        protected int _LockCount = 0;
        protected System.Threading.Timer _GCTimer = null;
        protected uint _CookieObj = 0;

        static protected void GarbageCollect(object stateInfo)
        {
            GC.Collect();
        }

        virtual protected void PreMessageLoop() { }

        protected void RunMessageLoop()
        {
            MSG msg;
            // GetMessage returns false once it retrieves WM_QUIT, and that ends the loop.
            while (NativeMethod.GetMessage(out msg, IntPtr.Zero, 0, 0))
            {
                NativeMethod.TranslateMessage(ref msg);
                NativeMethod.DispatchMessage(ref msg);
            }
        }

        protected void PostMessageLoop()
        {
            // A zero cookie means no class object was registered, so there is nothing to revoke.
            if (0 != _CookieObj)
                COMNative.CoRevokeClassObject(_CookieObj);

            if (_GCTimer != null)
                _GCTimer.Dispose();

            Thread.Sleep(1000);
        }

        public void Run()
        {
            lock (_SyncRoot)
            {
                // The check and the set happen under _SyncRoot, so a concurrent second caller
                // returns at once instead of starting a second loop.
                if (true == _IsRunning)
                    return;
                _IsRunning = true;
            }

            try
            {
                PreMessageLoop();
                try
                {
                    RunMessageLoop();
                }
                finally
                {
                    PostMessageLoop();
                }
            }
            finally
            {
                _IsRunning = false;
            }
        }

        public int Lock()
        {
            return Interlocked.Increment(ref _LockCount);
        }

        public int Unlock()
        {
            int ret = Interlocked.Decrement(ref _LockCount);
            // Only the decrement that reaches zero posts WM_QUIT; for example, two objects lock to
            // 2, and the second Unlock reaching 0 stops the loop.
            if (0 == ret)
                NativeMethod.PostThreadMessage(_MainThreadID, WindowMessages.WM_QUIT, UIntPtr.Zero, IntPtr.Zero);
            return ret;
        }

        public void Exit()
        {
            NativeMethod.PostThreadMessage(_MainThreadID, WindowMessages.WM_QUIT, UIntPtr.Zero, IntPtr.Zero);
        }

        public int GetLockCount()
        {
            return _LockCount;
        }
    }
}
