/*
 * Reads the register at fixed address 4172 with data type code 4 through the Modbus-over-HART
 * items and returns it as one result named DEN_ViscRangeScale_Hart. The data type and address are
 * written in a single batch before ModbusDataValue is read, because the read itself names no
 * register. The statuses of the write and the read are not checked, so the method returns Good
 * once the context and item list pass the guards.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using DPI.Util;
using SOLRELIO.HART;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    public class ReadVisRangeScaleOverModbusCmd : HartCommand
    {
        #region Construction

        public ReadVisRangeScaleOverModbusCmd()
            : base()
        {

        }

        public ReadVisRangeScaleOverModbusCmd(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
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
            // Type code 4 is the one GetDataTypeValue in the index-based commands gives to
            // "float".
            ItemValue address = new ItemValue("ModbusOverHartDataType", 4);

            addressWrites.Add(address);

            address = new ItemValue("ModbusOverHartStartingAddress", 4172);
            addressWrites.Add(address);

            ItemResultCollection itemResults = new ItemResultCollection();
            // The status of this write is discarded, so the read below runs even if the selection
            // did not succeed.
            _HartDataSource.Write(context, addressWrites, out itemResults, out diagnosticInfo);


            //Read Mod Data Value
           
            ItemValueResult ivRead = new ItemValueResult();
            DiagnosticInfo info = new DiagnosticInfo();

            // As in the other fixed reads, the value is ModbusDataValue, read after float type 4
            // and address 4172 are selected.
            _HartDataSource.Read(context, new Item("ModbusDataValue"), out ivRead, out info);
            // Only one result is produced, whatever items were requested.
            ItemValueResult ivResult = new ItemValueResult("DEN_ViscRangeScale_Hart");
            ivResult.Value = ivRead.Value;
            values.Add(ivResult);

            return result;
        }

        #endregion
    }
}
