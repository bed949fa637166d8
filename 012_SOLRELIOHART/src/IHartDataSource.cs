using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    /// <summary>
    /// A data source that HART commands address: the polling address for short frames; identity and
    /// communication status come from IDataSource.
    /// </summary>
    public interface IHartDataSource : IDataSource
    {
        /// <summary>
        /// Polling address of the device, -1 when none is known.
        /// </summary>
        int Address { get; set; }
    }
}
