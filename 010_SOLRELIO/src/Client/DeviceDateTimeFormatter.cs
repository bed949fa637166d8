namespace SOLRELIO.Client
{
    /// <summary>
    /// Decodes the three bytes of a HART date: day, month and the year as an offset from 1900.
    /// </summary>
    public class DeviceDateTimeFormatter
    {
        public int DayFormatter(byte day)
        {
            return day;
        }

        public int MonthFormatter(byte month)
        {
            return month;
        }

        /// <summary>
        /// Adds back the 1900 the device subtracts: 124 gives 2024.
        /// </summary>
        public int YearFormatter(byte year)
        {
            return year + 1900;
        }
    }
}
