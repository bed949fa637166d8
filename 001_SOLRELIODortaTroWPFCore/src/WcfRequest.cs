/*
 * Wire form of a request, carrying an untyped Data payload, a timestamp and a validity flag, with
 * copies to and from DataAccess.Request.
 */
using System;
using System.Runtime.Serialization;
using DataAccess = DPI.DataAccess;

namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// Data, TimeStamp and IsValid are marked DataMember, so under DataContractSerializer they
    /// cross the wire.
    /// </summary>
    [DataContract]
    public class WcfRequest
    {
        object _Data;
        /// <summary>
        /// New requests start at DateTime.MinValue and valid, but objects built by
        /// DataContractSerializer skip these initializers.
        /// </summary>
        DateTime _TimeStamp = DateTime.MinValue;
        bool _IsValid = true;

        /// <summary>
        /// Because Data is typed object, DataContractSerializer can send it only when its runtime
        /// type is known to the contract.
        /// </summary>
        [DataMember]
        public object Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        [DataMember]
        public DateTime TimeStamp
        {
            get { return _TimeStamp; }
            set { _TimeStamp = value; }
        }

        [DataMember]
        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }

        public WcfRequest()
        {
        }

        public WcfRequest(object data, DateTime timeStamp, bool isValid)
        {
            _Data = data;
            _TimeStamp = timeStamp;
            _IsValid = isValid;
        }

        /// <summary>
        /// Data is assigned, not copied, so a reference-type payload ends up shared by both
        /// objects.
        /// </summary>
        public DataAccess.Request CloneToRequest()
        {
            return new DataAccess.Request
            {
                Data = this.Data,
                IsValid = this.IsValid,
                TimeStamp = this.TimeStamp
            };
        }


        static public WcfRequest CloneToWcfRequest(DataAccess.Request request)
        {
            return new WcfRequest
            {
                Data = request.Data,
                IsValid = request.IsValid,
                TimeStamp = request.TimeStamp
            };
        }
    }
}
