/*
 * COM class factory that creates AMSComLaunch objects. CreateInstance rejects aggregation, accepts
 * only ClassId, IDispatch or IUnknown as the requested id, and returns the new object's
 * IAMSComLaunch pointer. LockServer does nothing and reports success.
 */
using System;
using System.Runtime.InteropServices;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;

namespace MVScheduler
{
    public class ComLaunchClassFactory: IClassFactory
    {
        public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;

            if (IntPtr.Zero != pUnkOuter)
                Marshal.ThrowExceptionForHR(NativeMethod.CLASS_E_NOAGGREGATION);

            if (riid == new Guid(AMSComLaunch.ClassId) // My CoClassInterface
                || riid == new Guid("00020400-0000-0000-C000-000000000046") // IDispatch
                || riid == new Guid("00000000-0000-0000-C000-000000000046")) // IUnknown
            {
                // Note:  We are assuming at this point that AMSComLaunch supports the needed interfaces like IAMSComLaunch and dispatch
                ppvObject = Marshal.GetComInterfaceForObject(new AMSComLaunch(), typeof(IAMSComLaunch));
            }
            else
                Marshal.ThrowExceptionForHR(NativeMethod.E_NOINTERFACE);
            // Each failure path throws instead of returning an HRESULT, so this line is reached
            // only on success.
            return 0;
        }

        public int LockServer(bool fLock)
        {
            return 0;
        }
    }
}
