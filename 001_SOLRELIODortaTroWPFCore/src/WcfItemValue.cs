/*
 * Pairs an item identity with a value and its presentation details: timestamp, quality flag, unit
 * and label. CloneToItemValue and CloneToWcfItemValue copy the same ten members to and from
 * ItemValue. The copy constructor transfers only the value, both flags and the timestamp beyond
 * the identity.
 */
namespace SOLRELIO.DortaTro.WPFCore
{
    using System;
    using SOLRELIO.Data;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class WcfItemValue : WcfItemIdentifier
    {
        /// <summary>
        /// Timestamp starts at DateTime.MinValue with TimestampSpecified false, and the two are set
        /// independently of each other.
        /// </summary>
        private DateTime m_Timestamp = DateTime.MinValue;
        private object m_Value;
        private bool m_QualitySpecified = false;
        private bool m_TimestampSpecified = false;
        /// <summary>
        /// Unit and Label start as empty strings rather than null.
        /// </summary>
        private string _unit = String.Empty;
        private string _label = String.Empty;

        #region Properties

        [DataMember]
        public object Value
        {
            get { return this.m_Value; }
            set { this.m_Value = value;}
        }

        [DataMember]
        public bool QualitySpecified
        {
            get { return this.m_QualitySpecified; }
            set { this.m_QualitySpecified = value; }
        }

        [DataMember]
        public DateTime Timestamp
        {
            get { return this.m_Timestamp; }
            set { this.m_Timestamp = value; }
        }

        [DataMember]
        public bool TimestampSpecified
        {
            get { return this.m_TimestampSpecified; }
            set { this.m_TimestampSpecified = value; }
        }

        [DataMember]
        public string Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                _unit = value;
            }
        }

        [DataMember]
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }
        #endregion

        #region Constructors

        public WcfItemValue()
        {
        }

        /// <summary>
        /// Calls base() and copies the four identity members itself; a null item leaves them null.
        /// A WcfItemValue argument binds to the more specific copy constructor instead.
        /// </summary>
        public WcfItemValue(WcfItemIdentifier item): base()
        {
            if (item != null)
            {
                this.Name = item.Name;
                this.ItemPath = item.ItemPath;
                this.ClientHandle = item.ClientHandle;
                this.ServerHandle = item.ServerHandle;
            }
        }

        public WcfItemValue(String itemName): base(itemName)
        {
        }

        /// <summary>
        /// The name goes through WcfItemIdentifier(String), so ItemPath is null.
        /// </summary>
        public WcfItemValue(String itemName, object value)
            : base(itemName)
        {
             this.Value = value;
        }

        /// <summary>
        /// The base copy constructor takes the identity members. Unit and Label are not copied in
        /// this constructor and keep their empty-string defaults, and Value is shared by reference.
        /// </summary>
        public WcfItemValue(WcfItemValue item)
            : base(item)
        {
            if (item != null)
            {
                this.Value = item.Value;
                this.QualitySpecified = item.QualitySpecified;
                this.Timestamp = item.Timestamp;
                this.TimestampSpecified = item.TimestampSpecified;
            }
        }
        #endregion

        #region General
        /// <summary>
        /// Name and value are joined without a separator: Name "Temp" with Value 21 gives "Temp21",
        /// and a null Value gives "TempNull".
        /// </summary>
        public override string ToString()
        {
            return this.Name + (this.Value == null ? "Null" : this.Value.ToString());
        }
        #endregion

        public ItemValue CloneToItemValue()
        {
            var itemValue = new ItemValue
                     {
                         ClientHandle = this.ClientHandle,
                         ItemPath = this.ItemPath,
                         Name = this.Name,
                         ServerHandle = this.ServerHandle,
                         Label = this.Label,
                         QualitySpecified = this.QualitySpecified,
                         Timestamp = this.Timestamp,
                         TimestampSpecified = this.TimestampSpecified,
                         Unit = this.Unit,
                         Value = this.Value
                     };

            return itemValue;
        }

        /// <summary>
        /// Dereferences itemValue without a null check, so a null argument throws
        /// NullReferenceException.
        /// </summary>
        public static WcfItemValue CloneToWcfItemValue(ItemValue itemValue)
        {
            var wcfItemValue = new WcfItemValue
                         {
                             ServerHandle = itemValue.ServerHandle,
                             ClientHandle = itemValue.ClientHandle,
                             ItemPath = itemValue.ItemPath,
                             Label = itemValue.Label,
                             Name = itemValue.Name,
                             QualitySpecified = itemValue.QualitySpecified,
                             Timestamp = itemValue.Timestamp,
                             TimestampSpecified = itemValue.TimestampSpecified,
                             Unit = itemValue.Unit,
                             Value = itemValue.Value          
                         };
            return wcfItemValue;
        }

    }
}
