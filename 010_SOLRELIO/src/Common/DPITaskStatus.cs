namespace SOLRELIO.Common
{
    /// <summary>
    /// State of a data-source task. The values up to Aborted match WcfSOLRELIOTaskStatus, which is
    /// converted by value.
    /// </summary>
    public enum DPITaskStatus
    {
        NotExist = 0,
        Pending = 1,
        InProgress = 2,
        Stoped = 3,
        Completed = 4,
        Paused = 5,
        Aborted = 6,
        Pass = 7
    }
}
