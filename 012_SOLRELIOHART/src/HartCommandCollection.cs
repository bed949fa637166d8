namespace SOLRELIO.HART
{
    /// <summary>
    /// Represents the collection of hart commands.
    /// </summary>
    /// <CreatedDate> 07-May-12</CreatedDate>
    public class HartCommandCollection: System.Collections.ObjectModel.KeyedCollection<string, HartCommand>
    {
        protected override string GetKeyForItem(HartCommand item)
        {
            // Commands are keyed by Name; two commands with the same name cannot both be added.
            return item.Name;
        }
    }
}
