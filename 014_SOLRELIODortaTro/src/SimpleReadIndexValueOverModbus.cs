/*
 * Reads each requested parameter through the Modbus-over-HART items, using configuration to find
 * each register. For every item the tag's Index is written to TimePeriodCoeffIndex. The data type
 * code and the starting address from the item's definition are written next, and then
 * ModbusDataValue is read and stored under the tag name. The returned status is the one from the
 * last item's TimePeriodCoeffIndex write, and diagnosticInfo ends up holding the last address
 * write's diagnostics.
 */
using System;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using DPI.Util;
using SOLRELIO.HART;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    public class SimpleReadIndexValueOverModbus : HartCommand
    {
        #region Construction

        public SimpleReadIndexValueOverModbus()
            : base()
        {

        }

        public SimpleReadIndexValueOverModbus(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
           
        }

        #endregion

        #region Public Methods

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Ensure that the arguments are valid. 
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");


            diagnosticInfo = null;
            values = new ItemValueResultCollection();
            StatusCode retValue = StatusCode.Good;


            // Each item goes through all three device steps in turn, so n items mean 3n data
            // source calls.
            foreach (Item item in itemsToRead)
            {
                ItemResult itemResult = null;
                DiagnosticInfo info = new DiagnosticInfo();

                // The tag found for the item name supplies both the Index for TimePeriodCoeffIndex
                // and the Name used to look up the definition and to label the result.
                HartParameterTag tag = _Tag.Request.Find(item.Name);

                // retValue is overwritten on every pass, and the later address write and data read
                // do not change it.
                retValue = _HartDataSource.Write(context, new ItemValue("TimePeriodCoeffIndex", tag.Index), out itemResult, out info);
                // The definition gives the data type string, which is turned into a code below,
                // and in its Value the Modbus starting address.
                VariableDefinition dataItem = _Configuration.GetDataItemDefinition(tag.Name);

                // Write Mod Starting Address and DataType
                ItemValueCollection addressWrites = new ItemValueCollection();
                ItemValue address = new ItemValue("ModbusOverHartDataType", GetDataTypeValue(dataItem.DataType));
                addressWrites.Add(address);

                address = new ItemValue("ModbusOverHartStartingAddress", dataItem.Value);
                addressWrites.Add(address);

                ItemResultCollection addressItemResults = new ItemResultCollection();
                // This replaces diagnosticInfo on every pass, and its status is not checked before
                // the read.
                _HartDataSource.Write(context, addressWrites, out addressItemResults, out diagnosticInfo);
               
                // Read Mod Data Value
                ItemValueResult ivRead = new ItemValueResult();
                DiagnosticInfo diaginfo = new DiagnosticInfo();
                _HartDataSource.Read(context, new Item("ModbusDataValue"), out ivRead, out diaginfo);
                ItemValueResult ivResult = new ItemValueResult(tag.Name);
                ivResult.Value = ivRead.Value;
                values.Add(ivResult);
            }

            return retValue;
        }

        /// <summary>
        /// Maps a configuration type name to the code written to ModbusOverHartDataType. ToLower
        /// makes the match case-insensitive, so "Float" gives 4, "UInt32" gives 3 and "Bool" gives
        /// 1. Any name not listed, for example "double", falls back to 2, the same code as int16.
        /// </summary>
        private int GetDataTypeValue(string DataType)
        {
            int retValue = 2;
            switch (DataType.ToLower())
            {
                case "int16":
                case "uint16":
                    retValue = 2;
                    break;
                case "int32":
                case "uint32":
                    retValue = 3;
                    break;
                case "float":
                    retValue = 4;
                    break;
                case "bool":
                    retValue = 1;
                    break;
            }

            return retValue;
        }

        #endregion
    }
}
