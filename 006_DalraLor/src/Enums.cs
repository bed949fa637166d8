namespace DalraLor
{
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
        Abort
    }
}
