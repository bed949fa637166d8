namespace DalraLor
{
    /// <summary>
    /// The numbering skips 1: InitiatedFromDevice is 0, and the next two members are fixed at 2 and
    /// 3.
    /// </summary>
    public enum InitiatedFrom
    {
        InitiatedFromDevice,
        InitiatedFromMeterVerification = 2,
        InitiatedFromMVScheduler = 3,
    }

    public enum SMVResult
    {
        Pass,
        Fail,
        Abort,
        /// <summary>
        /// The upper-case names are aliases that share the values of Pass, Fail and Abort.
        /// </summary>
        PASSED = Pass,
        FAILED = Fail,
        ABORTED = Abort
    }

    /// <summary>
    /// Who started the run a report holds (MVReport.SourceType): 0 synced from the device's meter
    /// log, 1 device diagnostics, 2 the verification wizard, 3 the scheduler.
    /// </summary>
    public enum MVReportSource
    {
        Device = 0,
        DeviceDiagnostics = 1,
        MeterVerification = 2,
        MVScheduler = 3
    }
}
