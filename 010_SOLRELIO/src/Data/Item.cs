using System;
using System.Collections.ObjectModel;
using System.Linq;
using SOLRELIO.Common;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Names a device item (variable) by its configured name.
    /// </summary>
    [Serializable]
    public class ItemIdentifier : ICloneable
    {
        public ItemIdentifier()
        {
        }

        public ItemIdentifier(string name)
        {
            Name = name;
        }

        /// <summary>
        /// A null source leaves every member null. Handles are copied by reference, not duplicated.
        /// </summary>
        public ItemIdentifier(ItemIdentifier item)
        {
            if (item != null)
            {
                Name = item.Name;
                ItemPath = item.ItemPath;
                ClientHandle = item.ClientHandle;
                ServerHandle = item.ServerHandle;
            }
        }

        public string Name { get; set; }

        /// <summary>
        /// Another name for Name; both read and write the same value.
        /// </summary>
        public string ItemName
        {
            get { return Name; }
            set { Name = value; }
        }

        public string ItemPath { get; set; }

        public object ClientHandle { get; set; }

        public object ServerHandle { get; set; }

        public string Key
        {
            // Path and name are joined without a separator: path "Line1." and name "Temp" give
            // "Line1.Temp", and a null path gives "Temp". Path "AB" with name "C" and path "A"
            // with name "BC" give the same key.
            get { return (ItemPath ?? string.Empty) + Name; }
        }

        public virtual object Clone()
        {
            // A shallow copy: Value, handles and other referenced objects are shared with the
            // clone.
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// An item to read, with its read options.
    /// </summary>
    [Serializable]
    public class Item : ItemIdentifier
    {
        public Item()
        {
        }

        public Item(string name) : base(name)
        {
        }

        public Item(ItemIdentifier item) : base(item)
        {
            // Read options are copied only from an Item. Other identifiers leave the defaults:
            // zero values and false flags.
            Item other = item as Item;
            if (other != null)
            {
                ReqType = other.ReqType;
                MaxAge = other.MaxAge;
                MaxAgeSpecified = other.MaxAgeSpecified;
                Deadband = other.Deadband;
                DeadbandSpecified = other.DeadbandSpecified;
                Active = other.Active;
                ActiveSpecified = other.ActiveSpecified;
                SamplingRate = other.SamplingRate;
                SamplingRateSpecified = other.SamplingRateSpecified;
            }
        }

        public Type ReqType { get; set; }
        public int MaxAge { get; set; }
        public bool MaxAgeSpecified { get; set; }
        public float Deadband { get; set; }
        public bool DeadbandSpecified { get; set; }
        public bool Active { get; set; }
        public bool ActiveSpecified { get; set; }
        public int SamplingRate { get; set; }
        public bool SamplingRateSpecified { get; set; }
    }

    /// <summary>
    /// A value of an item, read or to write.
    /// </summary>
    [Serializable]
    public class ItemValue : ItemIdentifier
    {
        public ItemValue()
        {
        }

        public ItemValue(string name) : base(name)
        {
        }

        public ItemValue(string name, object value) : base(name)
        {
            Value = value;
        }

        public ItemValue(ItemIdentifier item) : base(item)
        {
            // Value data is copied only from an ItemValue; Value itself is shared, not duplicated.
            ItemValue other = item as ItemValue;
            if (other != null)
            {
                Value = other.Value;
                Timestamp = other.Timestamp;
                TimestampSpecified = other.TimestampSpecified;
                Quality = other.Quality;
                QualitySpecified = other.QualitySpecified;
                Unit = other.Unit;
                Label = other.Label;
            }
        }

        public object Value { get; set; }
        public DateTime Timestamp { get; set; }
        public bool TimestampSpecified { get; set; }
        public object Quality { get; set; }
        public bool QualitySpecified { get; set; }
        public string Unit { get; set; }
        public string Label { get; set; }

        public override string ToString()
        {
            // For example, "Temp = 21.5", or "Temp = Null" when there is no value.
            return Name + " = " + (Value == null ? "Null" : Value.ToString());
        }
    }

    /// <summary>
    /// A value read, with the status of its read (Good after construction).
    /// </summary>
    [Serializable]
    public class ItemValueResult : ItemValue
    {
        public ItemValueResult()
        {
            StatusCode = StatusCode.Good;
        }

        public ItemValueResult(string name) : base(name)
        {
            StatusCode = StatusCode.Good;
        }

        public ItemValueResult(string name, int statusCode) : base(name)
        {
            StatusCode = new StatusCode(statusCode);
        }

        public ItemValueResult(ItemIdentifier item) : base(item)
        {
            ItemValueResult other = item as ItemValueResult;
            // A new StatusCode is built from the code, so the copy never shares the source's
            // instance. A source without a status gets Good.
            StatusCode = other != null && other.StatusCode != null ? new StatusCode(other.StatusCode.Code) : StatusCode.Good;
            if (other != null)
            {
                DiagnosticInfo = other.DiagnosticInfo;
                ResultID = other.ResultID;
            }
        }

        public ItemValueResult(ItemIdentifier item, int statusCode) : base(item)
        {
            // Unlike the single-argument copy, this one does not take DiagnosticInfo or ResultID
            // from the source.
            StatusCode = new StatusCode(statusCode);
        }

        public StatusCode StatusCode { get; set; }
        public DiagnosticInfo DiagnosticInfo { get; set; }
        public object ResultID { get; set; }

        public bool IsSuccess()
        {
            return StatusCode.IsGood(StatusCode);
        }
    }

    /// <summary>
    /// The result of writing an item.
    /// </summary>
    [Serializable]
    public class ItemResult : Item
    {
        public ItemResult()
        {
            StatusCode = StatusCode.Good;
        }

        public ItemResult(ItemIdentifier item) : base(item)
        {
            // Read options are copied from an Item source; Result and diagnostics stay unset.
            StatusCode = StatusCode.Good;
        }

        public ItemResult(ItemIdentifier item, int statusCode) : base(item)
        {
            StatusCode = new StatusCode(statusCode);
        }

        public StatusCode StatusCode { get; set; }
        public string DiagnosticInfo { get; set; }
        public object Result { get; set; }
        public object ResultID { get; set; }
    }

    /// <summary>
    /// Items keyed by name.
    /// </summary>
    [Serializable]
    public class NamedItemCollection<T> : KeyedCollection<string, T> where T : ItemIdentifier
    {
        protected override string GetKeyForItem(T item)
        {
            // Keys are taken when an item is added, so renaming an item afterwards leaves lookup
            // by name on the old key.
            return item.Name;
        }

        /// <summary>
        /// Position of the item with this name, or -1.
        /// </summary>
        public int IndexOf(string name)
        {
            // Returns -1 for a missing name, whereas this[name] throws KeyNotFoundException.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name == name)
                {
                    return i;
                }
            }
            return -1;
        }

        public T[] ToArray()
        {
            // A new array; the items themselves are shared with the collection.
            return Enumerable.ToArray(this);
        }

        public override string ToString()
        {
            // Uses each item's ToString, for example "A = 1, B = Null" for an ItemValueCollection.
            return string.Join(", ", this);
        }
    }

    [Serializable]
    public class ItemCollection : NamedItemCollection<Item>
    {
        public void AddItems(params string[] items)
        {
            foreach (string name in items)
            {
                // A duplicate name throws partway through, leaving the earlier names added.
                Add(new Item(name));
            }
        }
    }

    [Serializable]
    public class ItemValueCollection : NamedItemCollection<ItemValue>
    {
    }

    [Serializable]
    public class ItemValueResultCollection : NamedItemCollection<ItemValueResult>
    {
        /// <summary>
        /// True when the collection holds a good result with a value for name.
        /// </summary>
        public bool HasValidValue(string name)
        {
            // The same test DataItem.ForceSetDeviceValue uses to accept a read, but it returns
            // false for a missing name instead of throwing.
            return Contains(name) && this[name].Value != null && StatusCode.IsGood(this[name].StatusCode);
        }
    }

    [Serializable]
    public class ItemResultCollection : NamedItemCollection<ItemResult>
    {
    }
}
