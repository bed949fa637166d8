namespace MeterVerification
{
    /// <summary>
    /// Report format chosen in Settings.ini ([Report] Format, DalraLor.ReportSettings.ReportType);
    /// HMIProcessLocationId is the format whose reports carry location and application/service.
    /// </summary>
    public enum ReportType
    {
        HMIProcessLocationId = 1
    }

    /// <summary>
    /// Where a stored report comes from (MVReport.SourceType): 0 synced from the transmitter's
    /// meter log (wave packets), 2 a run of this wizard.
    /// </summary>
    public enum ReportSourceType
    {
        WavPacket = 0,
        HMIProcess = 2
    }

    /// <summary>
    /// The MVStartTypeCode of a run: 0 to 8 are the transmitter's start modes; SYNCED (9, the
    /// code the SMV export writes for a run without one) marks a run synced from the meter log.
    /// </summary>
    public enum SMV_StatusEnum
    {
        SYNCED = 9
    }

    public static class MeterVerificationHelpers
    {
        public static class MVReportSource
        {
            /// <summary>
            /// MVReport.SourceType of a report copied from the transmitter's meter log (the
            /// repo's synced reports, SourceType 0).
            /// </summary>
            public enum MVReportSourceType
            {
                MVVerReportSource_Online = 0
            }
        }
    }
}
