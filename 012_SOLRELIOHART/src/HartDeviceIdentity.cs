using SOLRELIO.Common;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Identity of a HART device, started from its connection properties (ADDRESS, PORT, ...).
    /// </summary>
    public class HartDeviceIdentity : DeviceIdentity
    {
        #region Constructors
        /// <summary>
        /// Copies every connection property under its own key; null properties give an empty
        /// identity.
        /// </summary>
        public HartDeviceIdentity(NamedProperties connectionProperties) : base()
        {
            if (connectionProperties != null)
            {
                foreach (var property in connectionProperties)
                {
                    this[property.Key] = property.Value;
                }
            }
        }
        #endregion
    }
}
