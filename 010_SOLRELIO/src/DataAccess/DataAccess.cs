using System;

namespace DPI.DataAccess
{
    /// <summary>
    /// One frame exchanged on a channel, kept for the traffic view.
    /// </summary>
    [Serializable]
    public class IOBuffer
    {
        public IOBuffer()
        {
            // Local time of creation, which the tick-range traffic query filters on. A new buffer
            // never has a null request or response.
            DateTime = DateTime.Now;
            RequestData = new Request();
            ResponseData = new Response();
        }

        public long ID { get; set; }
        public int Address { get; set; }
        public DateTime DateTime { get; set; }
        public Request RequestData { get; set; }
        public Response ResponseData { get; set; }
    }

    [Serializable]
    public class Request
    {
        public object Data { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool IsValid { get; set; }
    }

    [Serializable]
    public class Response
    {
        public object Data { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool IsValid { get; set; }
    }
}
