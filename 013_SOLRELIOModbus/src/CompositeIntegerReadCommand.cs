/*
 * Reads composite integer items, each assembled from bit fields spread over one or more Modbus
 * registers. GetReadCommandParameters turns the requested composite names into a list of the
 * distinct registers their children point at. Read resolves each composite definition and passes
 * it to GetItemValueResult. That method looks up each child's register result by name in the
 * inherited _modbusItemResultCollection and uses SetCompositeChildItemData to cut the child's bit
 * range out of it. GetCompositeDataItemValueResult then joins the children's bits, in child order,
 * into one value. CompositeStringReadCommand overrides these protected virtual steps to work on
 * bytes instead of bits.
 */
using System;
using System.Collections;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using DPI;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Implement ModbusComposite Read Command.
    /// </summary>
    public class CompositeIntegerReadCommand : ReadCommand
    {
        public CompositeIntegerReadCommand(IModbusDataSource dataSource) : base(dataSource) {}

        /// <summary>
        /// Get Read Command Parameters
        /// </summary>
        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The list is an inherited field, so it is emptied first, and the collection returned
            // is that same field.
            _ReadCommandParameters.Clear();

            foreach (var itemToRead in itemsToRead)
            {
                // Each requested item is a composite whose children name the registers to read. An
                // unknown name is logged and skipped, so it adds nothing to the list.
                var modbusCommandDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(((ItemIdentifier)itemToRead).Name);

                if (modbusCommandDefinition == null)
                {
                    Log.Debug(string.Format("CompositeIntegerReadCommand::GetModbusItemCollection. " +
                        "ModbusCommandDefinition is not found for {0} ", ((ItemIdentifier)itemToRead).Name));
                    continue;
                }

                foreach (var bitItem in modbusCommandDefinition.GetChildren())
                {
                    // Every child is cast to BitItemDefinition. A child of another type throws
                    // InvalidCastException, which the catch below does not handle.
                    var bitItemDefinition = (BitItemDefinition)bitItem;

                    try
                    {
                        var bitItemDataItemDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(bitItemDefinition.Register);
                        if (bitItemDataItemDef != null)
                        {
                            var item = new ModbusItem(bitItemDataItemDef);
                            // A register shared by several children, such as two 4-bit fields in
                            // one register, is listed once, because an item whose Tag equals one
                            // already present is skipped.
                            if (_ReadCommandParameters.Find(p => p.Tag == item.Tag) == null)
                            {
                                _ReadCommandParameters.Add(item);
                            }
                        }
                        else
                        {
                            Log.Debug(string.Format("CompositeIntegerReadCommand::GetReadParameters. " +
                                "ModbusCommandDefinition is not found for {0} ", bitItemDefinition.Name));
                        }
                    }
                    catch (ConfigurationException e)
                    {
                        // A ConfigurationException from one child is logged and drops only that
                        // child; the remaining children and items are still processed.
                        Log.Error("Problem to Read Command Parameters :", e);
                    }
                }
            }

            return _ReadCommandParameters;
        }

        /// <summary>
        /// Perform read from Modbus device based on item type.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // The returned status starts Good and is replaced by the status of each item that
            // reports an error, so it ends as the last error seen. Items whose lookup fails or
            // throws leave it unchanged.
            var statusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            foreach (var itemToRead in itemsToRead)
            {
                ItemValueResult itemValueResult = null;
                // Each item's diagnostic starts Bad and takes the item's own status only once a
                // value result has been built.
                var diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };

                try
                {
                    // A definition of another type gives null here, and the item is then
                    // reported as Bad.
                    var compositeIntDataItemDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(((ItemIdentifier) itemToRead).Name) as CompositeIntegerCommandDefinition;
                    if (compositeIntDataItemDef == null)
                    {
                        Log.Error(string.Format("CompositeIntegerReadCommand::Read: " +
                            "CompositeIntegerCommandDefinition is not found for {0} ", itemToRead.Name));
                        itemValueResult = new ItemValueResult {StatusCode = StatusCode.Bad, Name = itemToRead.Name};
                        // continue still runs the finally block, so the Bad result and the Bad
                        // diagnostic are added for this item too.
                        continue;
                    }
                    itemValueResult = GetItemValueResult(compositeIntDataItemDef);
                    diagnosticInfo.StatusCode = itemValueResult.StatusCode;

                    if (StatusCode.IsError(itemValueResult.StatusCode))
                    {
                        statusCode = itemValueResult.StatusCode;
                    }
                }
                catch (ConfigurationException e)
                {
                    diagnosticInfo = e.DiagnosticInfo;
                    itemValueResult = new ItemValueResult {StatusCode = StatusCode.Bad, Name = itemToRead.Name};
                    Log.Error("Error :", e);
                }
                finally
                {
                    // Adding in finally keeps values and diagnosticInfoCollection in step with
                    // itemsToRead: one entry each per item reached, in input order.
                    values.Add(itemValueResult);
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }
            }

            return statusCode;
        }

        /// <summary>
        /// Process the registers contained in the composite definition to form the value result for the composite definition
        /// </summary>
        protected virtual ItemValueResult GetItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult itemValueResult = null;
            compositeIntDataItemDef.UpdateCompositeItemDefinitions();
            foreach (var bitItemDef in compositeIntDataItemDef.BitItemDefinitions)
            {
                // Register results are found by register name. A register missing from the
                // collection is skipped here, and GetCompositeDataItemValueResult then acts on
                // whatever Data that child holds.
                var idx = _modbusItemResultCollection.IndexOf(bitItemDef.Register);
                if (idx >= 0)
                {
                    var modbusItemValueResult = _modbusItemResultCollection.ElementAt(idx);
                    // The first register result that is null or not Good ends the whole composite.
                    // The result carries that register's status, or Bad when the entry is null,
                    // and the value is never assembled.
                    if (modbusItemValueResult == null || !StatusCode.IsGood(modbusItemValueResult.StatusCode))
                    {
                        Log.Error(string.Format("CompositeIntegerReadCommand::GetItemValueResult: " +
                            "Failed to read Register {0} for  {1}", bitItemDef.Register, compositeIntDataItemDef.Name));
                        itemValueResult = new ItemValueResult(compositeIntDataItemDef.Name)
                        {
                            StatusCode = modbusItemValueResult != null ? modbusItemValueResult.StatusCode : StatusCode.Bad
                        };
                        return itemValueResult;
                    }

                    SetCompositeChildItemData(bitItemDef, modbusItemValueResult);
                }
            }

            itemValueResult = GetCompositeDataItemValueResult(compositeIntDataItemDef);
            // A MaskValue of zero or less means no mask. Otherwise the assembled value is
            // converted to Int32 and ANDed with the mask, so 0x3C with mask 0x0F gives 0x0C.
            if (compositeIntDataItemDef.MaskValue > 0 && itemValueResult.Value != null)
            {
                var val = Convert.ToInt32(itemValueResult.Value);
                itemValueResult.Value = val & compositeIntDataItemDef.MaskValue;
            }
            
            return itemValueResult;
        }

        /// <summary>
        /// Get Value of Item as a BitArray
        /// </summary>
        protected virtual BitArray GetModbusItemValueAsBitArray(ModbusItemValueResult itemValueResult)
        {
            // Registers arrive as byte arrays. Any other value type is treated like a missing
            // value and gives null.
            var val = itemValueResult.Value != null ? itemValueResult.Value as byte[] : null;

            if (itemValueResult.Tag.LocationType != ModbusLocationType.Coil)
            {
                // Reversing before building the BitArray puts the last byte's lowest bit at index
                // 0, so bit indices count up from the least significant bit of a big-endian
                // register. For bytes {0x12, 0x34}, indices 0-7 come from 0x34 and indices 8-15
                // from 0x12.
                return val == null ? null : new BitArray(val.Reverse().ToArray());
            }
            
            if (val == null)
            {
                return null;
            }

            // A coil yields a one-bit array, set when the first byte is non-zero, so a child on a
            // coil can only use Index 0 with Size 1.
            var tmpBits = new BitArray(1);
            tmpBits.Set(0, Convert.ToBoolean(val[0]));
            return tmpBits;
        }

        /// <summary>
        /// Rounds a bit count up to whole bytes: 16 bits gives 2, 17 gives 3 and 0 gives 0.
        /// </summary>
        protected int GetBytesCount(int bitCount)
        {
            var byteSize = bitCount / 8;
            if (bitCount % 8 != 0)
            {
                ++byteSize;
            }

            return byteSize;
        }

        /// <summary>
        /// Form the Data Item Definition based on the underlying registers
        /// </summary>
        /// <param name="bitItemDefinition">Definition of the child to update its data</param>
        /// <param name="itemValueResult">Base register item that owns this child</param>
        protected virtual void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, ModbusItemValueResult itemValueResult)
        {
            var bitsValue = GetModbusItemValueAsBitArray(itemValueResult);
            if (bitsValue == null)
            {
                // A null Data marks this child as unread, and GetCompositeDataItemValueResult
                // turns that into a Bad composite.
                bitItemDefinition.Data = null;
                Log.Error(string.Format("CompositeIntegerReadCommand::SetCompositeChildItemData: " +
                    "Failed to read register {0} ", bitItemDefinition.Register));
                return;
            }

            // Copies Size bits, starting at Index, into a new array starting at 0. For example,
            // Index 4 with Size 3 takes register bits 4, 5 and 6. Index plus Size must not exceed
            // the register's bit count, or BitArray.Get throws ArgumentOutOfRangeException.
            var bits = new BitArray(bitItemDefinition.Size);
            for (int i = bitItemDefinition.Index; i-bitItemDefinition.Index < bitItemDefinition.Size; i++)
            {
                bits.Set(i-bitItemDefinition.Index, bitsValue.Get(i));
            }

            bitItemDefinition.Data = bits;
        }

        /// <summary>
        /// Form the value of the Data Item Definition based on the underlying registers
        /// </summary>
        /// <param name="compositeIntDataItemDef">Definition of the composite to get its value</param>
        protected virtual ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            // The timestamp is local time from DateTime.Now, and quality is marked as not
            // specified.
            var itemValueResult = new ItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good
            };

            // The children's sizes add up to the composite's bit width; sizes 4 and 8, for
            // example, give 12 bits, stored in 2 bytes.
            var size = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
            var bufferCount = GetBytesCount(size);
            var val = new byte[bufferCount];
            
            var startIndex = 0;
            var bits = new bool[size];
            // Children are laid end to end in definition order, and the first child takes the
            // lowest bits. Any child without a BitArray makes the composite Bad and returns before
            // a value is set.
            foreach (var bitItemDef in compositeIntDataItemDef.BitItemDefinitions)
            {
                var tmpBits = bitItemDef.Data as BitArray;
                if (tmpBits != null)
                {
                    tmpBits.CopyTo(bits, startIndex);
                    startIndex += bitItemDef.Size; 
                }
                else
                {
                    Log.Error(string.Format("CompositeIntegerReadCommand::GetCompositeDataItemValueResult: Failed to read composite item {0}", compositeIntDataItemDef.Name));
                    itemValueResult.StatusCode = StatusCode.Bad;
                    return itemValueResult;
                }
            }

            var bitArray = new BitArray(bits);
            // BitArray.CopyTo packs index 0 into the lowest bit of the first byte, which gives
            // little-endian bytes. Reversing them when there is more than one byte puts the high
            // byte first: 12 bits holding 0xABC become {0xBC, 0x0A} and then {0x0A, 0xBC}.
            bitArray.CopyTo(val, 0);
            if (val.Length > 1)
            {
                val = val.Reverse().ToArray();
            }

            // GetHostValue turns the big-endian bytes into the host value, using the converter
            // named by the definition's DeviceToHostConverter.
            itemValueResult.Value = GetHostValue(val, compositeIntDataItemDef.DeviceToHostConverter);

            return itemValueResult;
        }
    }
}
