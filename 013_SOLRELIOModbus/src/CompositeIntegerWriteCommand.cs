/*
 * Writes a composite integer by read-modify-write over the registers that hold its bit fields.
 * Write first reads every register named by the composite's children, using the list built by
 * GetModbusItemCollection, and turns each register's current bytes into an integer with
 * ConvertToInteger. The value to write is split into consecutive bits, the first child taking the
 * lowest bits, and each child's bits replace its Index to Index+Size-1 range in its register. Each
 * changed register is then written back once, so bits outside every child's range keep the values
 * just read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using DPI;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Implement Modbus Composite Integer Write Command.
    /// </summary>
    public class CompositeIntegerWriteCommand : WriteCommand
    {
        public CompositeIntegerWriteCommand(IModbusDataSource dataSource) : base(dataSource) {}

        /// <summary>
        /// Perform a write to the Modbus device based on item type.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // The status stays Bad when the method leaves through the ConfigurationException
            // handler or finds no composite definition. On the normal path it is replaced by the
            // read status and then by the write statuses.
            var statusCode = StatusCode.Bad;
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 5100);
            diagnosticInfo = new DiagnosticInfo(5100);
            var values = new ItemValueResultCollection();
            ModbusItemResult modbusExceptionResponse = null;

            try
            {
                var cmdParameters = GetModbusItemCollection(itemToWrite, out values, out diagnosticInfo);
                DiagnosticInfoCollection diagnosticInfoCollection;
                ModbusItemValueResultCollection modbusResultCollection;
                // Reading before writing supplies the current contents of every register, so only
                // the composite's bits change. A failed read returns before anything is written.
                statusCode = _DataSource.Read(context, cmdParameters, out modbusResultCollection, 
                                                            out diagnosticInfoCollection);
                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(string.Format("CompositeIntegerWriteCommand::Write: Read Item {0} before write is failed.", itemToWrite.Name));
                    return statusCode;
                }

                // BitConverter.GetBytes gives the Int32 in host byte order, lowest byte first on a
                // little-endian host, so bit 0 of the array is the value's least significant bit.
                // Convert.ToInt32 throws for values it cannot convert to Int32.
                var bits = new BitArray(BitConverter.GetBytes(Convert.ToInt32(itemToWrite.Value)));
                var startIndex = 0;
                var modbusItemValueCollection = new List<ModbusItemValue>();
                var compositeIntDataItemDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name) as CompositeIntegerCommandDefinition;
                if (compositeIntDataItemDef == null)
                {
                    Log.Error(string.Format("CompositeIntegerWriteCommand::Write: ModbusCompositeIntegerCommandDefinition is not defined for {0}.", itemToWrite.Name));
                    statusCode = StatusCode.Bad;
                    return statusCode;
                }

                foreach (var itemDefinition in compositeIntDataItemDef.BitItemDefinitions)
                {
                    var modbusItemValue = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemDefinition.Register);
                    // Children that share a register reuse one ModbusItemValue, so a later child
                    // changes bits on top of those an earlier child already set.
                    var modbusItem = modbusItemValueCollection.Where(I => I.Tag.Name == itemDefinition.Register).FirstOrDefault();
                    if (modbusItem == null)
                    {
                        modbusItem = new ModbusItemValue(modbusItemValue);
                        modbusItemValueCollection.Add(modbusItem);
                        // The register's starting value is the read result with the same name,
                        // taken as a big-endian integer.
                        var val = modbusResultCollection.Where(RC => RC.Tag.Name == itemDefinition.Register).FirstOrDefault().Value as byte[];
                        modbusItem.Value = ConvertToInteger(val);
                    }

                    // Each bit of the child's range takes the next unused bit of the value. For
                    // example, value 0xAB with a first child at Index 0, Size 4 and a second child
                    // on the same register at Index 8, Size 4 sets register bits 0-3 to 0xB and
                    // bits 8-11 to 0xA, leaving the rest as read.
                    for (int i = itemDefinition.Index; i - itemDefinition.Index < itemDefinition.Size; i++)
                    {
                        var mask = 1 << i;
                        var val = Convert.ToInt32(modbusItem.Value);
                        modbusItem.Value = Convert.ToBoolean(bits.Get(startIndex)) ? val | mask : val & ~mask;
                        startIndex++;
                    }
                }

                // Each register is written in turn, and the status and result come from the first
                // failed write, or from the last one when all succeed.
                foreach (var modbusItemValue in modbusItemValueCollection)
                {
                    // diagnosticInfo is overwritten by every write, so it ends with the last
                    // register's diagnostic.
                    var writeStatus = _DataSource.Write(context, modbusItemValue, out modbusExceptionResponse, out diagnosticInfo);
                    if (StatusCode.IsGood(statusCode))
                    {
                        statusCode = writeStatus;
                        result.StatusCode = modbusExceptionResponse.StatusCode;
                    }
                }

                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(string.Format("CompositeIntegerWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
                }
            }
            catch (ConfigurationException e)
            {
                Log.Error("Exception Captured:", e);
                result.StatusCode = e.StatusCode;
                diagnosticInfo = e.DiagnosticInfo;
            }

            return statusCode;
        }

        /// <summary>
        /// GetModbusItemCollection from ModbusConfiguration.
        /// </summary>
        private ModbusItemCollection GetModbusItemCollection(ItemValue itemToRead, out ItemValueResultCollection values, out DiagnosticInfo diagnosticInfo)
        {
            // Builds the list of registers to read, with one ModbusItem per distinct Tag among the
            // composite's children. When a child's register lookup throws, that child is skipped
            // and the exception's status and diagnostic are kept in the single returned result;
            // with several such children the last one wins.
            var modbusItemValueCollection = new ModbusItemCollection();
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();

            // The composite's own definition is looked up outside the per-child try, so a
            // ConfigurationException here reaches the handler in Write.
            var modbusCommandDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToRead.Name);
            var itemValueResult = new ItemValueResult(new ItemIdentifier(itemToRead.Name), 0);
            var diagInfo = new DiagnosticInfo(0);

            itemValueResult.ClientHandle = itemToRead.ClientHandle;
            itemValueResult.ServerHandle = itemToRead.ServerHandle;

            foreach (var bitItem in modbusCommandDefinition.GetChildren())
            {
                var bitItemDefinition = (BitItemDefinition) bitItem;

                try
                {
                    var bitItemValue = _DataSource.ModbusConfiguration.GetDataItemDefinition(bitItemDefinition.Register);

                    if (bitItemValue != null)
                    {
                        var item = new ModbusItem(bitItemValue);
                        if (modbusItemValueCollection.Find(p => p.Tag == item.Tag) == null)
                        {
                            modbusItemValueCollection.Add(item);
                        }
                    }
                    else
                    {
                        Log.Debug(string.Format("CompositeIntegerWriteCommand::GetModbusItemCollection. " +
                            "ModbusDataItemDefinition is not found for {0} ", bitItemDefinition.Register));
                    }
                }
                catch (ConfigurationException e)
                {
                    Log.Error("Configuration Exception in Write:CompositeIntegerWriteCommand", e);
                    itemValueResult.StatusCode = e.StatusCode;
                    diagInfo = e.DiagnosticInfo;
                }
            }

            values.Add(itemValueResult);
            diagnosticInfo = diagInfo;
            return modbusItemValueCollection;
        }

        /// <summary>
        /// Folds the bytes as a big-endian number: {0x12, 0x34} gives 0x1234 and an empty array
        /// gives 0. With more than four bytes, the leading bytes are shifted out of the Int32.
        /// </summary>
        private int ConvertToInteger(byte[] data)
        {
            var val = 0;
            for (int i = 0; i < data.Count(); i++)
            {
                val <<= 8;
                val |= data[i];
            }

            return val;
        }
    }
}
