using System;
using System.ServiceModel;
using SOLRELIO.DortaTro.WPFCore;


namespace SOLRELIO.DortaTro.Client
    {
    /// <summary>
    /// Callbacks run on I/O threads instead of a captured synchronization context, so a console
    /// with no message loop still receives them.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class Callbacks : ICallbacks
        {
        #region http://www.codeproject.com/KB/WCF/DUPLEXNETWORKDATABASE.aspx

        /// <summary>
        /// Only the task name is printed; message, progress and status are ignored.
        /// </summary>
        public void MVStatusUpdate(MeterVerificationTaskDefinition mvTaskDef, string message, int progress, int status)
            {
            System.Console.WriteLine("Callback Received: {0}",
                mvTaskDef.Name);
            }

        /// <summary>
        /// cause all client applications to refresh the tasks in the specified tasklist
        /// </summary>
        /// <param name="tasklist">tasklist whose tasks will get refreshed</param>
        public void MVCurrentTabRefresh(SnapOnTaskDefinitionList tasklist)
            {
            }

        #endregion
        }
    }
