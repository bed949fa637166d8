using System.Collections.ObjectModel;
using SOLRELIO.Configuration;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// An OPC group of the DD configuration's OPCGroupSection; its children name the DD items read
    /// and written together.
    /// </summary>
    public class OPCGroupDefinition : ElementDefinition
    {
        public OPCItemTagCollection OPCItemTagCollection { get; set; }
    }

    /// <summary>
    /// OPC group definitions by name.
    /// </summary>
    public class OPCGroupCollection : KeyedCollection<string, OPCGroupDefinition>
    {
        protected override string GetKeyForItem(OPCGroupDefinition item)
        {
            return item.Name;
        }
    }
}
