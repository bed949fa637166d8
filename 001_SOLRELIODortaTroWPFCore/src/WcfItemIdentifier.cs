/*
 * Identifies a data item by a name, an optional path and two opaque handle objects, and is the
 * base class for the item, value and result types. Key combines name and path into one string.
 * Clone gives a shallow copy that keeps the runtime type.
 */
namespace SOLRELIO.DortaTro.WPFCore
{
    using System;
    using System.Runtime.Serialization;
    using System.Text;

    [Serializable]
    [DataContract]
    public class WcfItemIdentifier: ICloneable
    {
        #region member

        // MemberVariable
        private String m_ItemName = null;
        private String m_ItemPath = null;
        /// <summary>
        /// Handles are typed as object and are only stored and copied in this class, never
        /// inspected.
        /// </summary>
        private object m_ClientHandle = null;
        private object m_ServerHandle = null;
        #endregion

        #region Properties
        [DataMember]
        public String Name
        {
            get
            {
                return this.m_ItemName;
            }

            set
            {
                this.m_ItemName = value;
            }
        }

        [DataMember]
        public String ItemPath
        {
            get
            {
                return this.m_ItemPath;
            }

            set
            {
                this.m_ItemPath = value;
            }
        }

        [DataMember]
        public object ClientHandle
        {
            get
            {
                return this.m_ClientHandle;
            }

            set
            {
                this.m_ClientHandle = value;
            }
        }

        [DataMember]
        public object ServerHandle
        {
            get
            {
                return this.m_ServerHandle;
            }

            set
            {
                this.m_ServerHandle = value;
            }
        }

        /// <summary>
        /// Built anew on each read from Name, a carriage return and line feed, then ItemPath, with
        /// the literal text "null" for a missing part. For example, Name "Flow" with a null
        /// ItemPath gives "Flow\r\nnull".
        /// </summary>
        public string Key
        {
            get { return new StringBuilder(64).Append(this.Name == null ? "null" : this.Name).Append("\r\n").Append(this.ItemPath == null ? "null" : this.ItemPath).ToString(); }
        }
        #endregion

        #region Constructors and Destructors

        // constructors
        public WcfItemIdentifier()
        {
        }

        /// <summary>
        /// Creates a new instance of WcfItemIdentifier.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        public WcfItemIdentifier(String itemName)
        {
            // ItemPath is set to null explicitly, the same as the field default, so only the name
            // is given.
            this.ItemPath = null;
            this.Name = itemName;
        }

        /// <summary>
        /// Creates a new instance of ItemIdentifier.
        /// </summary>
        /// <param name="itemPath">The path part of the item.</param>
        /// <param name="itemName">Name of the item.</param>
        public WcfItemIdentifier(String itemPath, String itemName)
        {
            this.ItemPath = itemPath;
            this.Name = itemName;
        }

        /// <summary>
        /// Creates a new instance of ItemIdentifier.
        /// </summary>
        /// <param name="itemID">The item ID.</param>
        public WcfItemIdentifier(WcfItemIdentifier itemID)
        {
            // A null source leaves all four members null instead of throwing.
            if (itemID != null)
            {
                this.ItemPath = itemID.ItemPath;
                this.Name = itemID.Name;
                this.ClientHandle = itemID.ClientHandle;
                this.ServerHandle = itemID.ServerHandle;
            }
        }
        #endregion

        /// <summary>
        /// MemberwiseClone copies the fields of the runtime type, so a derived instance such as a
        /// WcfItemValue is cloned with its own fields too. Handles and other reference members are
        /// shared with the source, not duplicated.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
