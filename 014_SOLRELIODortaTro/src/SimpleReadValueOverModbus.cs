/*
 * Reads HART parameters through a Modbus mapping. For each requested item it writes a register
 * count and a starting address to the HART data source, then reads a single value item. The item
 * is looked up in the command's request tags, and its variable definition comes from the
 * configuration kept by the constructor. Each write is followed directly by the read of
 * "ModbusDataValue", so the two steps must stay paired and in that order. 24-bit types are
 * reshaped before the value is returned.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.HART;
using SOLRELIO.Network;
using DPI.Util;
using SOLRELIO.DortaTro;
using System;
using System.Linq;

namespace SOLRELIO.DortaTro
{
    public class SimpleReadValueOverModbus : HartCommand
    {
        private HartConfiguration Hartconfig;
        public SimpleReadValueOverModbus() { }

        public SimpleReadValueOverModbus(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel) : base(dataSource, tag, config, channel)
        {
            Hartconfig = config;
        }
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            // validate parameters.
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            // initialize out parameters.
            diagnosticInfo = null;
            values = new ItemValueResultCollection();
            // Starts Good and is replaced by each failing item's status, so the last failure is
            // what the caller sees.
            StatusCode result = StatusCode.Good;
            foreach (Item item in itemsToRead)
            {
                // Items with no matching request tag are skipped, add no value and leave the
                // status unchanged.
                HartParameterTag tag = _Tag.Request.Find(item.Name);
                if (tag == null)
                {
                    continue;
                }
                // The definition's DataType sets both the register count written below and the
                // conversion after the read, and its Value is sent as the starting address.
                VariableDefinition dataitem = Hartconfig.GetDataItemDefinition(tag.Name);

                ItemValueCollection writeValues = new ItemValueCollection();

                // For example, "UInt24" is lowercased to "uint24" and sends 3.
                SOLRELIO.Data.ItemValue writeValue = new SOLRELIO.Data.ItemValue("ModbusOverHartDataType", GetDataTypeValue(dataitem.DataType));
                writeValues.Add(writeValue);

                writeValue = new SOLRELIO.Data.ItemValue("ModbusOverHartStartingAddress", dataitem.Value);
                writeValues.Add(writeValue);

                ItemResultCollection resultWrite = new ItemResultCollection();
                // A failed write skips the read, and diagnosticInfo is overwritten on each pass,
                // so only the last item's diagnostics reach the caller.
                StatusCode status = _HartDataSource.Write(context, writeValues, out resultWrite, out diagnosticInfo);

                // read value from device.
                ItemValueResult valueResult = new ItemValueResult();
                DiagnosticInfo diagnostic = new DiagnosticInfo();
                if (StatusCode.IsGood(status))
                {
                    status = _HartDataSource.Read(context, new Item("ModbusDataValue"), out valueResult, out diagnostic);
                }
                // Holds the write's status if the write failed, otherwise the read's status.
                if (!StatusCode.IsGood(status))
                {
                    result = status;
                    continue;
                }

                // For an int24 read of 0xFFFFFF, the XOR-then-subtract below gives 0x7FFFFF -
                // 0x800000 = -1, while 0x7FFFFF stays 8388607.
                ItemValueResult itemValueResult = new ItemValueResult(tag.Name);

                // For 24-bit types only the low 24 bits are kept, e.g. 0x12ABCDEF becomes
                // 0xABCDEF; int24 values are then sign-extended, uint24 values stay unsigned.
                if (dataitem.DataType.ToLower() == "int24")
                    itemValueResult.Value = (int)(((Convert.ToInt64(valueResult.Value) & 0xFFFFFF) ^ 0x800000) - 0x800000);
                else if (dataitem.DataType.ToLower() == "uint24")
                    itemValueResult.Value = (uint)(Convert.ToInt64(valueResult.Value) & 0xFFFFFF);
                else
                    itemValueResult.Value = valueResult.Value;

                // Add result to successful results.
                values.Add(itemValueResult);
            }
            // Good unless an item's write or read failed; such an item gets no value.
            return result;
        }

        /// <summary>
        /// Maps a type name to the count sent as ModbusOverHartDataType, ignoring case: 1 for bool
        /// and byte, 3 for 32- and 24-bit integers, 4 for float, and 2 for int16, uint16 and any
        /// unrecognized name.
        /// </summary>
        private int GetDataTypeValue(string DataType)
        {
            int NumberOfRegisters = 2; // INT16 and UINT16
            if (DataType.ToLower() == "int32" || DataType.ToLower() == "uint32" || DataType.ToLower() == "int24" || DataType.ToLower() == "uint24")
            {
                NumberOfRegisters = 3; // INT32 and UINT32
            }
            else if (DataType.ToLower() == "float")
            {
                NumberOfRegisters = 4;
            }
            else if (DataType.ToLower() == "bool" || DataType.ToLower() == "byte")
            {
                NumberOfRegisters = 1;
            }
            return NumberOfRegisters;
        }
    }
}
