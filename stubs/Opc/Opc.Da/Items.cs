// Replaces the OPC .NET API (only the members this project calls): Item, ItemResult, ItemValue,
// ItemValueResult, Quality.
using System;

namespace Opc.Da
{
    /// <summary>An item to add to or read from a subscription.</summary>
    [Serializable]
    public class Item : ItemIdentifier
    {
    }

    /// <summary>AddItems result: the server handle (null on failure) and the result of adding.</summary>
    [Serializable]
    public class ItemResult : Item
    {
        public ResultID ResultID { get; set; }
    }

    /// <summary>An item with a value, as written or read.</summary>
    [Serializable]
    public class ItemValue : ItemIdentifier
    {
        public object Value { get; set; }
        public Quality Quality { get; set; }
        public DateTime Timestamp { get; set; }
    }

    /// <summary>Read result of one item.</summary>
    [Serializable]
    public class ItemValueResult : ItemValue
    {
        public ResultID ResultID { get; set; }
    }

    /// <summary>OPC quality word (0xC0 good, 0x00 bad, 0x18 bad: communication failure).</summary>
    [Serializable]
    public struct Quality
    {
        private readonly short _code;

        public static readonly Quality Good = new Quality(0xC0);
        internal static readonly Quality Bad = new Quality(0x00);
        internal static readonly Quality CommFailure = new Quality(0x18);

        private Quality(short code)
        {
            _code = code;
        }

        public override string ToString()
        {
            if (_code == 0xC0) return "good";
            if (_code == 0x18) return "bad (comm failure)";
            return _code == 0 ? "bad" : string.Format("0x{0:X2}", _code);
        }
    }
}
