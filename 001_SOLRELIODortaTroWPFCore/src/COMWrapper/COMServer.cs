/*
 * Runs a Win32 message loop that keeps a COM server process alive until its lock count reaches
 * zero. Run admits one caller at a time, calls the PreMessageLoop hook, and pumps messages. It
 * then always runs PostMessageLoop, which revokes the class-object registration held in _CookieObj
 * and disposes _GCTimer. Unlock posts WM_QUIT to the thread in _MainThreadID once the count
 * reaches zero, and that ends the loop.
 */
using System;
using System.Threading;

namespace SOLRELIO.DortaTro.WPFCore.COMWrapper
{
    public class COMServer
    {
        protected bool _IsRunning = false;
        protected uint _MainThreadID;
        protected int _LockCount;
        protected Timer _GCTimer;
        protected uint _CookieObj;

        /// <summary>
        /// The signature matches TimerCallback, so this method can serve as the callback for
        /// _GCTimer.
        /// </summary>
        protected static void GarbageCollect(object stateInfo)
        {
            GC.Collect();
        }

        protected virtual void PreMessageLoop()
        {
        }

        protected void RunMessageLoop()
        {
            MSG msg;
            // The loop ends when GetMessage returns false, which for the Win32 call means WM_QUIT
            // was retrieved.
            while (NativeMethod.GetMessage(out msg, IntPtr.Zero, 0, 0))
            {
                NativeMethod.TranslateMessage(ref msg);
                NativeMethod.DispatchMessage(ref msg);
            }
        }

        protected void PostMessageLoop()
        {
            // A cookie of zero means there is no registration to revoke.
            if (_CookieObj != 0)
            {
                COMNative.CoRevokeClassObject(_CookieObj);
            }

            if (_GCTimer != null)
            {
                _GCTimer.Dispose();
            }
            Thread.Sleep(1000);
        }

        protected object _SyncRoot = new object();
        public void Run()
        {
            lock (_SyncRoot)
            {
                if (_IsRunning)
                {
                    return;
                }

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
                // This is reset outside the lock, and only after PostMessageLoop, including its
                // one-second sleep, has finished.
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
            // Example: two Lock calls give 2, and the second Unlock then returns 0 and posts
            // WM_QUIT.
            if (ret == 0)
            {
                NativeMethod.PostThreadMessage(_MainThreadID, WindowMessages.WM_QUIT,
                    UIntPtr.Zero, IntPtr.Zero);
            }
            return ret;
        }

        public int GetLockCount()
        {
            return _LockCount;
        }
    }
}
