/*
 * Answers a read with a single value: the data source's communication status, named
 * DeviceCommunicationStatus and marked Good. The requested items are ignored, so the result holds
 * exactly one entry whatever was asked for, and the diagnostics collection comes back empty.
 */
using SOLRELIO.Data;
using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    public class DeviceCommunicationStatusReadCommand : ReadCommand
    {

        #region constructors

        public DeviceCommunicationStatusReadCommand(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            ItemValueResult valueResult = new ItemValueResult();

            valueResult.Name = "DeviceCommunicationStatus";
            valueResult.Value = _DataSource.GetCommunicationStatus();
            valueResult.StatusCode = StatusCode.Good;

            values.Add(valueResult);

            return StatusCode.Good;
        }
    }
}
