/*
 * Wire form of an operation context with retry count, priority and session ID, copied field by
 * field to and from Common.OperationContext.
 */
using System;
using System.Runtime.Serialization;

namespace SOLRELIO.DortaTro.WPFCore
{
    [DataContract]
    public class WcfOperationContext
    {
        /// <summary>
        /// The defaults of 3, 4 and Guid.Empty apply to objects built with new.
        /// DataContractSerializer runs no field initializers, so members missing from a message
        /// read as 0 and Guid.Empty.
        /// </summary>
        int _NumberOfRetry = 3;
        int _priority = 4;
        Guid _SessionID = Guid.Empty;

        [DataMember]
        public int NumberOfRetry
        {
            get { return _NumberOfRetry; }
            set { _NumberOfRetry = value; }
        }

        [DataMember]
        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        [DataMember]
        public Guid SessionID
        {
            get { return _SessionID; }
            set { _SessionID = value; }
        }

        public Common.OperationContext CloneToOperationContext()
        {
            return new Common.OperationContext
            {
                NumberOfRetry = this.NumberOfRetry,
                Priority = this.Priority,
                SessionID = this.SessionID
            };
        }

        /// <summary>
        /// operationContext must be non-null, and its three values are copied unchanged.
        /// </summary>
        static public WcfOperationContext CloneToWcfOperationContext( Common.OperationContext operationContext)
        {
            return new WcfOperationContext
            {
                NumberOfRetry = operationContext.NumberOfRetry,
                Priority = operationContext.Priority,
                SessionID = operationContext.SessionID
            };
        }
    }
}
