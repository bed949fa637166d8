using SOLRELIO.Common;
using SOLRELIO.Core;

namespace SOLRELIO.Network
{
    /// <summary>
    /// Searches a connection for devices (ChannelDefinition.DeviceFinderType, built with the
    /// application as its constructor argument).
    /// </summary>
    public interface IDeviceFinder
    {
        NamedProperties ConnectionProperties { get; set; }
        void Initialize(NamedProperties connectionProperties);
        void Find();
        DiagnosticInfoCollection GetErrors();
    }

    /// <summary>
    /// Common state of a device finder: the connection it searches, the errors met, the stop
    /// request and the time the search still needs.
    /// </summary>
    public abstract class DeviceFinderBase
    {
        /// <summary>
        /// True while a search runs.
        /// </summary>
        protected bool _IsInProgress;

        private DiagnosticInfoCollection _ErrorCollection = new DiagnosticInfoCollection();

        protected DeviceFinderBase(IDPIApplication application)
        {
            DPIApplication = application;
        }

        /// <summary>
        /// Gets the application the finder works for (registry, container).
        /// </summary>
        public IDPIApplication DPIApplication { get; private set; }

        /// <summary>
        /// Gets or sets the connection to search.
        /// </summary>
        public NamedProperties ConnectionProperties { get; set; }

        /// <summary>
        /// Gets the errors met by the last search; cleared when a search starts.
        /// </summary>
        public DiagnosticInfoCollection ErrorCollection
        {
            get { return _ErrorCollection; }
        }

        /// <summary>
        /// Gets or sets whether the caller asked the search to stop.
        /// </summary>
        public bool IsStop { get; set; }

        /// <summary>
        /// Gets or sets the estimated time, in milliseconds, the search still needs.
        /// </summary>
        public int TimeRemaining { get; set; }

        /// <summary>
        /// Takes the connection to search; derived finders read their settings from it.
        /// </summary>
        public virtual void Initialize(NamedProperties connectionProperties)
        {
            ConnectionProperties = connectionProperties;
            IsStop = false;
            _ErrorCollection.Clear();
        }

        /// <summary>
        /// Returns the errors met by the last search.
        /// </summary>
        public DiagnosticInfoCollection GetErrors()
        {
            return _ErrorCollection;
        }
    }
}
