/*
 * Reads the register at fixed address 441, with data type code 1, through the Modbus-over-HART
 * items and returns it as one result named UserDefinedCompressibility. The selection is written
 * first and ModbusDataValue is read second, because the read carries no address. The statuses of
 * the write and the read are not looked at, so the method returns Good once the guards pass.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using DPI.Util;
using SOLRELIO.HART;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    public class ReadSaveDensityOffsetOverModbusCommand : HartCommand
    {
        #region Construction

        public ReadSaveDensityOffsetOverModbusCommand()
            : base()
        {

        }

        public ReadSaveDensityOffsetOverModbusCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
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
            // Code 1 is the code GetDataTypeValue in the index-based commands gives to "bool".
            ItemValue address = new ItemValue("ModbusOverHartDataType", 1);

            addressWrites.Add(address);

            address = new ItemValue("ModbusOverHartStartingAddress", 441);
            addressWrites.Add(address);

            ItemResultCollection itemResults = new ItemResultCollection();
            // The returned status is dropped, and diagnosticInfo is whatever this write reports.
            _HartDataSource.Write(context, addressWrites, out itemResults, out diagnosticInfo);


            //Read Mod Data Value
           
            ItemValueResult ivRead = new ItemValueResult();
            DiagnosticInfo info = new DiagnosticInfo();

            _HartDataSource.Read(context, new Item("ModbusDataValue"), out ivRead, out info);
            // The result name is fixed, and the read value passes through without conversion.
            ItemValueResult ivResult = new ItemValueResult("UserDefinedCompressibility");
            ivResult.Value = ivRead.Value;
            values.Add(ivResult);

            // result still holds the Good set above, whatever the write and read returned.
            return result;
        }

        #endregion
    }
}
