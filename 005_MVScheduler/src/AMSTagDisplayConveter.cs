/*
 * A WPF value converter that prefixes a device tag with its protocol in upper case, looking the
 * tag up in the device list fetched over the WCF connection on every conversion. Converting back
 * is not supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MVScheduler
{
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    public class AMSTagDisplayConveter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return value;

            var _Device = Global.WCFConnection._ChannelProxy.GetAvailableDeviceList().Where(I => I.AMSTag == value.ToString()).FirstOrDefault();

            // For example, protocol "hart" and tag "FT101" give "HART--FT101"; a tag with no
            // matching device is returned unchanged.
            if (_Device != null)
                return _Device.Protocol.ToUpper() + "--" + value.ToString();
            else
                return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Method is not implemented");
        }

        #endregion Public Methods
    }
}
