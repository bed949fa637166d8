/*
 * Writes a string across the bytes of one or more Modbus registers by read-modify-write. Write
 * reads every register named by the composite's children, using the list from
 * GetModbusItemCollection, and keeps each register's bytes in swapped order. The string is then
 * handed out in child order: each child takes its next Length characters as UTF-8 bytes and either
 * replaces a whole two-byte register or sets one byte of it. Finally, each register's bytes are
 * swapped back and turned into a host value by GetHostValue, and the register is written once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SOLRELIO.Common;
using SOLRELIO.Data;
using DPI;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Implement Modbus Composite String Write Command.
    /// </summary>
    public class CompositeStringWriteCommand : WriteCommand
    {
        public CompositeStringWriteCommand(IModbusDataSource dataSource) : base(dataSource) {}

        /// <summary>
        /// Perform a write to the Modbus device based on item type.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            var statusCode = StatusCode.Good;
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 5100);
            diagnosticInfo = new DiagnosticInfo(5100);
            var values = new ItemValueResultCollection();
            ModbusItemResult modbusExceptionResponse = null;

            try
            {
                var cmdParameters = GetModbusItemCollection(itemToWrite, out values, out diagnosticInfo);
                DiagnosticInfoCollection diagnosticInfoCollection;
                ModbusItemValueResultCollection modbusResultCollection;
                // The read supplies each register's current bytes, so a register byte that no
                // child covers keeps its value. A failed read returns before anything is written.
                statusCode = _DataSource.Read(context, cmdParameters, out modbusResultCollection, out diagnosticInfoCollection);
                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(string.Format("CompositeStringWriteCommand::Write: Read Item {0} before write is failed.",
                        itemToWrite.Name));
                    return statusCode;
                }
                var modbusItemValueCollection = new List<ModbusItemValue>();

                var str = itemToWrite.Value as string;
                // index counts the characters already handed out; readCmdIndex steps through the
                // read results, one per newly seen register.
                var readCmdIndex = 0;
                var index = 0;
                var compositeStringDataItemDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name) as CompositeStringCommandDefinition;
                if (compositeStringDataItemDef == null)
                {
                    Log.Error(string.Format("CompositeStringWriteCommand::Write: ModbusCompositeStringDataItemDefinition is not defined for {0}.", itemToWrite.Name));
                    statusCode = StatusCode.Bad;
                    return statusCode;
                }

                foreach (var itemDefinition in compositeStringDataItemDef.BitItemDefinitions)
                {
                    var byteItemDefinition = (ByteItemDefinition)itemDefinition;
                    var modbusCommandDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(byteItemDefinition.Register);
                    var modbusItemValue = modbusItemValueCollection.Where(I => I.Tag.Name == byteItemDefinition.Register).FirstOrDefault();

                    if (modbusItemValue == null)
                    {
                        modbusItemValue = new ModbusItemValue(modbusCommandDefinition);
                        modbusItemValueCollection.Add(modbusItemValue);
                        // Read results are taken by position: the read request holds each register
                        // once, in the order the children first name it.
                        var val = modbusResultCollection[readCmdIndex].Value as byte[];
                        if (val != null)
                        {
                            // Read bytes are stored reversed, the same swap the string reader
                            // applies, so byte positions 0 and 1 below match the reader's Index
                            // values.
                            modbusItemValue.Value = val.Reverse().ToArray();
                        }
                        readCmdIndex++;
                    }

                    byte[] bytes = null;

                    if (index < str.Length)
                    {
                        // A child takes at most Length characters from the current position. For
                        // example, "ABC" spread over children of Length 1, 1 and 2 gives "A", "B"
                        // and "C".
                        var length = (str.Length - index) >= byteItemDefinition.Length ? byteItemDefinition.Length : (str.Length - index);
                        var subString = str.Substring(index, length);
                        bytes = Encoding.UTF8.GetBytes(subString);
                    }

                    // Once the string is used up, a child gets two zero bytes, which clears its
                    // part of the register.
                    if (bytes == null)
                    {
                        bytes = new byte[2];
                    }

                    var tmp = modbusItemValue.Value as byte[];
                    // A Length-2 child replaces the whole register with its encoded bytes. Any
                    // other Length sets only the first encoded byte, at position 0 or 1 by Index,
                    // as in the reader.
                    if (byteItemDefinition.Length == 2)
                    {
                        // A single character left for the child fills the low byte.
                        tmp = bytes.Length < 2 ? new byte[] { bytes[0], 0 } : bytes;
                    }
                    else
                    {
                        if (bytes != null)
                        {
                            var lowerOrUpper = byteItemDefinition.Index == 0 ? 0 : 1;
                            tmp[lowerOrUpper] = bytes[0];
                        }
                    }

                    // The register keeps its bytes until it is written, so a later child of the
                    // same register finds them.
                    modbusItemValue.Value = tmp;

                    // index advances by the child's full Length even when fewer characters were
                    // left, so every later child sees the string as used up.
                    index += byteItemDefinition.Length;
                }

                foreach (var modbusItemValue in modbusItemValueCollection)
                {
                    // The bytes are swapped back and converted by the register's own
                    // DeviceToHostConverter, so Write receives the converter's host value.
                    modbusItemValue.Value = GetHostValue(modbusItemValue.Value as byte[], modbusItemValue.Tag.DeviceToHostConverter);
                    // As in the integer write, the first failed register write gives the status
                    // reported.
                    var writeStatus = _DataSource.Write(context, modbusItemValue, out modbusExceptionResponse, out diagnosticInfo);
                    if (StatusCode.IsGood(statusCode))
                    {
                        statusCode = writeStatus;
                        result.StatusCode = modbusExceptionResponse.StatusCode;
                    }
                }

                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(string.Format("CompositeStringWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
                }
            }
            catch (ConfigurationException e)
            {
                Log.Error("Configuration Exception in Write:CompositeStringWriteCommand", e);
                result.StatusCode = e.StatusCode;
                diagnosticInfo = e.DiagnosticInfo;
            }

            return statusCode;
        }

        /// <summary>
        /// Looks up the converter by name, reverses the bytes into a MemoryStream and lets the
        /// converter fill a fresh ModbusItemValueResult. With null data the converter is not
        /// called, and that fresh result's Value is returned.
        /// </summary>
        protected virtual object GetHostValue(byte[] data, string deviceToHostConverter)
        {
            var convertor = _DataSource.GetDeviceToHostConvertor(deviceToHostConverter);
            var itemValueResult = new ModbusItemValueResult();

            if(data != null)
            {
                // If data is byte[] setting value as byte[] causes it to write multiple addresses that are defined in CompositeDefinition.
		        var dataStream = new MemoryStream(data.Reverse().ToArray());
		        convertor.Convert(dataStream, ref itemValueResult);
            }
            return itemValueResult.Value;
        }

        /// <summary>
        /// Lists each distinct register named by the composite's byte children, as in the integer
        /// write. Children are cast to ByteItemDefinition, and a lookup that throws keeps that
        /// exception's status and diagnostic in the single returned result, the last such exception
        /// winning.
        /// </summary>
        private ModbusItemCollection GetModbusItemCollection(ItemValue itemToRead, out ItemValueResultCollection values, out DiagnosticInfo diagnosticInfo)
        {
            var modbusItemValueCollection = new ModbusItemCollection();
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();

            var modbusCommandDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToRead.Name);
            var itemValueResult = new ItemValueResult(new ItemIdentifier(itemToRead.Name), 0);
            var diagInfo = new DiagnosticInfo(0);

            itemValueResult.ClientHandle = itemToRead.ClientHandle;
            itemValueResult.ServerHandle = itemToRead.ServerHandle;

            foreach (var bitItem in modbusCommandDefinition.GetChildren())
            {
                var bitItemDefinition = (ByteItemDefinition) bitItem;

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
                        Log.Debug(string.Format("CompositeStringWriteCommand::GetModbusItemCollection. " +
                            "ModbusDataItemDefinition is not found for {0} ", bitItemDefinition.Name));
                    }
                }
                catch (ConfigurationException e)
                {
                    Log.Error("Configuration Exception in Write:CompositeStringWriteCommand", e);
                    itemValueResult.StatusCode = e.StatusCode;
                    diagInfo = e.DiagnosticInfo;
                }
            }

            values.Add(itemValueResult);
            diagnosticInfo = diagInfo;
            return modbusItemValueCollection;
        }
    }
}
