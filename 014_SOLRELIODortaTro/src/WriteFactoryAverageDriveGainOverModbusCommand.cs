/*
 * Writes a value to the fixed register at address 4517 as data type code 4. The type, the address
 * and the value go to the HART data source in one Write call, and that call's status and results
 * are returned unchanged. Only itemsToWrite[0] is used, so the collection must hold at least one
 * item, and any extra items are ignored.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using DPI.Util;
using SOLRELIO.HART;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    public class WriteFactoryAverageDriveGainOverModbusCommand : HartCommand
    {
        #region Construction

        public WriteFactoryAverageDriveGainOverModbusCommand()
            : base()
        {

        }

        public WriteFactoryAverageDriveGainOverModbusCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {

        }

        #endregion

        #region Public Methods

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            //Write Mod Starting Address and DataType
            ItemValueCollection addressWrites = new ItemValueCollection();
            ItemValue address = new ItemValue("ModbusOverHartDataType", 4);

            addressWrites.Add(address);


            // The address goes after the data type and before the value, the same order the read
            // command uses for its selection.
            address = new ItemValue("ModbusOverHartStartingAddress", 4517);
            addressWrites.Add(address);

            // Write Value to write
            ItemValue value = new ItemValue("ModbusDataValue", itemsToWrite[0].Value);
            addressWrites.Add(value);

            // This empty collection is replaced by the data source's out argument.
            results = new ItemResultCollection();
             return _HartDataSource.Write(context, addressWrites, out results, out diagnosticInfo);

         }

        #endregion
    }
}
