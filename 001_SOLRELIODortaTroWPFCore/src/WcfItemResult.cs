/*
 * Carries the outcome of an operation on one item: the item and its request settings inherited
 * from WcfItem, a raw unsigned status code, a diagnostic text and a result object. Only Result
 * raises PropertyChanged, so a bound view sees changes to the result but not to the status code or
 * diagnostic text. CloneToItemResult and CloneToWcfItemResult convert to and from ItemResult,
 * turning the uint status into a SOLRELIO.Common.StatusCode and back through its int Code.
 */
using SOLRELIO.Data;

namespace SOLRELIO.DortaTro.WPFCore
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class WcfItemResult : WcfItem, INotifyPropertyChanged
    {
        private uint m_StatusCode;
        /// <summary>
        /// Diagnostic information is kept as plain text here, unlike the DiagnosticInfo object held
        /// by WcfItemValueResult.
        /// </summary>
        private string m_DiagnosticInfo;
        private object _result;

        public object Result
        {
            get { return _result; }
            // The field is set before the event is raised, so handlers that read Result see the
            // new value.
            set { _result = value; OnPropertyChanged("Result"); }
        }

        #region INotifyPropertyChanged Support
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks for subscribers before raising the event; with none, the call does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Constructors
        public WcfItemResult() : base() { }

        /// <summary>
        /// Because item is typed WcfItemIdentifier, this reaches the WcfItem constructor that
        /// copies only the name, path and handles, leaving the request settings at their defaults.
        /// </summary>
        public WcfItemResult(WcfItemIdentifier item)
            : base(item)
        {
        }


        public WcfItemResult(WcfItemIdentifier item, uint statusCode)
            : base(item)
        {
            this.StatusCode = statusCode;
        }


        public WcfItemResult(WcfItem item)
            : base(item)
        { 
        }


        public WcfItemResult(WcfItem item, uint statusCode)
            : base(item)
        {
            this.StatusCode = statusCode;
        }


        /// <summary>
        /// The base call binds to the WcfItem copy constructor, so the request settings are copied
        /// too. Result is not copied and stays null, and a null source leaves the status at 0.
        /// </summary>
        public WcfItemResult(WcfItemResult item)
            : base(item)
        {
            if (item != null)
            {
                this.m_StatusCode = item.StatusCode;
                this.DiagnosticInfo = item.DiagnosticInfo;
            }
        }
        #endregion


        #region Public Properties
        
        [DataMember]
        public string DiagnosticInfo
        {
            get { return this.m_DiagnosticInfo; }
            set { this.m_DiagnosticInfo = value; }
        }

        [DataMember]
        public uint StatusCode
        {
            get { return this.m_StatusCode; }set { this.m_StatusCode = value; }
        }
        #endregion

        
        #region Clone Functionality

        /// <summary>
        /// ServerHandle is copied here, as CloneToWcfItemResult reads it. StatusCode is cast
        /// to int, so codes above int.MaxValue come out negative, for example 0x80000000 becomes
        /// -2147483648.
        /// </summary>
        public ItemResult CloneToItemResult()
        {
            var itemResult = new ItemResult
                                 {
                                     ClientHandle = this.ClientHandle,
                                     ServerHandle = this.ServerHandle,
                                     Active = this.Active,
                                     ActiveSpecified = this.ActiveSpecified,
                                     Deadband = this.Deadband,
                                     DeadbandSpecified = this.DeadbandSpecified,
                                     ItemPath = this.ItemPath,
                                     MaxAge = this.MaxAge,
                                     MaxAgeSpecified = this.MaxAgeSpecified,
                                     Name = this.Name,
                                     ReqType = this.ReqType,
                                     SamplingRate = this.SamplingRate,
                                     SamplingRateSpecified = this.SamplingRateSpecified,
                                     DiagnosticInfo = this.DiagnosticInfo,
                                     Result = this.Result,
                                     StatusCode = new SOLRELIO.Common.StatusCode((int)this.StatusCode)
                                 };

            return itemResult;
        }

        /// <summary>
        /// Reads itemResult without a null check. The uint cast reverses the int cast in
        /// CloneToItemResult, so a Code of -1 comes back as 4294967295 and the original status
        /// survives the round trip. Assigning Result in the initializer raises PropertyChanged
        /// before any handler can have subscribed.
        /// </summary>
        public static WcfItemResult CloneToWcfItemResult(ItemResult itemResult)
        {
            return new WcfItemResult
                       {
                                     ClientHandle = itemResult.ClientHandle,
                                     ItemPath = itemResult.ItemPath,
                                     Name = itemResult.Name,
                                     ServerHandle = itemResult.ServerHandle,
                                     Active = itemResult.Active,
                                     ActiveSpecified = itemResult.ActiveSpecified,
                                     Deadband = itemResult.Deadband,
                                     DeadbandSpecified = itemResult.DeadbandSpecified,
                                     MaxAge = itemResult.MaxAge,
                                     MaxAgeSpecified = itemResult.MaxAgeSpecified,
                                     ReqType = itemResult.ReqType,
                                     SamplingRate = itemResult.SamplingRate,
                                     SamplingRateSpecified = itemResult.SamplingRateSpecified,
                                     DiagnosticInfo = itemResult.DiagnosticInfo,
                                     StatusCode = (uint) itemResult.StatusCode.Code,
                                     Result = itemResult.Result
                                 };
        }
        #endregion
    }
}
