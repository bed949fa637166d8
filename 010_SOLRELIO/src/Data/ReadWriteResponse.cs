using SOLRELIO.Common;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Called when an asynchronous read has completed.
    /// </summary>
    public delegate void DeviceReadCallback(ReadResponse readResponse);

    /// <summary>
    /// Called when an asynchronous write has completed.
    /// </summary>
    public delegate void DeviceWriteCallback(WriteResponse writeResponse);

    /// <summary>
    /// Outcome of one asynchronous read: overall status, one result and one diagnostic per item.
    /// </summary>
    public class ReadResponse
    {
        public ReadResponse(StatusCode status, ItemValueResultCollection resultCollection, DiagnosticInfoCollection diagnosticInfoCollection)
        {
            Status = status;
            ResultCollection = resultCollection ?? new ItemValueResultCollection();
            DiagnosticInfoCollection = diagnosticInfoCollection ?? new DiagnosticInfoCollection();
        }

        public StatusCode Status { get; private set; }

        public ItemValueResultCollection ResultCollection { get; private set; }

        public DiagnosticInfoCollection DiagnosticInfoCollection { get; private set; }
    }

    /// <summary>
    /// Outcome of one asynchronous write: overall status, one result and one diagnostic per item.
    /// </summary>
    public class WriteResponse
    {
        public WriteResponse(StatusCode status, ItemResultCollection resultCollection, DiagnosticInfoCollection diagnosticInfoCollection)
        {
            Status = status;
            ResultCollection = resultCollection ?? new ItemResultCollection();
            DiagnosticInfoCollection = diagnosticInfoCollection ?? new DiagnosticInfoCollection();
        }

        public StatusCode Status { get; private set; }

        public ItemResultCollection ResultCollection { get; private set; }

        public DiagnosticInfoCollection DiagnosticInfoCollection { get; private set; }
    }
}
