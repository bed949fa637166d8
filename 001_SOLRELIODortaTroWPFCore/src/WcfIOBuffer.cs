/*
 * Wire form of an I/O buffer holding an ID, an address, a timestamp, and request and response
 * parts. It converts both ways to DataAccess.IOBuffer, passing the parts through the request and
 * response types' own clone helpers.
 */
using System;
using System.Runtime.Serialization;
using DataAccess = DPI.DataAccess;

namespace SOLRELIO.DortaTro.WPFCore
{
    [DataContract]
    public class WcfIOBuffer
    {
        Int64 _ID;
        Int32 _Address;
        DateTime _DateTime;
        WcfRequest _RequestData;
        WcfResponse _ResponseData;

        [DataMember]
        public Int64 ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        [DataMember]
        public int Address
        {
            get { return _Address; }
            set { _Address = value; }
        }


        [DataMember]
        public DateTime DateTime
        {
            get { return _DateTime; }
            set { _DateTime = value; }
        }

        [DataMember]
        public WcfRequest RequestData
        {
            get { return _RequestData; }
            set { _RequestData = value; }
        }

        [DataMember]
        public WcfResponse ResponseData
        {
            get { return _ResponseData; }
            set { _ResponseData = value; }
        }

        /// <summary>
        /// Request and response start as empty objects, so CloneToIOBuffer can call their helpers
        /// directly unless a caller has set either to null.
        /// </summary>
        public WcfIOBuffer()
        {
            _RequestData = new WcfRequest();
            _ResponseData = new WcfResponse();
        }

        public DataAccess.IOBuffer CloneToIOBuffer()
        {
            return new DataAccess.IOBuffer
            {
                Address = this.Address,
                ID = this.ID,
                RequestData = this.RequestData.CloneToRequest(),
                ResponseData = this.ResponseData.CloneToResponse()
            };
        }

        /// <summary>
        /// buffer and both of its parts must be non-null, since each helper reads members from
        /// them, while Address and ID are copied as they are.
        /// </summary>
        static public WcfIOBuffer CloneToWcfItem(DataAccess.IOBuffer buffer)
        {
            return new WcfIOBuffer
            {
                Address = buffer.Address,
                ID = buffer.ID,
                RequestData = WcfRequest.CloneToWcfRequest(buffer.RequestData),
                ResponseData = WcfResponse.CloneToWcfResponse(buffer.ResponseData)
            };
        }
    }
}
