/*
 * Writes a value to the fixed register at address 441 with data type code 1, which is the type and
 * address the matching read command uses. The type, the address and the first item's value are
 * sent in one batch, and the data source's status, results and diagnostics are passed straight
 * back. The method indexes itemsToWrite[0] without guards, so an empty collection is not
 * supported.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using DPI.Util;
using SOLRELIO.HART;
using SOLRELIO.Network;


namespace SOLRELIO.DortaTro
{
    public class WriteSaveDensityOffsetOverModbusCommand : HartCommand
    {
        #region Construction

        public WriteSaveDensityOffsetOverModbusCommand()
            : base()
        {

        }

        public WriteSaveDensityOffsetOverModbusCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {

        }

        #endregion

        #region Public Methods

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            //Write Mod Starting Address and DataType
            ItemValueCollection addressWrites = new ItemValueCollection();
            // Code 1 is the code GetDataTypeValue gives to "bool" in the index-based commands.
            ItemValue address = new ItemValue("ModbusOverHartDataType", 1 );

            addressWrites.Add(address);


            address = new ItemValue("ModbusOverHartStartingAddress", 441);
            addressWrites.Add(address);

            // Write Value to write
            ItemValue value = new ItemValue("ModbusDataValue", itemsToWrite[0].Value);
            addressWrites.Add(value);

            results = new ItemResultCollection();
             return _HartDataSource.Write(context, addressWrites, out results, out diagnosticInfo);

         }

        #endregion
    }
}
