/*
 * Row model for one scheduled task shown in a bound list. Frequency, NextTime and Status raise
 * PropertyChanged only when the new value differs from the stored one. The other members are plain
 * properties or fields and raise no notification.
 */
using SOLRELIO.DortaTro.WPFCore;
using System;

namespace MVScheduler
{
    public class CurrentTask : System.ComponentModel.INotifyPropertyChanged
    {
        public string AMSTag { get; set; }
        public DateTime CurrentTaskTime { get; set; }
        private string _Frequency;
        public string Frequency
        {
            get { return _Frequency; }
            set
            {
                // Strings compare by value, so assigning the same text again raises no event.
                if (value != _Frequency)
                {
                    _Frequency = value;
                    NotifyPropertyChanged("Frequency");
                }
            }
        }

        /// <summary>
        /// These are public fields, so assigning them never raises PropertyChanged.
        /// </summary>
        public MeterVerificationGroupTaskDefinition MVGroupDefinition;
        public MeterVerificationTaskDefinition MVTaskDefinition;
        public string Group { get; set; }
        public int ListIndex { get; set; }
        private string _NextTime;
        public string NextTime
        {
            get { return _NextTime; }
            set {
                if (value != _NextTime)
                {
                    _NextTime = value;
                    NotifyPropertyChanged("NextTime");
                }
            }
        }
        private string _Status;
        public string Status
        {
            get { return _Status; }
            set
            {
                if (value != _Status)
                {
                    _Status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }
        public bool TaskInProgress { get; set; }
        public string TaskType { get; set; }
        public CurrentTask() {
            // No handlers exist yet, so this only makes Status start as an empty string instead of
            // null.
            Status = "";
        }
        #region INotifyPropertyChanged Members

        /// <summary>
        /// The explicit accessors keep handlers in _PropertyChanged, which NotifyPropertyChanged
        /// invokes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        protected System.ComponentModel.PropertyChangedEventHandler _PropertyChanged;
       
        protected void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the delegate is null, and the notification is skipped.
            if (_PropertyChanged != null)
                _PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
