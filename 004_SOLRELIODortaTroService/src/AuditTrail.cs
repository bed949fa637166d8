/*
 * Writes one audit-trail event through two COM components. A data object found by ProgID is filled
 * with named fields: category, user name, source application, reason, group and tag. It is then
 * handed to a broker proxy that logs it. An optional device identity, set beforehand through
 * SetDeviceIdentity, supplies the user name and tag; without one both are empty strings. Failing
 * status codes and exceptions are logged, never thrown, so callers of WriteEventLog see no error.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

using DPI;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;
using Velledex.AMS.Public.AmsAtTlb.Interop;

namespace SOLRELIO.DortaTro.Service
{
    public class AuditTrail : IDisposable
    {
        /// <summary>
        /// Read by each later WriteEventLog call; while it is null, the user name and tag items are
        /// set to empty strings.
        /// </summary>
        private AMSDeviceIdentity _Identity;
        //Interfaces.
        IIterByName _IIterByNameForEvtWriteIter;
        /// <summary>
        /// Same COM object as _IIterByNameForEvtWriteIter seen through a second interface; it is
        /// what LogEvent receives, so the items set by name travel with it.
        /// </summary>
        IData _IDataForEvtWriteIter;
        /// <summary>
        /// Broker that sends the filled data object; a new one is created on every WriteEventLog
        /// call.
        /// </summary>
        IEventWriteBrokerProxy _IEventWriteBrokerProxy;

        //This enumeration is the return enumeration of the Execution Status of the methods in the IEvtWriteIter interface.
        public enum AmsAtTlb_0133_0001 : short
        {
            /// <summary>
            /// The success value that each SetItemByName and LogEvent result is compared against;
            /// the other members are failure codes matched in WriteEventLog's switch.
            /// </summary>
            S_EWBP_METHOD_EXECUTION_SUCCESS = 5000,
            E_EWBP_AMS_SERVER_ACCESS_FAILURE = 5001,
            E_EWBP_SENDING_EVENT_TO_AMS_SERVER_FAILURE = 5002,
            E_EWBP_AMS_FILE_SERVER_NOT_FOUND = 5003,
            E_EWBP_UNSUPPORTED_EVENT_CATEGORY = 5004,
            E_EWBP_UNSUPPORTED_EVENT_GROUP = 5005,
            E_EWBP_REQUIRED_EVENT_DETAILED_DATA_NOT_ENTERED = 5006,
            E_EWBP_DLL_INITIALIZATION__FAILURE = 5007,
            E_EWBP_AMS_DCI_OPERATION_FAILURE = 5008,
            E_EWBP_WRONG_EVENT_DETAILED_DATA = 5009,
            E_EWBP_UNSUPPORTED_EVENT_CATEGORY_TYPE = 5010,
            E_EWBP_DEVICE_NOT_FOUND = 5011,
            E_EWBP_DATABASE_ACCESS_FAILURE = 5012,
            E_EWBP_INVALID_DATA_ENTERED = 5013,
            E_EWBP_SCHEMA_VALIDATION_FAILURE = 5014,
            E_EWBP_INVALID_ALERT_ID = 5015,
            E_EWBP_INVALID_ALERT_TYPE = 5016


        }

        //This enumeration is used to show the old EvtWriteEventLog method execution status and should not be used.
        private enum AmsAtTlb_0133_0002 : short
        {
            /// <summary>
            /// Not referenced in the shown code; its success value equals the public success code
            /// 5000.
            /// </summary>
            S_EWI_METHOD_EXECUTION_SUCCESS = 5000,
            E_EWI_METHOD_NOT_IMPLEMENTED = 5001
        }


        public AuditTrail()
        {

        }

        /// <summary>
        /// Affects only WriteEventLog calls made afterwards; passing null makes later events carry
        /// an empty user name and tag.
        /// </summary>
        public void SetDeviceIdentity(AMSDeviceIdentity identity)
        {
            _Identity = identity;
        }

        /// <summary>
        /// group goes into the EventGroupProgID item, cateogory into EventCategoryProgID and
        /// auditReason into EventReason; the source application is always the fixed text set below.
        /// </summary>
        public void WriteEventLog(string group, string cateogory, string auditReason)
        {
            int RetCode;
            Guid CLSID = new Guid();

            try
            {
                // Resolves the ProgID to a class id; a nonzero result becomes an exception with
                // the code in hex, which the catch at the end logs.
                RetCode = COMNative.CLSIDFromProgID("AmsAtInter.EvtWriteIter", ref CLSID);
                if (0 != RetCode)
                    throw new ApplicationException("CLSIDFromProgID failed w/err 0x" + RetCode.ToString("X"));

                // A new data object is made on each call, so items set for an earlier event do not
                // carry over.
                Object NativeObj = Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID));
                
                _IIterByNameForEvtWriteIter = (IIterByName)NativeObj;
                _IDataForEvtWriteIter = (IData)NativeObj;

                // If either interface is null, the method returns before any item is set or any
                // event is sent.
                if (null == _IDataForEvtWriteIter || null == _IIterByNameForEvtWriteIter)
                    return;

                // Holds 5000; every return_status below is compared with this value.
                Int16 status = (int)AmsAtTlb_0133_0001.S_EWBP_METHOD_EXECUTION_SUCCESS;
                Int16 return_status = status;

                string errTexst = "";
                string username = string.Empty;
                string tag = string.Empty;
                if(null != _Identity)
                {
                    username = _Identity.AMSUserName;
                    tag = _Identity.AMSTag;
                }

                // A failed set is logged and the method goes on, so the event can still be sent
                // without that item. For example, a return of 5013 logs "error code = 5013" and
                // the next item is set.
                return_status = _IIterByNameForEvtWriteIter.SetItemByName("EventCategoryProgID", cateogory);
                if (return_status != status)
                {
                    errTexst = string.Format("AuditTrail EventCat failed with error code = {0}", return_status);
                    Log.Error(errTexst);
                }

                return_status = _IIterByNameForEvtWriteIter.SetItemByName("AmsUserName", username);
                if (return_status != status)
                {
                    errTexst = string.Format("AuditTrail EventCat failed with error code = {0}", return_status);
                    Log.Error(errTexst);
                }

                return_status = _IIterByNameForEvtWriteIter.SetItemByName("EventSourceApplication", "Meter Verification Scheduler");
                if (return_status != status)
                {
                    errTexst = string.Format("AuditTrail EventCat failed with error code = {0}", return_status);
                    Log.Error(errTexst);
                }

                return_status = _IIterByNameForEvtWriteIter.SetItemByName("EventReason", auditReason);
                if (return_status != status)
                {
                    errTexst = string.Format("AuditTrail EventCat failed with error code = {0}", return_status);
                    Log.Error(errTexst);
                }

                return_status = _IIterByNameForEvtWriteIter.SetItemByName("EventGroupProgID", group);
                if (return_status != status)
                {
                    errTexst = string.Format("AuditTrail EventCat failed with error code = {0}", return_status);
                    Log.Error(errTexst);
                }

                // The device tag is stored under this literal key rather than under a readable
                // item name.
                return_status = _IIterByNameForEvtWriteIter.SetItemByName("950E42B3-FC4F-11d4-A746-006008AF8F0C", tag);
                if (return_status != status)
                {
                    errTexst = string.Format("AuditTrail EventCat failed with error code = {0}", return_status);
                    Log.Error(errTexst);
                }

                // The same CLSID variable is passed by ref and overwritten with the broker's class
                // id.
                RetCode = COMNative.CLSIDFromProgID("AmsAtInter.EvtWriteBrokerProxy", ref CLSID);
                if (0 != RetCode)
                    throw new ApplicationException("CLSIDFromProgID failed w/err 0x" + RetCode.ToString("X"));

                NativeObj = null;
                NativeObj = Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID));
                _IEventWriteBrokerProxy = (IEventWriteBrokerProxy)NativeObj;

                status = (int)AmsAtTlb_0133_0001.S_EWBP_METHOD_EXECUTION_SUCCESS;
                return_status = status;
                // Sends the data object that holds every item set above; the result is checked
                // against the same success value 5000.
                return_status = _IEventWriteBrokerProxy.LogEvent(_IDataForEvtWriteIter);
                if (return_status != status)
                {
                    // Known codes get a fixed message. Any other code, including one outside 5001
                    // to 5016, falls to default, which logs the number.
                    switch (return_status)
                    {
                        case (short)AmsAtTlb_0133_0001.E_EWBP_AMS_SERVER_ACCESS_FAILURE:
                            Log.Error("AMS ERROR: AMS server access Failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_SENDING_EVENT_TO_AMS_SERVER_FAILURE:
                            Log.Error("AMS ERROR: Sending event to AMS server Failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_AMS_FILE_SERVER_NOT_FOUND:
                            Log.Error("AMS ERROR: AMS File Server Not found");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_DLL_INITIALIZATION__FAILURE:
                            Log.Error("AMS ERROR: DLL Initiatialization failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_AMS_DCI_OPERATION_FAILURE:
                            Log.Error("AMS ERROR: AMS DCI Operation Failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_UNSUPPORTED_EVENT_CATEGORY:
                            Log.Error("SNAPON ERROR: Unsupported event cateory");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_UNSUPPORTED_EVENT_GROUP:
                            Log.Error("SNAPON ERROR: Unsupported event group");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_REQUIRED_EVENT_DETAILED_DATA_NOT_ENTERED:
                            Log.Error("SNAPON ERROR: Reqd Event detail data not entered");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_WRONG_EVENT_DETAILED_DATA:
                            Log.Error("SNAPON ERROR: Wrong Event detail data");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_UNSUPPORTED_EVENT_CATEGORY_TYPE:
                            Log.Error("SNAPON ERROR: Wrong Event detail data");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_DEVICE_NOT_FOUND:
                            Log.Error("Audit Trail ERROR: Device not found");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_DATABASE_ACCESS_FAILURE:
                            Log.Error("Audit Trail ERROR: Database Access Failed");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_INVALID_DATA_ENTERED:
                            Log.Error("Audit Trail ERROR: Invalid data entered");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_SCHEMA_VALIDATION_FAILURE:
                            Log.Error("Audit Trail ERROR: Schema Validation Failure");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_INVALID_ALERT_ID:
                            Log.Error("Audit Trail ERROR: Invalid Alert ID");
                            break;
                        case (short)AmsAtTlb_0133_0001.E_EWBP_INVALID_ALERT_TYPE:
                            Log.Error("Audit Trail ERROR: Invalid Alert Type");
                            break;
                        default:
                            errTexst = string.Format(" Audit Trail write Failed with Error code = {0}", return_status);
                            Log.Error(errTexst);
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the class-id lookup, object creation, interface casts and
                // COM calls; the message and exception are logged and the method returns normally.
                Log.Error("Exception occurred in Audit Trail - " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Follows the usual dispose pattern: clean up through Dispose(true), then tell the
        /// collector not to finalize this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only clears the three interface references; the identity is kept. Because WriteEventLog
        /// creates new objects each time, it still works after Dispose.
        /// </summary>
        protected void Dispose(bool IsDisposable)
        {
            if (IsDisposable)
            {

                _IIterByNameForEvtWriteIter= null;
                _IDataForEvtWriteIter= null;
                _IEventWriteBrokerProxy = null;
            }
        }
    }
}
