using System.ServiceModel;
using SOLRELIO.DortaTro.WPFCore;

namespace MVScheduler
{
    /// <summary>
    /// Receives the service's one-way callbacks and hands them on as events (the main window subscribes in
    /// Refresh_Window). Callbacks run on WCF I/O threads, not on a captured synchronization context, so a
    /// subscriber that touches the UI moves to its dispatcher itself.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class ServerCallback : ICallbacks
    {
        /// <summary>
        /// Raised for every status update of a running or finished verification.
        /// </summary>
        public event MVStatusUpdateEventHandler MVStatusUpdated;

        /// <summary>
        /// Raised when the service pushes its current task list.
        /// </summary>
        public event MVCurrentHistoryRefreshEventHandler MVCurrentHistoryRefresh;

        public void MVStatusUpdate(MeterVerificationTaskDefinition mvTaskDef, string message, int progress, int status)
        {
            DPI.Log.Debug(string.Format("ServerCallback.MVStatusUpdate: {0} {1} {2} {3}", mvTaskDef == null ? "" : mvTaskDef.Name, message, progress, status));
            MVStatusUpdateEventHandler handler = MVStatusUpdated;
            if (handler != null)
            {
                handler(mvTaskDef, message, progress, status);
            }
        }

        public void MVCurrentTabRefresh(SnapOnTaskDefinitionList TaskList)
        {
            MVCurrentHistoryRefreshEventHandler handler = MVCurrentHistoryRefresh;
            if (handler != null)
            {
                handler(TaskList);
            }
        }
    }
}
