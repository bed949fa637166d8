/*
 * Reads one fixed device value through the Modbus-over-HART items. The command first writes a data
 * type code and a starting address to the HART data source, then reads ModbusDataValue and returns
 * it under the name FactoryAvgDriveGain. The names in itemsToRead are only checked for being
 * non-empty, because the register is fixed in code. If either step is not Good, the call ends with
 * that step's status and no value.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using DPI.Util;
using SOLRELIO.HART;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    public class ReadFactoryAverageDriveGainOverModbusCommand : HartCommand
    {
        #region Construction

        public ReadFactoryAverageDriveGainOverModbusCommand()
            : base()
        {

        }

        public ReadFactoryAverageDriveGainOverModbusCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
           
        }

        #endregion

        #region Public Methods

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            StatusCode result;
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            result = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfo = null;

            //Write Mod Starting Address and DataType
            ItemValueCollection addressWrites = new ItemValueCollection();
            // Type code 4 is the code GetDataTypeValue in the index-based commands gives to
            // "float".
            ItemValue address = new ItemValue("ModbusOverHartDataType", 4);

            addressWrites.Add(address);

            address = new ItemValue("ModbusOverHartStartingAddress", 4517);
            addressWrites.Add(address);

            ItemResultCollection itemResults = new ItemResultCollection();
            // Both selections go to the data source in one Write call, with the data type added
            // before the address.
            result = _HartDataSource.Write(context, addressWrites, out itemResults, out diagnosticInfo);
            // The read below takes no address of its own, so it is skipped when the selection
            // write fails.
            if (result != StatusCode.Good)
            {
                return result;
            }


            //Read Mod Data Value
           
            ItemValueResult ivRead = new ItemValueResult();
            DiagnosticInfo info = new DiagnosticInfo();

            result = _HartDataSource.Read(context, new Item("ModbusDataValue"), out ivRead, out info);
            if (result != StatusCode.Good)
            {
                return result;
            }
            // The value is stored under a fixed result name whatever names the caller asked for,
            // so values always holds exactly one entry on success.
            ItemValueResult ivResult = new ItemValueResult("FactoryAvgDriveGain");
            ivResult.Value = ivRead.Value;
            values.Add(ivResult);

            return result;
        }

        #endregion
    }
}
