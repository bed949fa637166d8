// Replaces SciChart's IComparable extension ToDateTime (namespace SciChart.Core.Extensions), as 006
// MCMeterHistoryViewModel calls it on a boxed MVReport.DateTime. Loads without WPF (Mono).
using System;
using System.Globalization;

namespace SciChart.Core.Extensions
{
    public static class ComparableExtensions
    {
        /// <summary>A DateTime as is; a number as ticks; anything else through Convert (invariant culture).</summary>
        public static DateTime ToDateTime(this IComparable comparable)
        {
            if (comparable == null)
                throw new ArgumentNullException("comparable");
            if (comparable is DateTime)
                return (DateTime)comparable;
            if (comparable is DateTimeOffset)
                return ((DateTimeOffset)comparable).DateTime;
            if (comparable is long || comparable is int || comparable is double || comparable is float || comparable is decimal)
                return new DateTime(Convert.ToInt64(comparable, CultureInfo.InvariantCulture));
            return Convert.ToDateTime(comparable, CultureInfo.InvariantCulture);
        }
    }
}
