using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SOLRELIO.Common
{
    /// <summary>
    /// Details of a failed or partly failed operation: status and additional text.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DiagnosticInfo
    {
        public DiagnosticInfo()
        {
            // A default DiagnosticInfo reports Good.
            StatusCode = StatusCode.Good;
        }

        public DiagnosticInfo(int statusCode)
        {
            StatusCode = new StatusCode(statusCode);
        }

        public DiagnosticInfo(StatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        public DiagnosticInfo(StatusCode statusCode, int namespaceUri, int symbolicId, string additionalInfo)
        {
            StatusCode = statusCode;
            NamespaceUri = namespaceUri;
            SymbolicId = symbolicId;
            AdditionalInfo = additionalInfo;
        }

        [DataMember]
        public StatusCode StatusCode { get; set; }

        [DataMember]
        public string AdditionalInfo { get; set; }

        [DataMember]
        public DiagnosticInfo InnerDiagnosticInfo { get; set; }

        [DataMember]
        public int LocalizedText { get; set; }

        [DataMember]
        public int NamespaceUri { get; set; }

        [DataMember]
        public int SymbolicId { get; set; }

        [DataMember]
        public string PropertyString { get; set; }

        /// <summary>
        /// Typed as object, so a value of a type the DataContract serializer does not know fails
        /// serialization.
        /// </summary>
        [DataMember]
        public object Data { get; set; }

        public override string ToString()
        {
            // The space and AdditionalInfo are added only when it is not null; an empty
            // AdditionalInfo leaves a trailing space.
            return StatusCode + (AdditionalInfo == null ? string.Empty : " " + AdditionalInfo);
        }
    }

    [Serializable]
    public class DiagnosticInfoCollection : List<DiagnosticInfo>
    {
        public DiagnosticInfoCollection()
        {
        }

        public DiagnosticInfoCollection(int capacity) : base(capacity)
        {
        }
    }
}
