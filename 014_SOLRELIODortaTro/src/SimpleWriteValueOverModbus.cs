/*
 * Forwards written item values to a HART data source as Modbus writes. For each item named in the
 * command's request tags, it sets a same-named property on the data source by reflection. It then
 * looks up the tag's variable definition and sends three values through the data source's Write: a
 * data-type code, the definition's value as starting address, and the item value. Each item gets
 * one result carrying the current status.
 */
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.HART;
using SOLRELIO.Network;
using DPI.Util;
using System;
using System.Reflection;

namespace SOLRELIO.DortaTro
{
	public class SimpleWriteValueOverModbus : HartCommand
    {
        /// <summary>
        /// Kept so Write can look up variable definitions by tag name.
        /// </summary>
        private HartConfiguration Hartconfig;
        public SimpleWriteValueOverModbus()
            : base()
        {
        }

        public SimpleWriteValueOverModbus(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            Hartconfig = config;
        }

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            diagnosticInfo = null;
            results = new ItemResultCollection();

            // Carried across loop iterations, so an item with no definition reports the previous
            // item's write status, or Good if nothing was written yet.
            StatusCode returnStatusCode = StatusCode.Good;
            foreach (ItemValue item in itemsToWrite)
            {
                HartParameterTag tag = _Tag.Request.Find(item.Name);

                if (tag != null)
                {
                    // Matches public properties of HartDataSource by exact name; items whose names
                    // match no property are skipped silently.
                    PropertyInfo prop = typeof(SOLRELIO.HART.HartDataSource).GetProperty(item.Name);

                    if (prop != null)
                        prop.SetValue(_HartDataSource, item.Value, null);
                }

                // A null tag gives a null definition, so unknown items are never written.
                SOLRELIO.Common.VariableDefinition elementDeclaration = tag != null ? Hartconfig.GetDataItemDefinition(tag.Name) : null;
                if (elementDeclaration != null)
                {
                    ItemResultCollection resultItems = new ItemResultCollection();
                    ItemValueCollection valueItems = new ItemValueCollection();
                    // Replaced on each write, so only the last written item's diagnostics are
                    // returned.
                    diagnosticInfo = new DiagnosticInfoCollection();

                    ItemValue pollrecord = new ItemValue("ModbusOverHartDataType", GetDataTypeValue(elementDeclaration.DataType));
                    valueItems.Add(pollrecord);

                    pollrecord = new ItemValue("ModbusOverHartStartingAddress", elementDeclaration.Value);
                    valueItems.Add(pollrecord);

                    pollrecord = new ItemValue("ModbusDataValue", item.Value);
                    valueItems.Add(pollrecord);
                    returnStatusCode =_HartDataSource.Write(new OperationContext(), valueItems, out resultItems, out diagnosticInfo);
                }
                ItemResult result = new ItemResult(new ItemIdentifier(item.Name));
                result.StatusCode = (SOLRELIO.Common.StatusCode)returnStatusCode.Code;
                results.Add(result);
            }
            return returnStatusCode;

        }

        /// <summary>
        /// Lowercases the name before matching, so "UInt32" gives 3; any unlisted name, such as
        /// "double", keeps the default 2. A null name throws on ToLower.
        /// </summary>
        private int GetDataTypeValue(string DataType)
        {
            int value = 2;
            switch(DataType.ToLower())
            {
                case "int16":
                case "uint16" :
                    value = 2;
                    break;
                case "int32":
                case "uint32":
                case "int24":
                case "uint24":
                    value = 3;
                    break;
                case "float":
                    value = 4;
                    break;
                case "bool" :
                case "byte":
                    value = 1;
                    break;
                default :
                    break;
                
            }
            return value;
        }
    }
}
