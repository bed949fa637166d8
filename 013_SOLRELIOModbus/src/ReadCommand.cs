using System;
using System.IO;
using SOLRELIO.Common;
using SOLRELIO.Data;
using DPI;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Reads data items in two steps: GetReadCommandParameters names the raw Modbus items the data
    /// items need; once the data source has read them all it hands the raw results over
    /// (SetReadResult) and Read turns them into the data items' values.
    /// </summary>
    public interface IReadCommand
    {
        ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead);

        void SetReadResult(ModbusItemValueResultCollection resultCollection, DiagnosticInfoCollection diagnosticInfoCollection);

        StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection);
    }

    /// <summary>
    /// The plain read command: each data item is one raw Modbus item, converted by its
    /// device-to-host converter.
    /// </summary>
    public class ReadCommand : IReadCommand
    {
        protected IModbusDataSource _DataSource;

        /// <summary>
        /// The raw items of the last GetReadCommandParameters call.
        /// </summary>
        protected ModbusItemCollection _ReadCommandParameters = new ModbusItemCollection();

        /// <summary>
        /// The raw results handed over by SetReadResult.
        /// </summary>
        protected ModbusItemValueResultCollection _modbusItemResultCollection = new ModbusItemValueResultCollection();

        protected DiagnosticInfoCollection _DiagnosticInfoCollection = new DiagnosticInfoCollection();

        public ReadCommand(IModbusDataSource dataSource)
        {
            _DataSource = dataSource;
        }

        public virtual ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            _ReadCommandParameters.Clear();
            foreach (Item item in itemsToRead)
            {
                try
                {
                    ModbusItem modbusItem = new ModbusItem(_DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name));
                    if (_ReadCommandParameters.Find(p => p.Tag == modbusItem.Tag) == null)
                    {
                        _ReadCommandParameters.Add(modbusItem);
                    }
                }
                catch (ConfigurationException e)
                {
                    Log.Error("ReadCommand::GetReadCommandParameters: " + item.Name, e);
                }
            }
            return _ReadCommandParameters;
        }

        public virtual void SetReadResult(ModbusItemValueResultCollection resultCollection, DiagnosticInfoCollection diagnosticInfoCollection)
        {
            _modbusItemResultCollection = resultCollection ?? new ModbusItemValueResultCollection();
            _DiagnosticInfoCollection = diagnosticInfoCollection ?? new DiagnosticInfoCollection();
        }

        /// <summary>
        /// One result and one diagnostic per item, in item order; an item whose raw item was not
        /// read (or failed) is Bad with no value, and so is the returned status.
        /// </summary>
        public virtual StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemValueResult = new ItemValueResult(item.Name, StatusCode.BadCode);
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo(StatusCode.BadCode);
                try
                {
                    ModbusCommandDefinition definition = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name);
                    int index = _modbusItemResultCollection.IndexOf(item.Name);
                    ModbusItemValueResult raw = index >= 0 ? _modbusItemResultCollection[index] : null;
                    if (raw != null && raw.Value != null && StatusCode.IsGood(raw.StatusCode))
                    {
                        itemValueResult.Value = GetHostValue(raw.Value as byte[], definition.DeviceToHostConverter);
                        itemValueResult.Timestamp = DateTime.Now;
                        itemValueResult.TimestampSpecified = true;
                        itemValueResult.StatusCode = StatusCode.Good;
                        diagnosticInfo = new DiagnosticInfo(StatusCode.GoodCode);
                    }
                    else
                    {
                        Log.Error("ReadCommand::Read: no data read for " + item.Name);
                        if (index >= 0 && index < _DiagnosticInfoCollection.Count && _DiagnosticInfoCollection[index] != null
                            && !StatusCode.IsGood(_DiagnosticInfoCollection[index].StatusCode))
                        {
                            diagnosticInfo = _DiagnosticInfoCollection[index];
                        }
                        statusCode = StatusCode.Bad;
                    }
                }
                catch (ConfigurationException e)
                {
                    Log.Error("ReadCommand::Read: " + item.Name, e);
                    itemValueResult.StatusCode = e.StatusCode;
                    diagnosticInfo = e.DiagnosticInfo;
                    statusCode = StatusCode.Bad;
                }
                values.Add(itemValueResult);
                diagnosticInfoCollection.Add(diagnosticInfo);
            }
            return statusCode;
        }

        /// <summary>
        /// Converts raw bytes with the named device-to-host converter; null when there are none.
        /// </summary>
        protected object GetHostValue(byte[] data, string deviceToHostConverter)
        {
            IDeviceToHostConverter convertor = _DataSource.GetDeviceToHostConvertor(deviceToHostConverter);
            ModbusItemValueResult itemValueResult = new ModbusItemValueResult();
            if (data != null)
            {
                convertor.Convert(new MemoryStream(data), ref itemValueResult);
            }
            return itemValueResult.Value;
        }
    }
}
