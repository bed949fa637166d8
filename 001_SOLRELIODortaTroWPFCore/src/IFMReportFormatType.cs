namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// Report formats; the scheduler compares a stored report type with these names.
    /// </summary>
    public enum IFMReportFormatType
    {
        AutoReport
    }
}
