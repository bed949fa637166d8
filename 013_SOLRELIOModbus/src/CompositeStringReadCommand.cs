/*
 * Reads a composite string built from bytes of one or more Modbus registers. It reuses the integer
 * reader's flow but works in bytes instead of bits. SetCompositeChildItemData stores each child's
 * bytes, taken from its byte-swapped register, in the child's Data.
 * GetCompositeDataItemValueResult then joins these bytes in child order and converts them with the
 * composite's host converter.
 */
using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using DPI;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Implement ModbusComposite Read Command.
    /// </summary>
    public class CompositeStringReadCommand : CompositeIntegerReadCommand
    {
        private const int LowerByteIndex = 0;
        private const int UpperByteIndex = 1;

        public CompositeStringReadCommand(IModbusDataSource dataSource) : base(dataSource) {}

        /// <summary>
        /// Form the Data Item Definition based on the underlying registers
        /// </summary>
        /// <param name="bitItemDefinition">Definition of the child to update its data</param>
        /// <param name="itemValueResult">Base register item that owns this child</param>
        protected override void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, ModbusItemValueResult itemValueResult)
        {
            // Swap the bytes
            var bitsValue = SwapItemValueResult(itemValueResult);

            byte[] bits = null;

            if (bitsValue == null)
            {
                bitItemDefinition.Data = bits;
                Log.Error(string.Format("CompositeStringReadCommand::SetCompositeChildItemData: Failed to read register {0} ",
                    bitItemDefinition.Register));
                return;
            }

            bits = new byte[bitItemDefinition.Length];
            // Any Index other than 0 is treated as 1, so a child starts at the first or second
            // byte of the swapped register. For example, read bytes {0x41, 0x42} are swapped to
            // {0x42, 0x41}: Index 0 with Length 1 gives {0x42}, Index 1 gives {0x41}, and Length 2
            // gives both. An offset plus Length past the end of the register makes BlockCopy
            // throw.
            var tmpIndex = bitItemDefinition.Index == LowerByteIndex ? LowerByteIndex : UpperByteIndex;

            Buffer.BlockCopy(bitsValue, tmpIndex, bits, 0, bitItemDefinition.Length);

            bitItemDefinition.Data = bits;
        }

        protected byte[] SwapItemValueResult(ModbusItemValueResult itemValueResult)
        {
            var itemVal = itemValueResult.Value as byte[];
            // Returns the register bytes in reverse order, or null when the value is not a byte
            // array.
            return itemVal == null ? itemVal : itemVal.Reverse().ToArray();
        }

        /// <summary>
        /// Form the value of the Data Item Definition based on the underlying registers
        /// </summary>
        /// <param name="compositeIntDataItemDef">Definition of the composite to get its value</param>
        protected override ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            var itemValueResult = new ItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good
            };

            // The buffer holds the sum of the children's Length values in bytes, filled in child
            // order.
            var size = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Length);
            byte[] val = new byte[size];

            var startIndex = 0;
            foreach (var bitItemDef in compositeIntDataItemDef.BitItemDefinitions)
            {
                if (bitItemDef.Data != null)
                {
                    Buffer.BlockCopy(bitItemDef.Data as byte[], 0, val, startIndex, bitItemDef.Length);
                    startIndex += bitItemDef.Length;
                }
                else
                {
                    // At the first child without Data, the status becomes Bad and the loop stops.
                    // The partly filled buffer, with zeros after that point, is still converted
                    // and set as the Value.
                    Log.Error(string.Format("CompositeStringReadCommand::CompileCompositeDataItemValueResult: Failed to read composite item {0}", compositeIntDataItemDef.Name));
                    itemValueResult.StatusCode = StatusCode.Bad;
                    break;
                }
            }

            itemValueResult.Value = GetHostValue(val, compositeIntDataItemDef.DeviceToHostConverter);

            return itemValueResult;
        }
    }
}
