using System;
using System.Globalization;
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.Data
{
    /// <summary>
    /// The "Float" formatter of the device's formatterSection (IDevice.GetFormatter): a number in
    /// the given format (e.g. "0.0000") and the current culture; any other value as its text.
    /// </summary>
    public class FloatFormatter : IValueFormatter
    {
        public IDevice Device { get; set; }

        public FormatterDefinition Definition { get; set; }

        public void Initialize()
        {
        }

        public string Format(object value, string format)
        {
            IFormattable number = value as IFormattable;
            return number != null ? number.ToString(format, CultureInfo.CurrentCulture) : Convert.ToString(value);
        }

        public void Dispose()
        {
        }
    }
}
