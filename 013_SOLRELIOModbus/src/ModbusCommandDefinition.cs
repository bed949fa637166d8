using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// A Modbus data item of the device configuration: where it lives (location type, address,
    /// length in bytes), which read and write commands handle it and which converters turn its
    /// bytes into a host value and back.
    /// <code>&lt;item name="MassFlowRate" locationType="HoldingRegister" address="247" length="4"
    ///       readCommand="Default" writeCommand="Default" deviceToHostConverter="Float" hostToDeviceConverter="Float"/&gt;</code>
    /// </summary>
    [Serializable]
    public class ModbusCommandDefinition : ElementDefinition
    {
        /// <summary>
        /// Gets or sets the first coil or register (as sent in the frame).
        /// </summary>
        [ConfigXMLField("address")]
        public int Address { get; set; }

        /// <summary>
        /// Gets or sets the size in bytes (two per register; one for a coil or input bit).
        /// </summary>
        [ConfigXMLField("length")]
        public int Length { get; set; }

        /// <summary>
        /// Gets or sets the data table the item lives in.
        /// </summary>
        [ConfigXMLField("locationType")]
        public LocationType LocationType { get; set; }

        /// <summary>
        /// Gets or sets the name of the read command (readCommandSection).
        /// </summary>
        [ConfigXMLField("readCommand")]
        public string ReadCommand { get; set; }

        /// <summary>
        /// Gets or sets the name of the write command (writeCommandSection).
        /// </summary>
        [ConfigXMLField("writeCommand")]
        public string WriteCommand { get; set; }

        /// <summary>
        /// Gets or sets the name of the device-to-host converter (deviceToHostConverterSection).
        /// </summary>
        [ConfigXMLField("deviceToHostConverter")]
        public string DeviceToHostConverter { get; set; }

        /// <summary>
        /// Gets or sets the name of the host-to-device converter (hostToDeviceConverterSection).
        /// </summary>
        [ConfigXMLField("hostToDeviceConverter")]
        public string HostToDeviceConverter { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1} {2}, {3} bytes)", Name, LocationType, Address, Length);
        }
    }

    /// <summary>
    /// A bit range of a register item, part of a composite value:
    /// <code>&lt;bit register="StatusWord1" index="4" size="3"/&gt;</code> (bits 4..6).
    /// </summary>
    [Serializable]
    public class BitItemDefinition : ElementDefinition
    {
        /// <summary>
        /// Gets or sets the name of the register item the bits come from.
        /// </summary>
        [ConfigXMLField("register")]
        public string Register { get; set; }

        /// <summary>
        /// Gets or sets the first bit (or, for bytes, 0 = low byte, else high byte).
        /// </summary>
        [ConfigXMLField("index")]
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the number of bits.
        /// </summary>
        [ConfigXMLField("size")]
        public int Size { get; set; }

        /// <summary>
        /// Gets or sets the number of bytes (byte items).
        /// </summary>
        [ConfigXMLField("length")]
        public int Length { get; set; }

        /// <summary>
        /// Gets or sets the part read last (a BitArray of Size bits, or the bytes of a byte item);
        /// null when the register could not be read.
        /// </summary>
        public object Data { get; set; }
    }

    /// <summary>
    /// A byte range of a register item, part of a composite string:
    /// <code>&lt;byte register="DeviceTag1" index="0" length="2"/&gt;</code>.
    /// </summary>
    [Serializable]
    public class ByteItemDefinition : BitItemDefinition
    {
    }

    /// <summary>
    /// An integer made of bit ranges of one or more registers; the first range gives the least
    /// significant bits. maskValue, when positive, is applied to the converted value.
    /// </summary>
    [Serializable]
    public class CompositeIntegerCommandDefinition : ModbusCommandDefinition
    {
        private List<BitItemDefinition> _BitItemDefinitions = new List<BitItemDefinition>();

        [ConfigXMLField("maskValue")]
        public int MaskValue { get; set; }

        /// <summary>
        /// Gets the parts, in definition order.
        /// </summary>
        public List<BitItemDefinition> BitItemDefinitions
        {
            get { return _BitItemDefinitions; }
        }

        /// <summary>
        /// Rebuilds BitItemDefinitions from the child elements.
        /// </summary>
        public virtual void UpdateCompositeItemDefinitions()
        {
            _BitItemDefinitions = GetChildren().OfType<BitItemDefinition>().ToList();
        }

        protected override Type GetChildElementType(string xmlName)
        {
            return typeof(BitItemDefinition);
        }

        protected override void OnLoaded()
        {
            UpdateCompositeItemDefinitions();
        }
    }

    /// <summary>
    /// A text made of bytes of one or more registers (children &lt;byte&gt;).
    /// </summary>
    [Serializable]
    public class CompositeStringCommandDefinition : CompositeIntegerCommandDefinition
    {
        protected override Type GetChildElementType(string xmlName)
        {
            return typeof(ByteItemDefinition);
        }
    }

    /// <summary>
    /// One state: the value reported (value) when the raw value equals enumValue (enum states) or
    /// when its expression holds (bit states). Children: the bit ranges forming the raw value
    /// (&lt;bit&gt;) or one &lt;expression&gt;.
    /// </summary>
    [Serializable]
    public class StateItemDefinition : ElementDefinition
    {
        [ConfigXMLField("enumValue")]
        public int EnumValue { get; set; }

        protected override Type GetChildElementType(string xmlName)
        {
            return xmlName == "expression" ? typeof(ExpressionDefinition) : typeof(BitItemDefinition);
        }
    }

    /// <summary>
    /// A logical expression over register bits, as its value or text:
    /// <code>&lt;expression&gt;StatusWord1[0] &amp;&amp; !StatusWord1[2]&lt;/expression&gt;</code>;
    /// operands are Register[bit] (bit 0 = least significant) or a coil/input item name; operators
    /// !, &amp;&amp;, ||, parentheses.
    /// </summary>
    [Serializable]
    public class ExpressionDefinition : ElementDefinition
    {
    }

    /// <summary>
    /// An enumerated value: the bit ranges of the states form a raw integer, reported as the value
    /// of the state whose enumValue it equals.
    /// </summary>
    [Serializable]
    public class EnumStateCommandDefinition : CompositeIntegerCommandDefinition
    {
        /// <summary>
        /// Gets the states.
        /// </summary>
        public IEnumerable<StateItemDefinition> EnumStateItems
        {
            get { return GetChildren().OfType<StateItemDefinition>(); }
        }

        /// <summary>
        /// The bit ranges of all states, each register range once.
        /// </summary>
        public override void UpdateCompositeItemDefinitions()
        {
            List<BitItemDefinition> bits = new List<BitItemDefinition>();
            foreach (BitItemDefinition bit in EnumStateItems.SelectMany(s => s.GetChildren().OfType<BitItemDefinition>()))
            {
                if (!bits.Any(b => b.Register == bit.Register && b.Index == bit.Index && b.Size == bit.Size))
                {
                    bits.Add(bit);
                }
            }
            BitItemDefinitions.Clear();
            BitItemDefinitions.AddRange(bits);
        }

        protected override Type GetChildElementType(string xmlName)
        {
            return typeof(StateItemDefinition);
        }
    }

    /// <summary>
    /// A state chosen by logical expressions: the value of the first state whose expression holds.
    /// </summary>
    [Serializable]
    public class BitStateCommandDefinition : ModbusCommandDefinition
    {
        protected override Type GetChildElementType(string xmlName)
        {
            return typeof(StateItemDefinition);
        }
    }
}
