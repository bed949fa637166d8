/*
 * Extends an item value with a raw uint status code and a DiagnosticInfo object, and converts to
 * and from ItemValueResult. IsSuccess judges the status through SOLRELIO.Common.StatusCode.IsGood.
 * The clone methods move the status through an int Code, and the uint and int casts keep its bit
 * pattern.
 */
namespace SOLRELIO.DortaTro.WPFCore
{
    using System;
    using SOLRELIO.Common;
    using System.Runtime.Serialization;
    using SOLRELIO.Data;

    [Serializable]
    [DataContract]
    public class WcfItemValueResult: WcfItemValue
    {
        #region fields
        /// <summary>
        /// StatusCode and DiagnosticInfo carry the DataMember attribute, so they are part of the
        /// data contract together with the inherited members.
        /// </summary>
        [DataMember]
        private uint m_StatusCode;
        [DataMember]
        private DiagnosticInfo m_DiagnosticInfo;
        #endregion

        #region Constructors

        /// <summary>
        /// StatusCode is set to 0 explicitly, the same value the field already holds.
        /// </summary>
        public WcfItemValueResult() : base() { this.StatusCode = 0; }


        public WcfItemValueResult(WcfItemIdentifier item) : base(item) { }


        /// <summary>
        /// Builds a temporary identifier for the name and lets the base constructor copy it, so
        /// ItemPath and both handles are null.
        /// </summary>
        public WcfItemValueResult(String name) : base(new WcfItemIdentifier(name)) { }


        /// <summary>
        /// WcfItem derives from WcfItemIdentifier, so this binds to the base constructor that
        /// copies only the name, path and handles; the request settings of the WcfItem are not
        /// carried over.
        /// </summary>
        public WcfItemValueResult(WcfItem item) : base(item) {  }


        /// <summary>
        /// The base copy constructor copies the identity, value, flags and timestamp; the
        /// DiagnosticInfo object is then shared by reference, not duplicated.
        /// </summary>
        public WcfItemValueResult(WcfItemValueResult item) : base(item)
        {
            if (item != null)
            {
                this.StatusCode = item.StatusCode;
                this.DiagnosticInfo = item.DiagnosticInfo;
            }
        }


        public WcfItemValueResult(String itemName, uint statusCode) : base(itemName)
        {
            this.StatusCode = statusCode;
        }


        public WcfItemValueResult(String itemName, uint statusCode, DiagnosticInfo diagnosticInfo) : base(itemName)
        {
            this.StatusCode = statusCode;
            this.m_DiagnosticInfo = diagnosticInfo;
        }


        public WcfItemValueResult(WcfItemIdentifier item, uint statusCode) : base(item)
        {
            this.StatusCode = statusCode;
        }


        public WcfItemValueResult(WcfItemIdentifier item, uint statusCode, DiagnosticInfo diagnosticInfo) : base(item)
        {
            this.StatusCode = statusCode;
            this.m_DiagnosticInfo = diagnosticInfo;
        }
        #endregion

        #region Properties
        
        public uint StatusCode
        {
            get { return this.m_StatusCode; }
            set { this.m_StatusCode = value; }
        }

        public DiagnosticInfo DiagnosticInfo
        {
            get { return this.m_DiagnosticInfo; }
            set { this.m_DiagnosticInfo = value; }
        }
        #endregion


        #region General Methods

        /// <summary>
        /// Passes the raw uint to StatusCode.IsGood and returns its answer unchanged.
        /// </summary>
        public bool IsSuccess()
        {
            if (SOLRELIO.Common.StatusCode.IsGood(this.StatusCode))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the base ToString, this puts " = " between name and value, for example "Temp =
        /// 21".
        /// </summary>
        public override string ToString()
        {
             return this.Name + " = " + (this.Value == null ? "Null" : this.Value.ToString()); 
        }
        #endregion

        #region Clone Functionality
        public ItemValueResult CloneToItemValueResult()
        {
            var itemResult = new ItemValueResult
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
                Value = this.Value,
                DiagnosticInfo = this.DiagnosticInfo
            };
            // The code is written onto the StatusCode object that the new ItemValueResult already
            // holds rather than replacing that object. In the default unchecked context,
            // 0xFFFFFFFF becomes -1.
            itemResult.StatusCode.Code = (int)this.StatusCode;
            return itemResult;
        }

        /// <summary>
        /// The uint cast restores the bit pattern, so -1 becomes 4294967295 again. A null
        /// itemValueResult throws NullReferenceException.
        /// </summary>
        public static WcfItemValueResult CloneToWcfItemValueResult(ItemValueResult itemValueResult)
        {
            var result = new WcfItemValueResult
            {
                ClientHandle = itemValueResult.ClientHandle,
                ItemPath = itemValueResult.ItemPath,
                Name = itemValueResult.Name,
                ServerHandle = itemValueResult.ServerHandle,
                DiagnosticInfo = itemValueResult.DiagnosticInfo,
                Label = itemValueResult.Label,
                QualitySpecified = itemValueResult.QualitySpecified,
                Timestamp = itemValueResult.Timestamp,
                TimestampSpecified = itemValueResult.TimestampSpecified,
                Unit = itemValueResult.Unit,
                Value = itemValueResult.Value,
                StatusCode = (uint) itemValueResult.StatusCode.Code
            };
            return result;
        }
        #endregion
    }
}
