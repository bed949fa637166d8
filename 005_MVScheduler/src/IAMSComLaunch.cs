using System.Runtime.InteropServices;
using Velledex.AMS.Public.ComLineLauncher.Interop;
using SOLRELIO.DortaTro.WPFCore;
using System;

namespace MVScheduler
{
    [ComVisible(true)]
    [Guid("71621911-AEC7-42B5-957A-95585E7ACE8D")]
    public interface IAMSComLaunch : SnapOnLaunchInterface
    {
        void AddTasktoSchedule(string AMSDataUserName, string Amsdata);
    }

    #region ClassFactory imports

    /// <summary>
    /// Standard COM IClassFactory IID, so the GUID must stay exactly this value for the runtime to
    /// match it.
    /// </summary>
    [ComImport, Guid("00000001-0000-0000-c000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false)]
    public interface IClassFactory
    {
        /// <summary>
        /// PreserveSig keeps the raw HRESULT as the return value instead of turning failures into
        /// exceptions.
        /// </summary>
        [PreserveSig]
        int CreateInstance([In] IntPtr pUnkOuter, [In] ref Guid riid, out IntPtr ppvObject);
        [PreserveSig]
        int LockServer([In] bool fLock);
    }
    #endregion

    #region ClassFactory2

    /// <summary>
    /// Sequential layout keeps field order identical to the native MSG struct so it can be
    /// marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public IntPtr hWnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public POINT pt;
    }

    /// <summary>
    /// Flags values combine bitwise; SINGLEUSE is zero, so it is the absence of any other flag.
    /// </summary>
    [Flags]
    public enum REGCLS : uint
    {
        SINGLEUSE = 0,
        MULTIPLEUSE = 1,
        MULTI_SEPARATE = 2,
        SUSPENDED = 4,
        SURROGATE = 8
    }
    #endregion //ClassFactory2

    #region TableUpdate
    public delegate void TaskListModifiedEventHandler();
    #endregion //TableUpdate

    #region TreeView
    public enum TreeItemType
    {
        Root = 0,
        Group = 1,
        Device = 2,
        DeviceUnderGroup = 3,
    }
    #endregion

    #region StatusUpdateEvents
    public delegate void MVStatusUpdateEventHandler(MeterVerificationTaskDefinition MVTaskDef, string statusMsg, int Progress, int taskResult);
    #endregion //StatusUpdateEvents

    #region Custom RemotingService
    public delegate void DelegateMessage(string Reply);
    #endregion

    #region SearchBox
    public enum SearchMode
    {
        Instant, Delayed
    }
    #endregion

    #region historyUpdateevent
    public delegate void MVCurrentHistoryRefreshEventHandler(SnapOnTaskDefinitionList TaskList);
    #endregion
}
