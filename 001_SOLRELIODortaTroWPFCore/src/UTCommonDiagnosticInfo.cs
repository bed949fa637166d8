namespace SOLRELIO.DortaTro.WPFCore
{
    using System;
    using System.Runtime.Serialization;
    using DPI.Util;
    using System.Collections.Generic;
    using System.Linq;
    using SOLRELIO.Common;

    /// <summary>
    ///     Serializable diagnostic information about a service operation.
    /// </summary>
    [DataContract]
    [Serializable]
    public class WcfDiagnosticInfo: IFormattable
    {
        /// <summary>
        ///     Initializes a new instance of the WcfDiagnosticInfo class.
        /// </summary>
        public WcfDiagnosticInfo()
        {
            // Every constructor makes a fresh GUID, so two instances never share a UID.
            this.UID = Guid.NewGuid();
            // Only this constructor defaults the status to Good; the others take the status given.
            this.StatusCode = WcfStatusCode.Good;
        }

        /// <summary>
        ///     Initializes a new instance of the WcfDiagnosticInfo class.
        /// </summary>
        /// <param name="statusCode">
        /// 	
        ///     The WCF Status Code of an operation.
        /// </param>
        /// <param name="nameSpaceUri">
        /// 	
        ///     The namespace of an error symbol.
        /// </param>
        /// <param name="symbolicId">
        /// 	
        ///     The symbolic Id of the error.
        /// </param>
        public WcfDiagnosticInfo(WcfStatusCode statusCode, int nameSpaceUri, int symbolicId)
        {
            this.StatusCode = statusCode;
            this.NamespaceUri = nameSpaceUri;
            this.SymbolicId = symbolicId;
            this.UID = Guid.NewGuid();
        }

        /// <summary>
        ///     Initializes a new instance of the WcfDiagnosticInfo class.
        /// </summary>
        /// <param name="statusCode">
        /// 	
        ///     The WCF Status Code of an operation.
        /// </param>
        /// <param name="nameSpaceUri">
        /// 	
        ///     The namespace of the error symbol.
        /// </param>
        /// <param name="symbolicId">
        /// 	
        ///     The symbolic Id of the error.
        /// </param>
        /// <param name="addtionalInfo">
        /// 	
        ///     Any additional infor regarding the exception.
        /// </param>
        public WcfDiagnosticInfo(WcfStatusCode statusCode, int nameSpaceUri, int symbolicId, string addtionalInfo)
        {
            this.AdditionalInfo = addtionalInfo;
            this.StatusCode = statusCode;
            this.NamespaceUri = nameSpaceUri;
            this.SymbolicId = symbolicId;
            this.UID = Guid.NewGuid();
        }

        /// <summary>
        ///     Initializes a new instance of the WcfDiagnosticInfo class.
        /// </summary>
        /// <param name="statusCode">
        /// 	
        ///     The WCF Status Code of an operation.
        /// </param>
        /// <param name="nameSpaceUri">
        /// 	
        ///     The namespace of an error symbol.
        /// </param>
        /// <param name="symbolicId">
        /// 	
        ///     The symbolic Id of the error.
        /// </param>
        public WcfDiagnosticInfo(int statusCode, int nameSpaceUri, int symbolicId)
        {
            // The int is cast to uint, so negative codes keep their bits, for example -1 becomes
            // 0xFFFFFFFF.
            this.StatusCode = new WcfStatusCode((uint)statusCode);
            this.NamespaceUri = nameSpaceUri;
            this.SymbolicId = symbolicId;
            this.UID = Guid.NewGuid();
        }

        /// <summary>
        ///     Initializes a new instance of the WcfDiagnosticInfo class.
        /// </summary>
        /// <param name="statusCode">
        /// 	
        ///     The WCF Status Code of an operation.
        /// </param>
        /// <param name="nameSpaceUri">
        /// 	
        ///     The namespace of an error symbol.
        /// </param>
        /// <param name="symbolicId">
        /// 	
        ///     The symbolic Id of the error.
        /// </param>
        /// <param name="addtionalInfo">
        /// 	
        ///     Any additional infor regarding the exception.
        /// </param>
        public WcfDiagnosticInfo(int statusCode, int nameSpaceUri, int symbolicId, string addtionalInfo)
        {
            this.StatusCode = new WcfStatusCode((uint)statusCode);
            this.NamespaceUri = nameSpaceUri;
            this.SymbolicId = symbolicId;
            this.AdditionalInfo = addtionalInfo;
            this.UID = Guid.NewGuid();
        }

        /// <summary>
        ///     Initializes a new instance of the WcfDiagnosticInfo class.
        /// </summary>
        /// <param name="statusCode">
        /// 	
        ///     The WCF Status Code of an operation.
        /// </param>
        public WcfDiagnosticInfo(WcfStatusCode statusCode)
        {
            this.StatusCode = statusCode;
            this.UID = Guid.NewGuid();
        }

        /// <summary>
        ///     Initializes a new instance of the WcfDiagnosticInfo class.
        /// </summary>
        /// <param name="statusCode">
        /// 	
        ///     The WCF Status Code of an operation.
        /// </param>
        public WcfDiagnosticInfo(int statusCode)
        {
            this.StatusCode = new WcfStatusCode((uint)statusCode);
            this.UID = Guid.NewGuid();
        }

        /// <summary>
        ///     Initializes a new instance of the WcfDiagnosticInfo class.
        /// </summary>
        /// <param name="statusCode">
        /// 	
        ///     The WCF Status Code of an operation.
        /// </param>
        /// <param name="additionalInfo">
        /// 	
        ///     Any data received as additional information.
        /// </param>
        public WcfDiagnosticInfo(WcfStatusCode statusCode, string additionalInfo)
        {
            this.StatusCode = statusCode;
            this.AdditionalInfo = additionalInfo;
            this.UID = Guid.NewGuid();
        }

        /// <summary>
        ///     Initializes a new instance of the WcfDiagnosticInfo class.
        /// </summary>
        /// <param name="statusCode">
        /// 	
        ///     The WCF Status Code of an operation.
        /// </param>
        /// <param name="additionalInfo">
        /// 	
        ///     Any data received as additional information.
        /// </param>
        public WcfDiagnosticInfo(int statusCode, string additionalInfo)
        {
            // The negative-to-uint cast applies here as well.
            this.StatusCode = new WcfStatusCode((uint)statusCode);
            this.AdditionalInfo = additionalInfo;
            this.UID = Guid.NewGuid();
        }

        /// <summary>
        ///     Gets or sets the UID. This is used for messages used to track property adds and setting.
        /// </summary>
        [DataMember]
        private Guid UID { get; set; }

        /// <summary>
        ///     Gets or sets the a string describing some property.
        /// </summary>
        [DataMember]
        public string PropertyString { get; set; }

        /// <summary>
        ///     Gets or sets the AdditionalInfo information (exception details).
        /// </summary>
        /// <value>
        ///     AdditionalInfo information.
        /// </value>
        [DataMember]
        public string AdditionalInfo { get; set; }

        /// <summary>
        ///     Gets or sets the diagnostic info returned by a service.
        /// </summary>
        [DataMember]
        public DiagnosticInfo InnerDiagnosticInfo { get; set; }

        /// <summary>
        ///     Gets or sets the WCF Status Code ofthe operation.
        /// </summary>
        /// <value>
        ///     The uint StatusCode.
        /// </value>
        [DataMember]
        public WcfStatusCode StatusCode { get; set; }

        /// <summary>
        ///     Gets or sets the NamespaceUri.
        /// </summary>
        [DataMember]
        public int NamespaceUri { get; set; }

        /// <summary>
        ///     Gets or sets the Symbolic Id of the exception, if any.
        /// </summary>
        /// <value>
        ///     The Symbolic Id of the exception, if any.
        /// </value>
        [DataMember]
        public int SymbolicId { get; set; }

        /// <summary>
        ///     Gets or sets the index of the LocalizedText.
        /// </summary>
        [DataMember]
        public int LocalizedText { get; set; }

        /// <summary>
        /// Typed object, so whatever is stored must have a type the data contract serializer can
        /// resolve on both ends.
        /// </summary>
        private object _Data;

        /// <summary>
        ///     Gets or sets the Data.
        /// </summary>
        /// <value>
        ///     The Data.
        /// </value>
        [DataMember]
        public object Data
        {
            get
            {
                return _Data;
            }

            set
            {
                _Data = value;
            }
        }

        /// <summary>
        ///     Convert the string representation of the diagnostic info.
        /// </summary>
        /// <param name="format">
        /// 	
        ///     The format to use.
        ///     -or- 
        ///     A null reference (Nothing in Visual Basic) to use the default format 
        ///     defined for the type of the System.IFormattable implementation.
        /// </param>
        /// <param name="formatProvider">
        /// 	
        ///     The provider to use to format the value.
        ///     -or- 
        ///     A null reference (Nothing in Visual Basic) to obtain the numeric 
        ///     format information from the current locale setting of the operating 
        ///     system.
        /// </param>
        /// <returns>
        /// 	
        ///     A string representation of value in the specified format.
        /// </returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Empty formats are rejected by the guard before formatting; a null format uses the
            // default format. The format value is not used for the output.
            if (format != null)
            {
                Guard.StringNotNullOrEmpty(format, "format");
            }
            if (format == null)
            {
                format = "G";
            }
            // Gives "AdditionalInfo:InnerDiagnosticInfo", with an empty string for a null part.
            return string.Format("{0}:{1}", this.AdditionalInfo, this.InnerDiagnosticInfo);
        }

        public DiagnosticInfo CloneDiagnosticInfo()
        {
            // Shallow: Data and InnerDiagnosticInfo are shared with the source, and UID is not
            // carried over.
            return new DiagnosticInfo()
            {
                AdditionalInfo = this.AdditionalInfo,
                Data = this.Data,
                InnerDiagnosticInfo = this.InnerDiagnosticInfo,
                LocalizedText = this.LocalizedText,
                NamespaceUri = this.NamespaceUri,
                PropertyString = this.PropertyString,
                StatusCode = new StatusCode((Int32) this.StatusCode.Code),
                SymbolicId = this.SymbolicId
            };
        }

        /// <summary>
        /// A null diagInfo throws.
        /// </summary>
        public static WcfDiagnosticInfo CloneToWcfDiagnosticInfo(DiagnosticInfo diagInfo)
        {
            // The parameterless constructor makes a new UID, so the copy never keeps an identity
            // from the source.
            return new WcfDiagnosticInfo()
            {
                AdditionalInfo = diagInfo.AdditionalInfo,
                Data = diagInfo.Data,
                InnerDiagnosticInfo = diagInfo.InnerDiagnosticInfo,
                LocalizedText = diagInfo.LocalizedText,
                NamespaceUri = diagInfo.NamespaceUri,
                PropertyString = diagInfo.PropertyString,
                StatusCode = WcfStatusCode.CloneToWcfStatusCode(diagInfo.StatusCode),
                SymbolicId = diagInfo.SymbolicId
            };
        }
    }

    [CollectionDataContract]
    [Serializable]
    public class WcfDiagnosticInfoCollection : List<WcfDiagnosticInfo>
    {
        /// <summary>
        /// Initializes a new instance of the DiagnosticInfoCollection class.
        /// </summary>
        public WcfDiagnosticInfoCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DiagnosticInfoCollection class.
        /// </summary>
        /// <param name="collection">The collection.</param>
        public WcfDiagnosticInfoCollection(IEnumerable<WcfDiagnosticInfo> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DiagnosticInfoCollection class.
        /// </summary>
        /// <param name="capacity">The capacity.</param>
        public WcfDiagnosticInfoCollection(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// Implicit conversion from an array; a null array is rejected by the guard.
        /// </summary>
        public static implicit operator WcfDiagnosticInfoCollection(WcfDiagnosticInfo[] values)
        {
            Guard.ArgumentNotNull(values, "values");
            return ToDiagnosticInfoCollection(values);
        }

        /// <summary>
        /// Converts to array.
        /// </summary>
        /// <param name="values">The value.</param>
        public static WcfDiagnosticInfoCollection ToDiagnosticInfoCollection(WcfDiagnosticInfo[] values)
        {
            Guard.ArgumentNotNull(values, "values");
            // After the guard a null value has already been rejected, so the empty-collection
            // return only runs if the guard lets null through.
            if (values != null)
            {
                return new WcfDiagnosticInfoCollection(values);
            }
            return new WcfDiagnosticInfoCollection();
        }

        /// <summary>
        /// Null entries stay null, so the positions match the source list.
        /// </summary>
        public DiagnosticInfoCollection CloneToDiagnosticInfoCollection()
        {
            var retVal = new DiagnosticInfoCollection();
            foreach(WcfDiagnosticInfo wdiagInfo in this)
            {
                DiagnosticInfo dinfo = null;
                if (wdiagInfo != null)
                {
                    dinfo = wdiagInfo.CloneDiagnosticInfo();
                }
                retVal.Add(dinfo);
            }
            return retVal;
        }

        /// <summary>
        /// Capacity is presized from Count, and null entries are kept to keep indices aligned; a
        /// null argument throws at Count.
        /// </summary>
        public static WcfDiagnosticInfoCollection CloneToWcfDiagnosticInfoCollection(DiagnosticInfoCollection diagInfoCollection)
        {
            var retVal = new WcfDiagnosticInfoCollection(diagInfoCollection.Count);
            foreach (var dinfo in diagInfoCollection as DiagnosticInfoCollection)
            {
                if (dinfo != null)
                {
                    var wdiagInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(dinfo);
                    retVal.Add(wdiagInfo);
                }
                else
                {
                    retVal.Add(null);
                }
            }
            return retVal;
        }

        public static WcfDiagnosticInfo[] CloneToWcfDiagnosticInfoArray(DiagnosticInfoCollection diagInfoCollection)
        {
            return CloneToWcfDiagnosticInfoCollection(diagInfoCollection).ToArray();
        }
    }
}
