using System;

namespace SOLRELIO.Common
{
    /// <summary>
    /// Carries the priority, retry count and session of one read or write request.
    /// </summary>
    [Serializable]
    public class OperationContext
    {
        public OperationContext()
        {
            Priority = 4;
            NumberOfRetry = 3;
            SessionID = Guid.Empty;
        }

        public int Priority { get; set; }

        public int NumberOfRetry { get; set; }

        public Guid SessionID { get; set; }
    }
}
