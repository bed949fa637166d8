/*
 * Pumps a Win32 message loop for a COM server on the thread that calls Run, and stops it by
 * posting WM_QUIT to _MainThreadID. Run rejects a second concurrent call and calls the
 * PreMessageLoop hook. It pumps until GetMessage returns false, then revokes the registered class
 * object and disposes the collection timer. Lock and Unlock keep an atomic reference count, and
 * dropping to zero ends the loop; Exit ends it unconditionally. This class never assigns
 * _MainThreadID, _CookieObj or _GCTimer, so derivatives must.
 */
using System;
using System.Threading;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;

namespace MeterVerification
{
    public class COMServer
    {
        protected bool _IsRunning;

        /// <summary>
        /// Unlock and Exit post WM_QUIT here, so it must identify the thread running
        /// RunMessageLoop.
        /// </summary>
        protected uint _MainThreadID;

        protected int _LockCount;

        protected Timer _GCTimer;

        protected uint _CookieObj;

        /// <summary>
        /// Matches the TimerCallback signature so it can drive _GCTimer.
        /// </summary>
        protected static void GarbageCollect(object stateInfo)
        {
            GC.Collect();
        }

        protected virtual void PreMessageLoop()
        {
            // Empty virtual method to be implemented in derivatives
        }

        protected void RunMessageLoop()
        {
            // execute the message loop
            SOLRELIO.DortaTro.WPFCore.COMWrapper.MSG _MSG;
            // GetMessage returns false once WM_QUIT is retrieved, which ends the loop.
            while (NativeMethod.GetMessage(out _MSG, IntPtr.Zero, 0, 0))
            {
                NativeMethod.TranslateMessage(ref _MSG);
                NativeMethod.DispatchMessage(ref _MSG);
            }
        }

        protected void PostMessageLoop()
        {
            // A zero cookie means no class object was registered, so there is nothing to revoke.
            if (_CookieObj != 0)
            {
                COMNative.CoRevokeClassObject(_CookieObj);
            }
            // dispose of the garbage collection timer
            if (_GCTimer != null)
            {
                _GCTimer.Dispose();
            }
            // make sure everything is done
            Thread.Sleep(1000);
        }

        #region Public Methods
        public void Run()
        {
            // Only the flag check is locked; a concurrent caller returns at once instead of
            // waiting.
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
                // Cleared even if the loop throws, so Run can be called again afterwards.
                _IsRunning = false;
            }
        }

        public int Lock()
        {
            return Interlocked.Increment(ref _LockCount);
        }

        public int Unlock()
        {
            int nLockCount = Interlocked.Decrement(ref _LockCount);
            // Two Locks then two Unlocks go 2→1→0, and only the second Unlock posts WM_QUIT; an
            // Unlock without a prior Lock gives -1 and posts nothing.
            if (nLockCount == 0)
            {
                NativeMethod.PostThreadMessage(_MainThreadID, NativeMethod.WM_QUIT, UIntPtr.Zero, IntPtr.Zero);
            }
            return nLockCount;
        }

        public void Exit()
        {
            NativeMethod.PostThreadMessage(_MainThreadID, NativeMethod.WM_QUIT, UIntPtr.Zero, IntPtr.Zero);
        }

        public int GetLockCount()
        {
            return this._LockCount;
        }
        #endregion

        protected object _SyncRoot = new Object();
    }
}
