namespace SOLRELIO.Common
{
    /// <summary>
    /// The buttons a DPIMessageBox (DPI.Windows) shows. Callers name it under SOLRELIO.Common;
    /// plain enum, so it may sit on the service path.
    /// </summary>
    public enum DPIMessageBoxButtons
    {
        OK,
        Ok,
        YesNo,
        OKCancel,
        YesNoCancel,
        Close
    }
}
