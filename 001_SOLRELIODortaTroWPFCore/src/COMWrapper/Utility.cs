/*
 * Interop declarations for hosting COM classes: the CLSCTX and REGCLS flag sets, the IClassFactory
 * interface, and the Win32 MSG and POINT layouts that COMServer's message loop fills through
 * GetMessage.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SOLRELIO.DortaTro.WPFCore.COMWrapper
{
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

    [Flags]
    public enum REGCLS : uint
    {
        /// <summary>
        /// SINGLEUSE is zero, so a bitwise test or HasFlag cannot detect it; it means none of the
        /// other bits are set.
        /// </summary>
        SINGLEUSE = 0,
        MULTIPLEUSE = 1,
        MULTI_SEPARATE = 2,
        SUSPENDED = 4,
        SURROGATE = 8
    }

    /// <summary>
    /// The GUID is the standard IID of the COM IClassFactory interface, and with ComImport the
    /// member order maps onto its vtable, so the members must keep their order.
    /// </summary>
    [ComImport]
    [ComVisible(false)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000001-0000-0000-C000-000000000046")]
    public interface IClassFactory
    {
        /// <summary>
        /// PreserveSig hands back the HRESULT as an int instead of throwing on failure codes.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CreateInstance(
            IntPtr pUnkOuter,
            ref Guid riid,
            out IntPtr ppvObject);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int LockServer(bool fLock);
    }

    public struct POINT
    {
        public POINT(int x,int y)
        {
            X = x;
            Y = y;
        }
        public int X;
        public int Y;
    }

    /// <summary>
    /// Fields follow the Win32 MSG order, so reordering them would break marshaling.
    /// </summary>
    public struct MSG
    {
        public IntPtr hWnd;       // Window handle.
        public uint message;      // 0x0100 = WM_KEYDOWN, for example
        public IntPtr wParam;     // Depends on "message"
        public IntPtr lParam;
        public uint time;
        public POINT pt;
    }
}
