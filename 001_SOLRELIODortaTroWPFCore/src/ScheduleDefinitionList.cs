/*
 * Interfaces for editing trigger settings as plain properties, with dates and times carried as
 * strings and with weekday, week-number, month and day-of-month selections carried as bool arrays.
 */
using SOLRELIO.DortaTro.WPFCore;

namespace SOLRELIO.DortaTro.WPFCore
{
    public interface ITriggerItem
    {
        object Tag { get; set; }
        bool Enabled { get; set; }
        string XMLStartDate { get; set; }
        string XMLEndDate { get; set; }
        string XMLTriggerTime { get; set; }
    }

    public interface ITriggerSettingsOneTimeOnly
    {
        string XMLDate { get; set; }
        bool Active { get; set; }
    }

    public interface ITriggerSettingsDaily
    {
        ushort Interval { get; set; }
    }

    public enum MonthOfTheYeay
    {
        /// <summary>
        /// January is 0, so these values run from 0 to 11, one below DateTime.Month.
        /// </summary>
        January=0,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }

    public enum DayOccurrence
    {
        /// <summary>
        /// Zero-based, so First is 0 and Last is 4.
        /// </summary>
        First=0,
        Second,
        Third,
        Fourth,
        Last
    }
    
    public interface ITriggerSettingsMonthlyWeekDay
    {
        bool[] WeekNumber { get; set; }
        bool[] DayOfWeek { get; set; }
    }

    public interface ITriggerSettingsMonthly
    {
        bool[] Month { get; set; }
        bool[] DaysOfMonth { get; set; }
        ITriggerSettingsMonthlyWeekDay WeekDay { get; set; }
    }

    public interface ITriggerSettingsWeekly
    {
        bool[] DaysOfWeek { get; set; }
    }
}
