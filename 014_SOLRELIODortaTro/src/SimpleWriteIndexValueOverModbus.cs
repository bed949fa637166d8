/*
 * Writes each given value to the device through the Modbus-over-HART items, using configuration to
 * find each register. For each item it first copies the value into a HartDataSource property of
 * the same name, using reflection, if such a property exists. Then it writes the tag's Index to
 * TimePeriodCoeffIndex and sends the data type code, the starting address and the value in one
 * batch. Each item gets an ItemResult carrying the last status retValue held, and that status is
 * also returned.
 */
using System;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using DPI.Util;
using SOLRELIO.HART;
using SOLRELIO.Network;
using System.Reflection;

namespace SOLRELIO.DortaTro
{
    public class SimpleWriteIndexValueOverModbus : HartCommand
    {
        #region Construction

        public SimpleWriteIndexValueOverModbus()
            : base()
        {

        }

        public SimpleWriteIndexValueOverModbus(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {

        }

        #endregion

        #region Public Methods

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Ensure that the arguments are valid. 
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");


            diagnosticInfo = null;
            results = new ItemResultCollection();
            StatusCode retValue = StatusCode.Good;


            foreach (ItemValue item in itemsToWrite)
            {

                // write data to HartDataSource if it has the property
                PropertyInfo prop = typeof(HartDataSource).GetProperty(item.Name);
                if(prop != null)
                    prop.SetValue(_HartDataSource,item.Value,null);

                ItemResult itemResult = null;
                DiagnosticInfo info = new DiagnosticInfo();

                // The tag name, not the item name, is used to look up the configuration
                // definition.
                HartParameterTag tag = _Tag.Request.Find(item.Name);
                VariableDefinition dataItem = _Configuration.GetDataItemDefinition(tag.Name);

                ItemResult rtnWrite = null;
                // With no definition, no device write happens and retValue keeps its earlier
                // value, which is Good for the first item or the previous item's status otherwise.
                if (dataItem != null)
                {
                    ItemResultCollection itemResults = new ItemResultCollection();

                    // Write Value to write
                    ItemValueCollection addressWrites = new ItemValueCollection();
                    diagnosticInfo = new DiagnosticInfoCollection();
                    
                    // This status is overwritten by the batch write below, so only the batch
                    // status reaches the result.
                    retValue = _HartDataSource.Write(context, new ItemValue("TimePeriodCoeffIndex", tag.Index), out itemResult, out info);

                    // Write Mod Starting Address and DataType
                    ItemValue address = new ItemValue("ModbusOverHartDataType", GetDataTypeValue(dataItem.DataType));
                    addressWrites.Add(address);

                    address = new ItemValue("ModbusOverHartStartingAddress", dataItem.Value);
                    addressWrites.Add(address);

                    // Write Value to write
                    ItemValue value = new ItemValue("ModbusDataValue", item.Value);
                    addressWrites.Add(value);

                    retValue = _HartDataSource.Write(context, addressWrites, out itemResults, out diagnosticInfo);

                }

                // The result is keyed by the caller's item name and takes only the Code of
                // retValue.
                rtnWrite = new ItemResult(new ItemIdentifier(item.Name));
                rtnWrite.StatusCode = retValue.Code;
                results.Add(rtnWrite);
            }

            return retValue;
        }

        /// <summary>
        /// Same mapping as in the read command: after lowercasing, int16 and uint16 give 2, int32
        /// and uint32 give 3, float gives 4 and bool gives 1, and anything else gives 2.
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
