using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MeterVerification
{
    /// <summary>
    /// Numeric values are stable codes, so existing members must not be renumbered.
    /// </summary>
    public enum MVState
    {
        None = 0,
        Idle = 1,
        Started = 2,
        InProgress = 3,
        Completed = 4,
        Passed = 5,
        Failed = 6,
        ManualAbort = 7,
        DeviceAbort = 8,
        DeviceAbortAtStart = 9
    };

    public delegate void FinishMethodEventHandler(object sender, SOLRELIO.UI.IMethodPage currentPage);

    /// <summary>
    /// Flag values passed to COM activation calls. Members can be combined with bitwise OR.
    /// </summary>
    [Flags]
    public enum CLSCTX : uint
    {
        INPROC_SERVER = 0x1,
        INPROC_HANDLER = 0x2,
        LOCAL_SERVER = 0x4,
        INPROC_SERVER16 = 0x8,
        REMOTE_SERVER = 0x10,
        INPROC_HANDLER16 = 0x20,
        RESERVED1 = 0x40,
        RESERVED2 = 0x80,
        RESERVED3 = 0x100,
        RESERVED4 = 0x200,
        NO_CODE_DOWNLOAD = 0x400,
        RESERVED5 = 0x800,
        NO_CUSTOM_MARSHAL = 0x1000,
        ENABLE_CODE_DOWNLOAD = 0x2000,
        NO_FAILURE_LOG = 0x4000,
        DISABLE_AAA = 0x8000,
        ENABLE_AAA = 0x10000,
        FROM_DEFAULT_CONTEXT = 0x20000,
        ACTIVATE_32_BIT_SERVER = 0x40000,
        ACTIVATE_64_BIT_SERVER = 0x80000,
    }

    /// <summary>
    /// Flag values for registering a COM class object. SINGLEUSE is 0, so it counts as set in every
    /// value.
    /// </summary>
    [Flags]
    public enum REGCLS : uint
    {
        SINGLEUSE = 0,
        MULTIPLEUSE = 1,
        MULTI_SEPARATE = 2,
        SUSPENDED = 4,
        SURROGATE = 8,
    }

    /// <summary>
    /// ClassFactory for IClassFactory, confirms the requirement of interface implementation
    /// for ClassFactory.
    /// The IClassFactory interface is used to create objects of a specific class, and
    /// can also be used to control whether or not a given class is allowed to run.
    /// </summary>
    [ComImport, ComVisible(false), Guid("00000001-0000-0000-C000-000000000046"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IClassFactory
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of throwing, so callers must check it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int LockServer(bool fLock);
    }

    /// <summary>
    /// PInvoke Structure for Message
    /// </summary>
    public struct MSG
    {
        /// <summary>
        /// Field order and types follow the native message layout, and reordering them breaks
        /// marshalling.
        /// </summary>
        public IntPtr hWnd;
        public UInt32 message;
        public IntPtr wParam;
        public IntPtr lParam;
        public UInt32 time;
        public POINT pt;
    }
}
