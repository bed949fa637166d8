/*
 * Declares the COM-visible launch interface and the shared delegate and enum types the scheduler
 * uses: callbacks for task-list changes, task status with progress, text replies and history
 * refresh, plus tree-node kinds and search timing modes.
 */
using System.Runtime.InteropServices;
using Velledex.AMS.Public.ComLineLauncher.Interop;
using SOLRELIO.DortaTro.WPFCore;

namespace MVScheduler
{
    /// <summary>
    /// ComVisible with a fixed Guid exposes this interface to COM under a stable identifier, so
    /// changing the Guid breaks COM clients already bound to it.
    /// </summary>
    [ComVisible(true)]
    [Guid("71621911-AEC7-42B5-957A-95585E7ACE8D")]
    public interface IAMSComLaunch : SnapOnLaunchInterface
    {
        void AddTasktoSchedule(string AMSDataUserName, string Amsdata);
    }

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
