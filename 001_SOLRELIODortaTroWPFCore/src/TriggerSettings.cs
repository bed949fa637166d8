/*
 * Models when a scheduled task fires. RunCheck is polled with a time and returns true when an
 * enabled trigger is due, recording whether it is more than a minute late. It then asks the
 * concrete subclass to move TriggerTime forward. The daily, weekly and monthly subclasses keep the
 * time of day of the previous trigger. XmlInclude and KnownType list the subclasses so both
 * XmlSerializer and DataContractSerializer can round-trip a base reference.
 */
using System.Xml.Serialization;
using System;
using System.Runtime.Serialization;
using System.Text;

namespace SOLRELIO.DortaTro.WPFCore
{
    [Serializable]
    [XmlInclude(typeof(TriggerSettingsDaily))]
    [XmlInclude(typeof(TriggerSettingsWeekly))]
    [XmlInclude(typeof(TriggerSettingsMonthly))]
    [XmlInclude(typeof(TriggerSettingsHourly))]
    [KnownType(typeof(TriggerSettingsDaily))]
    [KnownType(typeof(TriggerSettingsWeekly))]
    [KnownType(typeof(TriggerSettingsMonthly))]
    [KnownType(typeof(TriggerSettingsHourly))]
    [DataContract]
    public abstract class TriggerSettings
    {
        private DateTime _TriggerTime;

        public abstract void FindNextTriggerDate(DateTime currentDate);
        public abstract void SyncCurrentTime(DateTime currentTime);

        [DataMember]
        public DateTime TriggerTime { get { return _TriggerTime; } set { _TriggerTime = value; } }
        /// <summary>
        /// This is XmlIgnore and not a DataMember, so neither serializer keeps it; the next
        /// FindNextTriggerDate call sets it again.
        /// </summary>
        [XmlIgnore]
        public DateTime LastTriggerTime { get; set; }

        [DataMember]
        public bool Enabled { get; set; }

        [XmlIgnore]
        public bool IsDueInPast { get; set; }

        /// <summary>
        /// With MaxValue, RunCheck effectively never fires until a real TriggerTime is assigned.
        /// </summary>
        public TriggerSettings()
        {
            this.TriggerTime = System.DateTime.MaxValue;
        }

        public bool RunCheck(System.DateTime dateTimeToCheck)
        {
            // Example: a TriggerTime of 10:00:00 checked at 10:00:30 gives 30 seconds, so
            // IsDueInPast is false; checked at 10:02:00 it gives 120 seconds, so IsDueInPast is
            // true, but the trigger still fires.
            if (this.Enabled && (dateTimeToCheck >= this.TriggerTime))
            {
                TimeSpan diff = dateTimeToCheck.Subtract(this.TriggerTime);

                if (diff.TotalSeconds > 60)
                    this.IsDueInPast = true;
                else
                    this.IsDueInPast = false;

                FindNextTriggerDate(dateTimeToCheck);
                return true;
            }
            return false;
        }
    }

    [Serializable]
    [DataContract]
    public class TriggerSettingsHourly : TriggerSettings
    {
        [DataMember]
        public int Interval { get; set; }

        public TriggerSettingsHourly()
        {
            this.Interval = 1;
        }

        /// <summary>
        /// Steps from the previous TriggerTime and not from currentDate, so missed slots are
        /// skipped but the phase is kept: from 08:00 with Interval 2 and currentDate 13:30, it
        /// steps to 10:00, 12:00 and 14:00 and stores 14:00. Interval must be positive for the loop
        /// to end.
        /// </summary>
        public override void FindNextTriggerDate(DateTime currentDate)
        {
            LastTriggerTime = TriggerTime;
            System.DateTime newDate = this.TriggerTime;

            do
            {
                newDate = newDate.AddHours(this.Interval);
            } while (newDate <= currentDate);

            this.TriggerTime = newDate;
        }

        public override void SyncCurrentTime(DateTime currentTime)
        {
        }

        public override string ToString()
        {
            return String.Format("TriggerSettingsHourly: Trigger Time = {0}, Interval = {1}", this.TriggerTime, this.Interval);
        }
    }

    [Serializable]
    [DataContract]
    public class TriggerSettingsDaily : TriggerSettings
    {
        [DataMember]
        public int Interval { get; set; }

        public TriggerSettingsDaily()
        {
            this.Interval = -1;
        }

        public override void FindNextTriggerDate(DateTime currentDate)
        {
            LastTriggerTime = TriggerTime;

            // A one-time trigger disables itself and leaves TriggerTime where it fired, so later
            // RunCheck calls return false.
            if (this.Interval == -1) // run once
            {
                this.Enabled = false;
                return;
            }

            System.DateTime newDate = this.TriggerTime;

            // Example: from Monday 09:00 with Interval 1 and currentDate Wednesday 10:00, it steps
            // to Tuesday, then Wednesday 09:00, which is not past currentDate, and stores Thursday
            // 09:00.
            do
            {
                newDate = newDate.AddDays(this.Interval);
            } while (newDate <= currentDate);

            this.TriggerTime = newDate;
        }

        public override void SyncCurrentTime(DateTime currentTime)
        {
        }

        public override string ToString()
        {
            if (this.Interval == -1)
                return String.Format("TriggerSettingsRunOnce: Trigger Time = {0}", this.TriggerTime);

            return String.Format("TriggerSettingsDaily: Trigger Time = {0}", this.TriggerTime);
        }
    }

    [Serializable]
    [DataContract]
    public class TriggerSettingsWeekly : TriggerSettings
    {
        /// <summary>
        /// Indexed by DayOfWeek cast to int, so Sunday is 0 and Saturday is 6.
        /// </summary>
        [DataMember]
        public bool[] DaysOfWeek { get; set; }

        public TriggerSettingsWeekly()
        {
            this.DaysOfWeek = new bool[7];
            for (int i = 0; i < 7; i++)
            {
                this.DaysOfWeek[i] = false;
            }
        }

        public override void FindNextTriggerDate(DateTime currentDate)
        {
            LastTriggerTime = TriggerTime;

            System.DateTime newDate = this.TriggerTime;

            do
            {
                // Moves one day at a time and stops on the first selected weekday strictly after
                // currentDate; at least one entry must be true or the loop never ends.
                newDate = newDate.AddDays(1);
            } while (!this.DaysOfWeek[(int)newDate.DayOfWeek] || newDate <= currentDate);

            this.TriggerTime = newDate;
        }

        public override void SyncCurrentTime(DateTime currentTime)
        {
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();

            str.Append("TriggerSettingsWeekly: Trigger Time = ");
            str.Append(this.TriggerTime.ToString());
            str.Append(", Interval = ");

            for (int i = 0; i < 7; i++)
            {
                if (this.DaysOfWeek[i])
                {
                    str.Append(i + 1);
                    str.Append(",");
                }
            }

            return str.ToString();
        }
    }

    [Serializable]
    [DataContract]
    public class TriggerSettingsMonthly : TriggerSettings
    {
        private const byte LastDayOfMonthID = 31;

        [DataMember]
        public bool[] DaysOfMonth { get; set; }

        public TriggerSettingsMonthly()
        {
            // Indexed directly by DateTime.Day (1 to 31), so FindNextTriggerDate never reads entry
            // 0.
            this.DaysOfMonth = new bool[32];
            for (int i = 0; i < 32; i++)
            {
                this.DaysOfMonth[i] = false;
            }
        }

        public override void FindNextTriggerDate(DateTime currentDate)
        {
            LastTriggerTime = TriggerTime;

            DateTime newDate = this.TriggerTime;

            do
            {
                // A selected day 31 only matches months that have one, and at least one entry from
                // 1 to 31 must be set or the loop never ends.
                newDate = newDate.AddDays(1);
            } while (!this.DaysOfMonth[newDate.Day] || newDate <= currentDate);

            this.TriggerTime = newDate;
        }

        public override void SyncCurrentTime(DateTime currentTime)
        {
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();

            str.Append("TriggerSettingsMonthly: Trigger Time = ");
            str.Append(this.TriggerTime.ToString());
            str.Append(", Interval = ");

            for (int i = 0; i < 32; i++)
            {
                if (this.DaysOfMonth[i])
                {
                    str.Append(i + 1);
                    str.Append(",");
                }
            }

            return str.ToString();
        }
    }

    [Serializable]
    public class TriggerItem
    {
        /// <summary>
        /// Excluded from XML, so XmlSerializer writes only Trigger.
        /// </summary>
        [XmlIgnore]
        public IDortaTroTask DortaTroTask;

        public TriggerSettings Trigger;

        public TriggerItem()
        {

        }

        /// <summary>
        /// Example: any date in February 2024 gives March 1, and one day back is February 29 at
        /// midnight, because the time of day is dropped.
        /// </summary>
        private DateTime LastDayOfMonth(DateTime date)
        {
            DateTime newDate = new DateTime(date.Year, date.Month, 1);
            newDate = newDate.AddMonths(1);
            return newDate.AddDays(-1);
        }

        /// <summary>
        /// Returns a zero-based occurrence that lines up with DayOccurrence: for a Friday on the
        /// 15th in a month that began on a Friday, it counts the 1st, 8th and 15th and returns 2
        /// (Third).
        /// </summary>
        private int WeekDayOccurInMonth(DateTime date)
        {
            byte count = 0;
            for (int z = 1; z <= date.Day; ++z)
            {
                DateTime testDate = new DateTime(date.Year, date.Month, z);
                if (testDate.DayOfWeek == date.DayOfWeek)
                    ++count;
            }
            return count - 1;
        }

        private bool IsLastWeekDayInMonth(DateTime date)
        {
            // A week later lands in the next month exactly when no later same weekday exists in
            // this month, and there it is the first occurrence, so the count is 0. January 29
            // gives February 5, so the result is true; January 22 gives January 29, so it is
            // false.
            return ((WeekDayOccurInMonth(date.AddDays(+7))) == 0);
        }
    }
}
