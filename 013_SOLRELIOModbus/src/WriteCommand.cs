using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Writes one data item.
    /// </summary>
    public interface IWriteCommand
    {
        StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo);
    }

    /// <summary>
    /// The plain write command: the data item is one raw Modbus item, its value converted by the
    /// item's host-to-device converter.
    /// </summary>
    public class WriteCommand : IWriteCommand
    {
        protected IModbusDataSource _DataSource;

        public WriteCommand(IModbusDataSource dataSource)
        {
            _DataSource = dataSource;
        }

        /// <exception cref="ConfigurationException">The item or its converter is not configured, or
        /// the value does not convert.</exception>
        public virtual StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), StatusCode.BadCode);
            ModbusItemValue modbusItemValue = new ModbusItemValue(_DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name))
            {
                Value = itemToWrite.Value
            };
            ModbusItemResult modbusItemResult;
            StatusCode statusCode = _DataSource.Write(context, modbusItemValue, out modbusItemResult, out diagnosticInfo);
            result.StatusCode = modbusItemResult.StatusCode;
            if (diagnosticInfo == null)
            {
                diagnosticInfo = new DiagnosticInfo(result.StatusCode);
            }
            return statusCode;
        }
    }
}
