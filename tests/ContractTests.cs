using System;
using System.Globalization;
using SOLRELIO.Data;
using SOLRELIO.DortaTro;
using SOLRELIO.DortaTro.WPFCore;
using Xunit;

namespace MeterVerification.Tests
{
    /// <summary>
    /// The shared contract library (001): task definitions and their XML, the trigger rules the
    /// scheduler runs on, result codes, and the Wcf* conversions the service's Read/Write use.
    /// </summary>
    public class ContractTests
    {
        /// <summary>
        /// One fully filled task, so that every part of the XML round trip has a value to compare.
        /// DaysOfWeek starts at Sunday, so indexes 1 and 4 are Monday and Thursday.
        /// </summary>
        private static MeterVerificationTaskDefinition Task(string id)
        {
            return new MeterVerificationTaskDefinition
            {
                ID = id,
                Name = "FT-101",
                Enabled = true,
                MVOutputType = 1,
                GroupName = "Line 1",
                Trigger = new TriggerSettingsWeekly { TriggerTime = new DateTime(2024, 1, 10, 8, 0, 0), Enabled = true, DaysOfWeek = new[] { false, true, false, false, true, false, false } },
                MeterVerificationTestInfo = new MeterVerificationTestInfo("Weekly check", "note"),
                AMSDeviceInfo = new AMSDeviceInfo
                {
                    AMSTag = "FT-101", AMSId = "0000001F1F460A1B2C", PlantServer = "AMSPLANT", Protocol = "HART", DevRev = "1", Manufacturer = "Micro Motion",
                    DeviceProperty = new AMSDeviceInfoProperty { { "SN", "12345" } }
                }
            };
        }

        [Fact]
        public void TaskDefinitionSurvivesItsXmlRoundTrip()
        {
            MeterVerificationTaskDefinition copy = MeterVerificationTaskDefinition.FromXML(Task("t1").ToXML());

            Assert.Equal("t1", copy.ID);
            Assert.Equal("FT-101", copy.Name);
            // Task never sets TaskExecuterName, so this name comes from the definition itself.
            Assert.Equal("MVTaskExecuter", copy.TaskExecuterName);
            Assert.Equal("Line 1", copy.GroupName);
            Assert.Equal("0000001F1F460A1B2C", copy.AMSDeviceInfo.AMSId);
            Assert.Equal("12345", copy.AMSDeviceInfo.DeviceProperty["SN"]);
            Assert.Equal("Weekly check", copy.MeterVerificationTestInfo.TestName);
            TriggerSettingsWeekly trigger = Assert.IsType<TriggerSettingsWeekly>(copy.Trigger);
            Assert.Equal(new DateTime(2024, 1, 10, 8, 0, 0), trigger.TriggerTime);
            // Index 4 (Thursday) shows the day array survives the XML, not just the trigger type.
            Assert.True(trigger.DaysOfWeek[4]);
        }

        [Fact]
        public void GroupKeepsItsDevicesThroughTheXmlCopy()
        {
            // The scheduler UI copies groups through XML (ObjectCopier.Clone) before editing them.
            MeterVerificationGroupTaskDefinition group = new MeterVerificationGroupTaskDefinition { ID = "g1", Name = "Line 1", Trigger = new TriggerSettingsDaily { TriggerTime = new DateTime(2024, 1, 10, 8, 0, 0) } };
            group.DeviceList.Add(Task("t1"));

            MeterVerificationGroupTaskDefinition copy = ObjectCopier.Clone(group);

            Assert.Equal("g1", copy.ID);
            Assert.Equal("0000001F1F460A1B2C", Assert.Single(copy.DeviceList).AMSDeviceInfo.AMSId);
            // Interval was never set, and -1 is what an unset daily Interval reads as after the
            // copy. A daily trigger without Interval is the run-once trigger tested below.
            Assert.Equal(-1, Assert.IsType<TriggerSettingsDaily>(copy.Trigger).Interval);
        }

        /// <summary>
        /// A run 60 s after the due time is still on time; at 61 s IsDueInPast is set. Two triggers
        /// are used because a firing RunCheck changes the trigger, as the tests below show.
        /// </summary>
        [Fact]
        public void RunCheckFiresWhenDueAndFlagsRunsMoreThanAMinuteLate()
        {
            DateTime due = new DateTime(2024, 1, 10, 8, 0, 0);
            TriggerSettingsHourly onTime = new TriggerSettingsHourly { TriggerTime = due, Enabled = true };
            TriggerSettingsHourly late = new TriggerSettingsHourly { TriggerTime = due, Enabled = true };

            Assert.False(onTime.RunCheck(due.AddSeconds(-1)));
            Assert.True(onTime.RunCheck(due.AddSeconds(60)));
            Assert.False(onTime.IsDueInPast);
            Assert.True(late.RunCheck(due.AddSeconds(61)));
            Assert.True(late.IsDueInPast);
            Assert.False(new TriggerSettingsHourly { TriggerTime = due }.RunCheck(due)); // not enabled
        }

        private static TriggerSettings Trigger(string kind, DateTime start)
        {
            switch (kind)
            {
                case "hourly": return new TriggerSettingsHourly { TriggerTime = start, Interval = 2 };
                case "daily": return new TriggerSettingsDaily { TriggerTime = start, Interval = 3 };
                case "once": return new TriggerSettingsDaily { TriggerTime = start };
                case "weekly": return new TriggerSettingsWeekly { TriggerTime = start, DaysOfWeek = new[] { false, true, false, false, true, false, false } }; // Mon, Thu
                default: TriggerSettingsMonthly monthly = new TriggerSettingsMonthly { TriggerTime = start }; monthly.DaysOfMonth[31] = true; return monthly;
            }
        }

        /// <summary>
        /// A fired trigger moves to the first slot after the firing time, and missed slots are
        /// skipped. Hourly every 2 h from 08:00 fired at 13:30: 10:00 and 12:00 are skipped and
        /// 14:00 is next. Daily every 3 days from Jan 10 fired Jan 15: next is Jan 16. Weekly
        /// Mon/Thu from Wed Jan 10 gives Thu Jan 11, and from Thu gives Mon Jan 15. Monthly day 31
        /// skips February and lands on Mar 31.
        /// </summary>
        [Theory]
        [InlineData("hourly", "2024-01-10 08:00", "2024-01-10 13:30", "2024-01-10 14:00")]
        [InlineData("daily", "2024-01-10 08:00", "2024-01-15 09:00", "2024-01-16 08:00")]
        [InlineData("weekly", "2024-01-10 08:00", "2024-01-10 08:00", "2024-01-11 08:00")]
        [InlineData("weekly", "2024-01-11 08:00", "2024-01-11 08:00", "2024-01-15 08:00")]
        [InlineData("monthly", "2024-01-31 08:00", "2024-01-31 08:00", "2024-03-31 08:00")]
        public void NextTriggerDateSkipsMissedSlots(string kind, string start, string fired, string next)
        {
            TriggerSettings trigger = Trigger(kind, Date(start));
            trigger.Enabled = true;

            Assert.True(trigger.RunCheck(Date(fired)));

            Assert.Equal(Date(next), trigger.TriggerTime);
            // LastTriggerTime is the slot that was due, not the moment RunCheck ran (13:30 in the
            // hourly row).
            Assert.Equal(Date(start), trigger.LastTriggerTime);
            Assert.True(trigger.Enabled);
        }

        [Fact]
        public void RunOnceTriggerDisablesItselfAfterFiring()
        {
            TriggerSettings trigger = Trigger("once", Date("2024-01-10 08:00"));
            trigger.Enabled = true;

            Assert.True(trigger.RunCheck(Date("2024-01-10 08:00")));

            // A run-once trigger switches itself off and keeps its TriggerTime instead of moving
            // it on.
            Assert.False(trigger.Enabled);
            Assert.Equal(Date("2024-01-10 08:00"), trigger.TriggerTime);
        }

        private static DateTime Date(string text)
        {
            return DateTime.ParseExact(text, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Codes with no text key, such as 15 and None, give an empty string rather than an
        /// exception.
        /// </summary>
        [Theory]
        [InlineData(TaskResultCodes.MVPassed, "MV_Completed_Passed")]
        [InlineData(TaskResultCodes.MVDeviceAborted, "MeterAborted")]
        [InlineData(TaskResultCodes.MVNotEnabled, "MVNotEnabled")]
        [InlineData(TaskResultCodes.ECPNotConnected, "ecp_not_connected")]
        [InlineData(TaskResultCodes.DueTimeInPast, "DueTimeInPast")]
        [InlineData(TaskResultCodes.SchedulerNotEnabled, "SchedulerNotEnabled")]
        [InlineData(15, "")]
        [InlineData(TaskResultCodes.None, "")]
        public void ResultCodeMapsToItsTextKey(int code, string key)
        {
            Assert.Equal(key, TaskResultCodes.GetResult(code));
        }
    }
}
