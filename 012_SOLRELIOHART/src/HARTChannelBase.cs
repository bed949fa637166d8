using SOLRELIO.Common;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Represents the channel base for hart.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate>
    public abstract class HARTChannelBase : DPI.DataAccess.ChannelBase
    {
        /// <summary>
        /// Adds no behaviour; exists so HART channels have their own type over ChannelBase.
        /// </summary>
        public HARTChannelBase()
            : base()        
        {
        }

        public HARTChannelBase(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
        }
        
    }
}
