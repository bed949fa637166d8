/*
 * Wire form of a response with the same shape as WcfRequest: an untyped Data payload, a timestamp
 * and a validity flag, converted to and from DataAccess.Response.
 */
using System;
using System.Runtime.Serialization;
using DataAccess = DPI.DataAccess;

namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// DataMember attributes mark the properties that are serialized
    /// by the data contract serializer.
    /// </summary>
    [DataContract]
    public class WcfResponse
    {
        object _Data;
        /// <summary>
        /// These starting values hold only for objects made with new; deserialized ones get zero
        /// values for members absent from the message.
        /// </summary>
        DateTime _TimeStamp = DateTime.MinValue;
        bool _IsValid = true;

        /// <summary>
        /// Any runtime type stored in Data must be known to the data contract serializer, or
        /// sending the response fails.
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

        public WcfResponse()
        {
        }

        public WcfResponse(object data, DateTime timeStamp, bool isValid)
        {
            _Data = data;
            _TimeStamp = timeStamp;
            _IsValid = isValid;
        }

        public DataAccess.Response CloneToResponse()
        {
            return new DataAccess.Response
            {
                Data = this.Data,
                IsValid = this.IsValid,
                TimeStamp = this.TimeStamp
            };
        }

        /// <summary>
        /// response must be non-null. Data is passed by reference, so both objects then point at
        /// one payload when it is a reference type.
        /// </summary>
        static public WcfResponse CloneToWcfResponse(DataAccess.Response response)
        {
            return new WcfResponse
            {
                Data = response.Data,
                IsValid = response.IsValid,
                TimeStamp = response.TimeStamp
            };
        }
    }
}
