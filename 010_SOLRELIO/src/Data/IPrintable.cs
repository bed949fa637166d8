namespace SOLRELIO.Data
{
    /// <summary>
    /// An entry of a print group (PrintGroup.Children).
    /// </summary>
    public interface IPrintable
    {
    }
}
