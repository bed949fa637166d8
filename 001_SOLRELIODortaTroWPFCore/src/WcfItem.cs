/*
 * Describes one data item together with per-item request settings, on top of the name, path and
 * handles inherited from WcfItemIdentifier, in a form that can be serialized through data
 * contracts. Each of MaxAge, Deadband, Active and SamplingRate has a matching Specified flag, and
 * each flag is stored and copied as a value separate from its setting. CloneToItem and
 * CloneToWcfItem convert between this class and the Item type from SOLRELIO.Data by copying the
 * same thirteen members in both directions. A member added to one side must be added to both
 * methods to survive a round trip.
 */
namespace SOLRELIO.DortaTro.WPFCore
{
    using System;
    using System.Runtime.Serialization;
    using SOLRELIO.Data;

    [DataContract]
    [Serializable]
    public class WcfItem: WcfItemIdentifier
    {

        #region Fields
        private Type m_ReqType;
        private int m_MaxAge;
        private bool m_MaxAgeSpecified;
        /// <summary>
        /// Active starts as true while ActiveSpecified starts as false, so a fresh item, or one
        /// built from a null source, reports Active as true without marking it specified.
        /// </summary>
        private bool m_Active = true;
        private bool m_ActiveSpecified;
        private float m_Deadband;
        private bool m_DeadbandSpecified;
        private int m_SamplingRate;
        private bool m_SamplingRateSpecified;
        #endregion

        #region properties
        [DataMember]
        public Type ReqType
        {
            get { return this.m_ReqType; }
            set { this.m_ReqType = value; }
        }

        [DataMember]
        public int MaxAge
        {
            get { return this.m_MaxAge; }
            set { this.m_MaxAge = value; }
        }

        [DataMember]
        public bool MaxAgeSpecified
        {
            get { return this.m_MaxAgeSpecified; }
            set { this.m_MaxAgeSpecified = value; }
        }

        [DataMember]
        public float Deadband
        {
            get { return this.m_Deadband; }
            set { this.m_Deadband = value; }
        }

        [DataMember]
        public bool DeadbandSpecified
        {
            get { return this.m_DeadbandSpecified; }
            set { this.m_DeadbandSpecified = value; }
        }

        [DataMember]
        public bool Active
        {
            get { return this.m_Active; }
            set { this.m_Active = value; }
        }

        [DataMember]
        public bool ActiveSpecified
        {
            get { return this.m_ActiveSpecified; }
            set { this.m_ActiveSpecified = value; }
        }

        [DataMember]
        public int SamplingRate
        {
            get { return this.m_SamplingRate; }
            set { this.m_SamplingRate = value; }
        }

        [DataMember]
        public bool SamplingRateSpecified
        {
            get { return this.m_SamplingRateSpecified; }
            set { this.m_SamplingRateSpecified = value; }
        }
        #endregion

        #region ctors
        public WcfItem()
        {
        }

        /// <summary>
        /// This constructor relies on the implicit base() and then copies the four identifier
        /// members itself, leaving every request setting at its default. When the argument's static
        /// type is WcfItem, overload resolution picks the WcfItem copy constructor instead. A null
        /// argument yields an empty item.
        /// </summary>
        public WcfItem(WcfItemIdentifier itemID)
        {
            if (itemID != null)
            {
                this.ItemPath = itemID.ItemPath;
                this.Name = itemID.Name;
                this.ClientHandle = itemID.ClientHandle;
                this.ServerHandle = itemID.ServerHandle;
            }
        }

        public WcfItem(string name) : this()
        {
            this.Name = name;
        }

        /// <summary>
        /// The base copy constructor copies the name, path and handles, and this body then adds the
        /// nine request settings. Handles and ReqType are references, so the copy shares those
        /// objects with the source.
        /// </summary>
        public WcfItem(WcfItem item)
            : base(item)
        {
            if (item != null)
            {
                this.ReqType = item.ReqType;
                this.MaxAge = item.MaxAge;
                this.MaxAgeSpecified = item.MaxAgeSpecified;
                this.Deadband = item.Deadband;
                this.DeadbandSpecified = item.DeadbandSpecified;
                this.Active = item.Active;
                this.ActiveSpecified = item.ActiveSpecified;
                this.SamplingRate = item.SamplingRate;
                this.SamplingRateSpecified = item.SamplingRateSpecified;
            }
        }
        #endregion

        #region Clone Functionality
        /// <summary>
        /// Builds a new Item member by member; reference members such as the handles and ReqType
        /// are shared with this object rather than duplicated.
        /// </summary>
        public Item CloneToItem()
        {
            Item returnItem = new Item
            {
                ClientHandle = this.ClientHandle,
                ItemPath = this.ItemPath,
                Name = this.Name,
                ServerHandle = this.ServerHandle,
                Active = this.Active,
                ActiveSpecified = this.ActiveSpecified,
                Deadband = this.Deadband,
                DeadbandSpecified = this.DeadbandSpecified,
                MaxAge = this.MaxAge,
                MaxAgeSpecified = this.MaxAgeSpecified,
                ReqType = this.ReqType,
                SamplingRate = this.SamplingRate,
                SamplingRateSpecified = this.SamplingRateSpecified
            };
            return returnItem;
        }

        /// <summary>
        /// Reads item without a null check, so a null argument throws NullReferenceException. The
        /// initializer runs after the parameterless constructor, so Active takes the source's value
        /// even though the field starts as true.
        /// </summary>
        public static WcfItem CloneToWcfItem(Item item)
        {
            return new WcfItem
            {
                ClientHandle = item.ClientHandle,
                ItemPath = item.ItemPath,
                Name = item.Name,
                ServerHandle = item.ServerHandle,
                Active = item.Active,
                ActiveSpecified = item.ActiveSpecified,
                Deadband = item.Deadband,
                DeadbandSpecified = item.DeadbandSpecified,
                MaxAge = item.MaxAge,
                MaxAgeSpecified = item.MaxAgeSpecified,
                ReqType = item.ReqType,
                SamplingRate = item.SamplingRate,
                SamplingRateSpecified = item.SamplingRateSpecified
            };
        }
        #endregion
    }
}
