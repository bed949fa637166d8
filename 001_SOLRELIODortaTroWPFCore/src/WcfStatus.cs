/*
 * Converts task status between the common and wire enums by casting the underlying number, so a
 * value with no matching member passes through unchanged.
 */
using Common = SOLRELIO.Common;

namespace SOLRELIO.DortaTro.WPFCore
{
    static public class WcfStatus
    {

        public static WcfSOLRELIOTaskStatus WcfSOLRELIOTaskStatus(Common.DPITaskStatus status)
        {
            return (WcfSOLRELIOTaskStatus)status;
        }

        public static Common.DPITaskStatus SOLRELIOTaskStatus(WcfSOLRELIOTaskStatus status)
        {
            return (Common.DPITaskStatus)status;
        }
 
    }
}
