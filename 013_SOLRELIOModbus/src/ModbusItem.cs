using System.Collections.Generic;
using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// A raw Modbus data item to read: its definition (Tag) tells where it lives and how long it is.
    /// </summary>
    public class ModbusItem
    {
        public ModbusItem(ModbusCommandDefinition tag)
        {
            Tag = tag;
        }

        /// <summary>
        /// Gets or sets the item's definition.
        /// </summary>
        public ModbusCommandDefinition Tag { get; set; }
    }

    /// <summary>
    /// A raw Modbus item with a value: the host value to write, or the bytes read.
    /// </summary>
    public class ModbusItemValue : ModbusItem
    {
        public ModbusItemValue(ModbusCommandDefinition tag)
            : base(tag)
        {
        }

        public object Value { get; set; }
    }

    /// <summary>
    /// The bytes read for a raw Modbus item and the status of the read (Good until set).
    /// </summary>
    public class ModbusItemValueResult : ModbusItemValue
    {
        public ModbusItemValueResult()
            : this(null)
        {
        }

        public ModbusItemValueResult(ModbusCommandDefinition tag)
            : base(tag)
        {
            StatusCode = StatusCode.Good;
        }

        public StatusCode StatusCode { get; set; }
    }

    /// <summary>
    /// The outcome of writing a raw Modbus item, with the frames exchanged.
    /// </summary>
    public class ModbusItemResult : ModbusItem
    {
        public ModbusItemResult(ModbusCommandDefinition tag, StatusCode statusCode)
            : base(tag)
        {
            StatusCode = statusCode;
        }

        public StatusCode StatusCode { get; set; }

        public ModbusFrame RequestFrame { get; set; }

        public ModbusFrame ResponseFrame { get; set; }
    }

    /// <summary>
    /// Raw Modbus items in request order.
    /// </summary>
    public class ModbusItemCollection : List<ModbusItem>
    {
    }

    /// <summary>
    /// Read results in request order, found by item name.
    /// </summary>
    public class ModbusItemValueResultCollection : List<ModbusItemValueResult>
    {
        /// <summary>
        /// Index of the first result for the item of that name, or -1.
        /// </summary>
        public int IndexOf(string name)
        {
            return FindIndex(r => r.Tag != null && r.Tag.Name == name);
        }
    }

    /// <summary>
    /// Orders items by address (items at the same address count as one).
    /// </summary>
    public class ModbusAddressCompare : IComparer<ModbusItem>
    {
        public int Compare(ModbusItem x, ModbusItem y)
        {
            return x.Tag.Address.CompareTo(y.Tag.Address);
        }
    }
}
