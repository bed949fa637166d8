using System.Collections.Generic;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// A DD item listed in an OPC group of the DD configuration.
    /// </summary>
    public class OPCItemTag
    {
        public string Name { get; set; }

        public string Group { get; set; }
    }

    public class OPCItemTagCollection : List<OPCItemTag>
    {
        /// <summary>
        /// The first tag with exactly this name, or null.
        /// </summary>
        public OPCItemTag Find(string name)
        {
            return base.Find(tag => tag.Name == name);
        }
    }
}
