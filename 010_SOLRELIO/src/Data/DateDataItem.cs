/*
 * Two data items that present a device value as a date. Both accept either a DateTime, shown as
 * its date part in the current culture's short date pattern, or a number of seconds counted from a
 * fixed base date, shown through the definition's format string. Zero shows as None, and any
 * conversion error yields an empty string. DateDataItem also keeps a locally selected date, which
 * SetUserValue and SetCurrentDataItem update and GetCurrentDataItem returns.
 */
using System;
using SOLRELIO.Client;
using SOLRELIO.Common;
using DPI;

namespace SOLRELIO.Data
{
    public class DateDataItem : DataItem
    {
        #region Member Variables...
        /// <summary>
        /// The selected date is kept apart from Value; SetUserValue stores the converted input here
        /// before passing it on.
        /// </summary>
        private DateTime currentDate;
        private string _Format = string.Empty;
        #endregion

        #region Constructor / Destructor...
        public DateDataItem(VariableDefinition dataItemDefinition, SOLRELIO.Network.IDevice device, DPI.Localization.IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
            // Captured once at construction and used as a composite format string whose
            // placeholder 0 receives the computed DateTime.
            this._Format = dataItemDefinition.FormatString;
        }
        #endregion

        #region Methods...
        /// <summary>
        /// Sets the currently selected date.
        /// </summary>
        /// <param name="date"></param>
        public void SetCurrentDataItem(DateTime date)
        {
            this.currentDate = date;
        }

        public override string GetFormatedText()
        {
            try
            {
                if (Value is DateTime)
                {
                    DateTime convToDateTime = Convert.ToDateTime(Value);
                    DateTime dtTime = convToDateTime.Date;
                    return dtTime.ToShortDateString();
                }

                TimeSpan timeSpanVal = TimeSpan.FromSeconds(Convert.ToDouble(Value));
                if (Convert.ToInt32(Value) == 0)
                    return "None";

                DateTime initialDateTime = new DateTime(1996, 1, 1);
                DateTime convToDateTime1 = new DateTime(timeSpanVal.Ticks);
                // For example, a value of 86400 adds one day to the base date before formatting.
                convToDateTime1 = initialDateTime + timeSpanVal;
                // With no format string the result is empty, even for a valid offset.
                if (string.IsNullOrEmpty(this._Format))
                    return "";
                return String.Format(this._Format, convToDateTime1);
            }
            catch (Exception ex)
            {
                // Non-numeric input, or a value beyond the Int32 or DateTime range, throws and
                // ends up here with an empty string.
                Log.Error("Unable to Set Formatted Date Time", ex);
                return "";
            }
        }

        /// <summary>
        /// Gets the currently selected data item.
        /// </summary>
        /// <returns>The currently selected data item.</returns>
        public DateTime GetCurrentDataItem()
        {
            return currentDate;
        }

        public override void SetUserValue(object value)
        {
            // Convert.ToDateTime throws for input it cannot convert, and nothing catches that
            // here; the base receives the DateTime, not the original input.
            currentDate = Convert.ToDateTime(value);
            base.SetUserValue(currentDate);
            OnPropertyChanged("Value");
        }

        #endregion
    }

    /// <summary>
    /// Formats its value exactly as DateDataItem does, without a locally kept date.
    /// </summary>
    public class BindableDateTimeDataItem : DataItem
    {
        #region Member Variables...
        private string _Format = string.Empty;
        #endregion

        #region Constructor / Destructor...
        public BindableDateTimeDataItem(VariableDefinition dataItemDefinition, SOLRELIO.Network.IDevice device, DPI.Localization.IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
            this._Format = dataItemDefinition.FormatString;
        }
        #endregion

        #region Methods...
        public override string GetFormatedText()
        {
            try
            {
                if (Value is DateTime)
                {
                    DateTime convToDateTime = Convert.ToDateTime(Value);
                    DateTime dtTime = convToDateTime.Date;
                    return dtTime.ToShortDateString();
                }

                TimeSpan timeSpanVal = TimeSpan.FromSeconds(Convert.ToDouble(Value));
                if (Convert.ToInt32(Value) == 0)
                    return "None";

                DateTime initialDateTime = new DateTime(1996, 1, 1);
                DateTime convToDateTime1 = new DateTime(timeSpanVal.Ticks);
                convToDateTime1 = initialDateTime + timeSpanVal;
                if (string.IsNullOrEmpty(this._Format))
                    return "";
                return string.Format(this._Format, convToDateTime1);
            }
            catch (Exception ex)
            {
                Log.Error("Unable to Set Formatted Date Time", ex);
                return string.Empty;
            }
        }

        #endregion
    }
}
