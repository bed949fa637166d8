using Opc;
using System;
using System.Collections.Generic;
using System.Windows.Interop;
using Common = SOLRELIO.Common;
using ResultID = Opc.ResultID;
using StatusCode = SOLRELIO.Common.StatusCode;
using DataAccess = DPI.DataAccess;
using Net = SOLRELIO.Network;
using HiPerfTimer = DPI.Util.HiPerfTimer;
using Guard = DPI.Util.Guard;
using System.Runtime.InteropServices;
using DPI;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Channel that queues requests and runs them one at a time on the base class's worker thread
    /// (Run), sending raw HART byte frames or OPC group reads and writes to the proxy server for
    /// this device tag.
    /// </summary>
    public class AMSChannelMaster : DataAccess.ChannelBase
    {
        /// <summary>
        /// The user32 imports let ExecuteQuerySync pump the calling thread's message queue while it
        /// waits for the worker.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PeekMessage(
            ref MSG lpMsg, Int32 hwnd,
            Int32 wMsgFilterMin, Int32 wMsgFilterMax, PeekMessageOption wRemoveMsg);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool TranslateMessage(
            ref MSG lpMsg);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int DispatchMessage(
            ref MSG lpMsg);

        private OPCClientgroupCollection _OPCClientgroupCollection = new OPCClientgroupCollection();        

        #region Public Variables
        private string _AMSTag;
        public OPCProxyServer _Server;
        /// <summary>
        /// Set to true when ExecuteQuerySync stops waiting because its timer expired; cleared again
        /// before it returns.
        /// </summary>
        public bool DelayedResponse = false;
        #endregion Public Variables

        #region Constructors
        public AMSChannelMaster(string deviceTag)
        {
            _Server = new OPCProxyServer(deviceTag);
            _ConnectionProperties = null;
            _AMSTag = deviceTag;
        }

        #endregion Constructors

        #region Destructors
        ~AMSChannelMaster()
        {
        }        
        #endregion Destructors

        #region Property Accessors
        /// <summary>
        /// Shutdown releases and clears whatever collection is assigned here at that time.
        /// </summary>
        public OPCClientgroupCollection OPCClientgroupCollection
        {
            get { return _OPCClientgroupCollection; }
            set { _OPCClientgroupCollection = value; }
        }

        #endregion Property Accessors

        #region OPC Methods
        /// <summary>
        /// Runs synchronously, so the returned result is already complete. OPCClientGroup is
        /// attached only on success. One specific server code maps to 5101 and every other nonzero
        /// code stays Bad.
        /// </summary>
        public IAsyncResult ReadItems(OPCClientGroup opcClientGroup)
        {
            Common.StatusCode responseStatus = Common.StatusCode.Bad;
            AMSAsyncQueryResult result = new AMSAsyncQueryResult();            
            long hresult = _Server.ReadOPCItem(opcClientGroup);
            if (hresult == 0L)
            {
                responseStatus = Common.StatusCode.Good;
                result.OPCClientGroup = opcClientGroup;                
            }
            else {                
                responseStatus = Common.StatusCode.Bad;
                if (hresult == AMSErrorCode.HART_RAWCOMMAND_COMM_ERROR1)
                    responseStatus = new Common.StatusCode((ushort)5101); // Request is invalid one or more parameters are missing or invalid
            }
            result.Response.StatusCode = responseStatus;
            result.IsCompleted = true;
            return result;                        
        }

        /// <summary>
        /// Same contract as ReadItems, with one extra server code mapped to 5110.
        /// </summary>
        public IAsyncResult WriteItems(OPCClientGroup opcClientGroup)
        {
            Common.StatusCode responseStatus = Common.StatusCode.Bad;
            
            AMSAsyncQueryResult result = new AMSAsyncQueryResult();            
            
            long hresult = _Server.WriteOPCItem(opcClientGroup);

            if (hresult == 0L)
            {
                responseStatus = Common.StatusCode.Good;                            
                result.OPCClientGroup = opcClientGroup;                
            }
            else {
                responseStatus = Common.StatusCode.Bad;
                if (hresult == AMSErrorCode.HART_RAWCOMMAND_COMM_ERROR1)
                    responseStatus = new Common.StatusCode((ushort)5101); // Request is invalid one or more parameters are missing or invalid

                if (hresult == -2147024891L)
                    responseStatus = new Common.StatusCode((ushort)5110); // Device is Busy, try again             
            }

            result.Response.StatusCode = responseStatus;
            result.IsCompleted = true;
            return result;            
        }
        #endregion OPC Methods

        /// <summary>
        /// Order matters: stop the worker first so no request touches the server, then stop the
        /// base, release groups, disconnect, and only then Dispose, because Dispose drops _Server.
        /// </summary>
        public override void Shutdown()
        {
            _StopMaster = true;

            DateTime timeout = DateTime.UtcNow;
            while (_MasterThread != null)
            {
                if (!_MasterThread.IsAlive)
                {
                    _MasterThread = null;
                    break;
                }
                // The wait is capped at two minutes, polled every 300 ms. If the thread is still
                // alive, teardown goes ahead anyway and _MasterThread is left non-null.
                if ((DateTime.UtcNow - timeout).TotalMinutes >= 2)
                {
                    Log.Error("CRITICAL ERROR: Channel Master thread not terminated!!!!");
                    Log.Error("CRITICAL ERROR: Terminating channel master worker thread!!!!");
                    Log.Error(String.Format("CRITICAL ERROR: Channel Master AMS Tag is {0}",_AMSTag));
                    break;
                }

                NonBlockSleep(300);
            }

            base.Stop();            

            // Each group's Group reference is cleared before the collection is emptied, so entries
            // held elsewhere no longer point at server groups.
            if (_OPCClientgroupCollection != null && _OPCClientgroupCollection.Count > 0)
            {
                foreach (KeyValuePair<string, OPCClientGroup> opcClientGroup in _OPCClientgroupCollection)
                {
                    opcClientGroup.Value.Group = null;
                }

                _OPCClientgroupCollection.Clear();
            }

            //
            //Disconnect Server
            //
            _Server.Disconnect();

            Dispose(true);
        }


        /// <summary>
        /// Only drops the server reference. Disconnecting is done by Shutdown before it calls this.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_Server != null)
                {
                    _Server = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The worker thread starts only after the server connection succeeds. On failure nothing
        /// is started.
        /// </summary>
        public bool Connect(string plantServer)
        {
            if (!_Server.Connect(plantServer))
            {
                Log.Error("AMSChannelMaster->Connect: Service connection failed!!!!");
                return false;
            }

            base.Start();
            return true;

        }

        /// <summary>
        /// Requests are validated after PreProcessRequest. Invalid data throws ArgumentException
        /// and nothing is queued.
        /// </summary>
        public override IAsyncResult ExecuteQuery(Net.IChannelQuery query)
        {
            Guard.ArgumentNotNull(query, "query");
            Guard.ArgumentNotNull(query.Data, "query.Data");

            PreProcessRequest(query);

            if (!IsValidRequest(query))
            {
                Log.Error("Invalid HartIP request. ");
                throw new ArgumentException("Checksum failed", "query.Data"); // Cannot process the request because the data is invalid or missing.
            }

            Net.AsyncQueryResult result = new Net.AsyncQueryResult();
            // Set before queuing so the worker never dequeues a query without an AsyncResult. The
            // worker later replaces it with its own completed result.
            query.AsyncResult = result;
            base.AddRequest(query);
            return result;
        }


        /// <summary>
        /// Frames of 14 or more bytes have the command at index 11 and payload from index 13.
        /// Frames of 10 to 13 bytes have them at 7 and 9. The trailing checksum byte is never
        /// copied. Example: a 16-byte frame gives command[11] and a 2-byte payload (bytes 13 and
        /// 14).
        /// </summary>
        IAsyncResult SendandReceiveRawCmd(Net.IChannelQuery query)
        {
            Net.AsyncQueryResult result = new Net.AsyncQueryResult();
            Guard.ArgumentNotNull(query, "ChannelQuery");
            Guard.ArgumentNotNull(query.Data, "query.data");
            byte[] response = null;
            byte[] rawPayload = null;

            byte[] command = query.Data as byte[];
            short cmdID = 0;
            if (command.Length >= 14)
            {
                rawPayload = new byte[command.Length - 14];
                for (int i = 13; i < command.Length - 1; i++)
                    rawPayload.SetValue(command[i], i - 13);
                cmdID = command[11];
            }
            else if (command.Length >= 10)
            {
                rawPayload = new byte[command.Length - 10];
                for (int i = 9; i < command.Length - 1; i++)
                    rawPayload.SetValue(command[i], i - 9);
                cmdID = command[7];
            }
            else {
                rawPayload = new byte[0]; // Work around for polling comms00100x commands...
                // Here Length is always below 10, so command[7] is used. Frames under 8 bytes
                // throw, and Run's general catch turns that into a Bad result.
                cmdID = command.Length < 10 ? command[7] : command[11];
            }
            Log.Debug(String.Format("Requesting command {0}", cmdID));
            long hResult = _Server.WriteHARTFrameItem(rawPayload, cmdID, out response);

            if (hResult == 0L)
            {
                //
                // Process the raw response for ACTUAL/CORRECTED Packet Response...
                // The raw response is in the following format...
                // [No. of bytes in packet - 2 bytes][Byte stream ACTUAL HART RESPONSE]
                //
                response = ProcessResponseData(response, command);
                result.Response.Data = new byte[response.Length];
                System.Buffer.BlockCopy(response, 0, result.Response.Data, 0, response.Length);
                result.Response.StatusCode = Common.StatusCode.Good;
                
                if (response != null)
                {
                    string responseBytes = BitConverter.ToString(response);
                    Log.Debug(String.Format("Command {0} response bytes : {1} ", cmdID, responseBytes));

                    //
                    // Process Response code and assign result status...
                    //
                    int hartResponseStatus = (int)response[command.Length >= 14 ? 8 : 4]; // behind the rebuilt header (ProcessResponseData)
                    if (hartResponseStatus != 0)
                        result.Response.StatusCode = (Common.StatusCode)hartResponseStatus;
                }
                else
                {
                    result.Response.StatusCode = Common.StatusCode.Bad;
                    Log.Debug(String.Format("Command {0} response is null", cmdID));
                }
            }
            else {
                Log.Error(String.Format("Command {0} failed to write, error code is {1:X}",
                    cmdID, hResult));
                result.Response.StatusCode = Common.StatusCode.Bad;
                // Two server codes mean busy (5110). E_NETWORK_ERROR maps to 5113, and anything
                // else maps to 5101.
                if (hResult == -2147942405L ||
                    hResult == -2147024891L)
                    result.Response.StatusCode = new Common.StatusCode((ushort)5110); // Device is Busy, try again
                else
                {
                    ResultID opcNotSupportedResultCode = ResultID.E_NETWORK_ERROR;
                    if (opcNotSupportedResultCode.Code == hResult)
                        result.Response.StatusCode = new Common.StatusCode((ushort)5113); // Command not supported
                    else
                        result.Response.StatusCode = new Common.StatusCode((ushort)5101); // Request is invalid one or more parameters are missing or invalid                    
                }
            }

            result.IsCompleted = true;
            return result;
        }
        #region Private Methods

        /// <summary>
        /// Loops until _StopMaster, sleeping 200 ms when the queue is empty. Each request's
        /// AsyncResult is replaced with the completed result of its handler.
        /// </summary>
        protected override void Run()
        {
            Log.Debug("AMSChannelMaster worker thread entry");
            bool retryloop = false;
            while (!_StopMaster)
            {
                try
                {
                    CurrentRequest = GetNextRequest();
                    if (CurrentRequest != null)
                    {
                        // evaluate the type of query and handle aproprietly
                        if (CurrentRequest.Data is byte[])
                        {
                            CurrentRequest.AsyncResult = SendandReceiveRawCmd(CurrentRequest); // We have hexbyte streams here that need to be executed..
                        }
                        // Data of any other type is dequeued without its AsyncResult being
                        // completed.
                        if (CurrentRequest.Data is OPCClientChannelData)
                        {
                            OPCClientChannelData opcChannelData = CurrentRequest.Data as OPCClientChannelData;

                            // Every access type other than Read is treated as a write.
                            if (opcChannelData.AccessType == AccessType.Read)
                            {
                                CurrentRequest.AsyncResult = ReadItems(opcChannelData.OPCClientGroup);
                            }
                            else
                            {
                                CurrentRequest.AsyncResult = WriteItems(opcChannelData.OPCClientGroup);
                            }
                        }
                    }
                    else
                    {
                        // Put the thread to sleep - Replicating regular DPI functionality of HARTIP device...
                        System.Threading.Thread.Sleep(200);
                    }

                }
                catch (Opc.ResultIDException ex)
                {
                    //
                    // Our OPC Client is disconnected or there is some issue with the OPC Server...
                    // So fail the response in hopes that the communications layer would take some action to restart the OPC Server...
                    //

                    Common.StatusCode badRequest = Common.StatusCode.Bad;

                    // retryloop is never reset. After the first not-supported or network error,
                    // later OPC exceptions log only the message.
                    if (!retryloop)
                        Log.Error(String.Format("AMSChannelMaster->Run: Exception occurred {0}", ex));
                    else
                        Log.Error(String.Format("AMSChannelMaster->Run: Exception occurred {0}", ex.Message, ex));

                    if (ex.Result == Opc.ResultID.E_NOTSUPPORTED || ex.Result == Opc.ResultID.E_NETWORK_ERROR)
                    {
                        badRequest = (StatusCode)5113;  //Command not supported
                        retryloop = true;
                    }

                    // A completed failure result replaces the pending one so a waiting
                    // ExecuteQuerySync can return.
                    if (CurrentRequest != null && CurrentRequest.AsyncResult != null)
                    {
                        AMSAsyncQueryResult asyncResult = new AMSAsyncQueryResult();
                        asyncResult.Response.StatusCode = badRequest;
                        asyncResult.IsCompleted = true;
                        CurrentRequest.AsyncResult = asyncResult;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(String.Format("AMSChannelMaster->Run: Exception occurred {0}", ex));

                    //
                    // Return a bad response status on the current active AMS request, if any...
                    //
                    if (CurrentRequest != null && CurrentRequest.AsyncResult != null)
                    {
                        Common.StatusCode badRequest = Common.StatusCode.Bad;

                        AMSAsyncQueryResult asyncResult = new AMSAsyncQueryResult();
                        asyncResult.Response.StatusCode = badRequest;
                        asyncResult.IsCompleted = true;
                        CurrentRequest.AsyncResult = asyncResult;
                    }
                }
            }
            Log.Debug("AMSChannelMaster worker thread exit");
        }

        /// <summary>
        /// Strips the server's 2-byte length prefix, prepends a header copied from the query
        /// starting at byte 5, and appends an XOR checksum. Example: a 14+ byte query and a 12-byte
        /// response give a 10-byte payload and 8 + 10 + 1 = 19 bytes. Bytes 0-6 are query[5..11],
        /// byte 7 is 10, and byte 18 is the XOR of bytes 0-17.
        /// </summary>
        private byte[] ProcessResponseData(byte[] response, byte[] queryData)
        {
            // Create response Array and copy over the response data...
            byte[] destArray = new byte[response.Length - 2];
            // A response shorter than 2 bytes throws here on a negative array size.
            Buffer.BlockCopy(response, 2, destArray, 0, destArray.Length);

            byte[] rawResponse = null;
            // Calculate and add checksum...
            if (destArray != null)
            {
                //
                // Process the raw response for ACTUAL/CORRECTED Packet Response...
                // The raw response is in the following format...
                // [No. of bytes in packet - 2 bytes][Byte stream ACTUAL HART RESPONSE]
                //


                //
                // Replicate the HARTIP header from the query on which we are acting on today... We are coersing over ACTUAL/CORRECTED responses here...
                // Extract the header from the query... 
                //
                if (queryData != null)
                {
                    int queryHeaderLength = queryData.Length >= 14 ? 8 : 4; // 8 bytes if the query is 14+ bytes in length else 4 (without unique address)
                    byte[] queryHeader = new byte[queryHeaderLength];
                    Buffer.BlockCopy(queryData, 5, queryHeader, 0, queryHeader.Length - 1); // lets bypass the preamble in the query...
                    // The (byte) cast wraps payloads over 255 bytes, so 300 becomes 44.
                    queryHeader[queryHeader.Length - 1] = (byte)destArray.Length; // Add the payload length to the query header...
                    rawResponse = new byte[destArray.Length + queryHeader.Length + 1];
                    Buffer.BlockCopy(queryHeader, 0, rawResponse, 0, queryHeader.Length);
                    Buffer.BlockCopy(destArray, 0, rawResponse, queryHeader.Length, destArray.Length);
                }
                else
                {
                    //
                    // Handle some commands from talk which might not have an original query object...
                    //
                    rawResponse = new byte[destArray.Length + 1];
                    Buffer.BlockCopy(destArray, 0, rawResponse, 0, destArray.Length);
                }

                int checksum = 0x00;
                for (int dex = 0; dex < rawResponse.Length - 1; dex++)
                {
                    checksum ^= rawResponse[dex];
                }
                rawResponse[rawResponse.Length - 1] = (byte)checksum;
            }
            return rawResponse;

        }

        /// <summary>
        /// A null query returns 5100 without queuing. Otherwise ExecuteQuery may throw, and that is
        /// not caught here.
        /// </summary>
        public override Net.IChannelResponse ExecuteQuerySync(Net.IChannelQuery query)
        {
            if (query == null)
                return new Net.ChannelResponse() { StatusCode = (StatusCode)5100 }; // The operation cannot be completed because no command was specified.

            Net.AsyncQueryResult result = ExecuteQuery(query) as Net.AsyncQueryResult;

            //
            // We need to implement a PUMP MESSAGE version of the method to so the WPF app does not get 
            // frozen by the blocking calls...
            //
            HiPerfTimer timer = new HiPerfTimer();
            // An expired timer ends the wait with DelayedResponse set and the pending result.
            timer.Start(300000);  // 300 seconds...
            MSG msg = new MSG();
            while(!query.AsyncResult.IsCompleted && !_StopMaster)
            {
                if (timer.IsExpired)
                {
                    DelayedResponse = true;
                    Log.Error("Response Delayed Error!");
                    break;
                }
                // hwnd 0 takes messages for every window of the calling thread plus thread
                // messages. PM_REMOVE removes each one before it is dispatched.
                while (PeekMessage(ref msg, 0, 0, 0, PeekMessageOption.PM_REMOVE))
                {
                    TranslateMessage(ref msg);
                    DispatchMessage(ref msg);

                    if (query.AsyncResult.IsCompleted || _StopMaster || timer.IsExpired)
                        break;
                }

                // Keeps the wait loop from spinning when no messages arrive.
                System.Threading.Thread.Sleep(50);                    
            }

            if (timer.IsExpired)
                Log.Error("Time expired while waiting");
            if (!query.AsyncResult.IsCompleted)
                result.Response.StatusCode = new StatusCode(StatusCode.BadTimoutError);

            DelayedResponse = false;
            // Run replaces the query's AsyncResult with the completed one.
            return ((Net.AsyncQueryResult)query.AsyncResult).Response;
        }

        #endregion Private Methods


        /// <summary>
        /// Values match the Win32 PeekMessage removal flags.
        /// </summary>
        enum PeekMessageOption
        {
            PM_NOREMOVE = 0,
            PM_REMOVE = 1,
        }
    }
}
