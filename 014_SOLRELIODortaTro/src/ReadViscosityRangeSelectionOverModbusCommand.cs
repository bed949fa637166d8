/*
 * Reads the register at fixed address 4165 with data type code 2 and returns its value as one
 * result named MBUS_ViscRangeSelIndex_Hart. The data type and address are written first, and then
 * ModbusDataValue is read, which makes this order required. The statuses from both calls are
 * ignored, so the method reports Good whenever the guards pass, and a failed read still adds a
 * result built from ivRead.Value.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using DPI.Util;
using SOLRELIO.HART;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    public class ReadViscosityRangeSelectionOverModbusCommand : HartCommand
    {
        #region Construction

        public ReadViscosityRangeSelectionOverModbusCommand()
            : base()
        {

        }

        public ReadViscosityRangeSelectionOverModbusCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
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
            // Code 2 is the code GetDataTypeValue in the index-based commands gives to "int16" and
            // "uint16", and it is also its fallback for unknown type names.
            ItemValue address = new ItemValue("ModbusOverHartDataType", 2);

            addressWrites.Add(address);

            address = new ItemValue("ModbusOverHartStartingAddress", 4165);
            addressWrites.Add(address);

            ItemResultCollection itemResults = new ItemResultCollection();
            // The selection goes in one Write call with the data type first, and its status is not
            // kept.
            _HartDataSource.Write(context, addressWrites, out itemResults, out diagnosticInfo);


            //Read Mod Data Value
           
            ItemValueResult ivRead = new ItemValueResult();
            DiagnosticInfo info = new DiagnosticInfo();

            _HartDataSource.Read(context, new Item("ModbusDataValue"), out ivRead, out info);
            ItemValueResult ivResult = new ItemValueResult("MBUS_ViscRangeSelIndex_Hart");
            ivResult.Value = ivRead.Value;
            values.Add(ivResult);

            // result is never reassigned after the guards, so this is always Good.
            return result;
        }

        #endregion
    }
}
