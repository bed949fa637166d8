/*
 * Defines integer outcome codes for scheduled task runs and maps each one to a fixed text key
 * through GetResult. The codes are plain int constants rather than an enum, so any int can be
 * passed in. GetResult returns an empty string for None and for every value it does not list.
 */
using System;

namespace SOLRELIO.DortaTro.WPFCore
{
    public static class TaskResultCodes
    {
        /// <summary>
        /// None has no case in GetResult and therefore maps to an empty string.
        /// </summary>
        public const int None = 0;
        public const int MVPassed = 1;
        public const int MVFailed = 2;
        public const int MVManualAborted = 3;
        public const int MVDeviceAborted = 4;
        public const int ServerFailedToStart = 5;
        public const int DeviceFailedToConnect = 6;
        public const int MVNotEnabled = 7;
        public const int ECPNotConnected = 8;
        public const int MVFailedToStart = 9;
        public const int DeviceNotMatching = 10;
        public const int DueTimeInPast = 11;
        public const int SchedulerNotEnabled = 12;
        public const int MVCommunicationLost=13;

        /// <summary>
        /// No constant uses 15 and GetResult has no case for it, so 15 also yields an empty string.
        /// </summary>
        public const int TransmitterSpecificErrCode = 14;

        public const int WriteProtectMode = 16;
        public const int EnableFCFOutOfRange = 17;
        public const int OutputStateOutOfRange = 18;
        public const int StiffnessLimitOutOfRange = 19;
        public const int AcceddRestricted = 20;
        public const int CommunicationErrorOccured = 21;
        public const int ResponseDelayed = 22;
        public const int UnknownErrorOccurred = 23;
        public const int MVStartedNoProgress = 24;
        public const int MVStartedCommErrorOccurred = 25;

        /// <summary>
        /// Returns the text key for a code, or an empty string when no case matches; for example,
        /// GetResult(TaskResultCodes.MVPassed) is "MV_Completed_Passed" and GetResult(99) is "".
        /// </summary>
        public static String GetResult(int code)
        {
            string result = "";

            // The cases are literal numbers, so changing a constant's value above also requires
            // changing its case here, or the two will disagree.
            switch (code)
            {
                case 1://MVPassed
                    result = "MV_Completed_Passed";
                    break;
                case 2://MVFailed:
                    result = "MV_Completed_Failed";
                    break;
                // Manual and device aborts fall through to the same key, so callers cannot tell
                // them apart from the returned text.
                case 3://MVManualAborted:
                case 4://MVDeviceAborted
                    result = "MeterAborted";
                    break;
                // The returned key differs from the constant name ServerFailedToStart, so callers
                // that match on text must use this string.
                case 5://ServerFailedToStart
                    result = "OPCServerFailedToStart";
                    break;
                case 6://DeviceFailedToConnect
                    result = "DeviceFailedToConnect";
                    break;
                case 7://MVNotEnabled
                    result = "MVNotEnabled";
                    break;
                case 8://ECPNotConnected
                    result = "ecp_not_connected";
                    break;
                case 9://MVFailedToStart
                    result = "MVFailedToStart_Scheduler";
                    break;
                case 10://DeviceNotMatching
                    result = "DeviceNotMatching";
                    break;
                case 11://DueTimeInPast
                    result = "DueTimeInPast";
                    break;
                case 12://SchedulerNotEnabled
                    result = "SchedulerNotEnabled";
                    break;
                case 13://MVCommunicationLost
                    result = "MVCommunicationLost";
                    break;
                case 14://TransmitterSpecificErrCode
                    result = "TransmitterSpecificErrCode";
                    break;

                case 16://WriteProtectMode
                    result = "WriteProtectMode";
                    break;
                case 17://EnableFCFOutOfRange
                    result = "EnableFCFOutOfRange";
                    break;
                case 18://OutputStateOutOfRange
                    result = "OutputStateOutOfRange";
                    break;
                case 19://StiffnessLimitOutOfRange
                    result = "StiffnessLimitOutOfRange";
                    break;
                case 20://AccessRestricted
                    result = "AcceddRestricted";
                    break;
                case 21://CommunicationErrorOccured
                    result = "CommunicationErrorOccured";
                    break;
                case 22://ResponseDelayed
                    result = "ResponseDelayed";
                    break;
                case 23://UnknownErrorOccurred
                    result = "UnknownErrorOccurred";
                    break;
                // These last two keys also differ from their constant names.
                case 24://MVStartedNoProgress
                    result = "MV_Started_No_Progress_Online";
                    break;
                case 25://MVStartedCommErrorOccurred
                    result = "MV_Started_CommErrorOccurred";
                    break;
                // This branch covers None, 15, negative values and anything above 25.
                default:
                    result = "";
                    break;

            }

            return result;
        }
    }
}
