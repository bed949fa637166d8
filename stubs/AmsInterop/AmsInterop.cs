// Stand-in for the AMS Device Manager COM interop types (host program): only the types and members
// the service (004) and the scheduler (005) name. No COM server exists here, so none is ever created.
using System.Runtime.InteropServices;

namespace Velledex.AMS.Public.AmsGenericExports.Interop
{
    /// <summary>
    /// Base interface of the AMS device-list export (_DeviceParams in 004).
    /// </summary>
    [ComImport, Guid("2C2B1B1E-0F64-4D7A-9A0C-3C1E6F0B7A11"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAbortableOperation
    {
    }

    /// <summary>
    /// The COM class behind ProgID "AMSGenericExports.DeviceParams".
    /// </summary>
    public class DeviceParams
    {
    }
}

namespace Velledex.AMS.Public.AmsAtTlb.Interop
{
    /// <summary>
    /// Sets the named items of an AMS audit-trail event.
    /// </summary>
    [ComImport, Guid("5B3E4C52-2D0A-4B0E-8E41-6A6B7C1D2E01"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IIterByName
    {
        short SetItemByName([MarshalAs(UnmanagedType.BStr)] string name, [MarshalAs(UnmanagedType.BStr)] string value);
    }

    /// <summary>
    /// The data of an AMS audit-trail event.
    /// </summary>
    [ComImport, Guid("5B3E4C52-2D0A-4B0E-8E41-6A6B7C1D2E02"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IData
    {
    }

    /// <summary>
    /// Sends an audit-trail event to the AMS server.
    /// </summary>
    [ComImport, Guid("5B3E4C52-2D0A-4B0E-8E41-6A6B7C1D2E03"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEventWriteBrokerProxy
    {
        short LogEvent([MarshalAs(UnmanagedType.Interface)] IData data);
    }
}

namespace Velledex.AMS.Public.ComLineLauncher.Interop
{
    /// <summary>
    /// The launch interface AMS calls on a registered Snap-On program.
    /// </summary>
    [ComVisible(true), Guid("5B3E4C52-2D0A-4B0E-8E41-6A6B7C1D2E04"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISnapOnLaunchInterface
    {
        void launchSnapOn(string operation, string amsdata);
    }

    /// <summary>
    /// The coclass interface of the launch interface.
    /// </summary>
    [ComVisible(true), Guid("5B3E4C52-2D0A-4B0E-8E41-6A6B7C1D2E05")]
    public interface SnapOnLaunchInterface : ISnapOnLaunchInterface
    {
    }
}
