/*
 * Typed list classes for item definitions; OPCItemCollection adds lookups that match definitions
 * by exact, case-sensitive name.
 */
using System.Collections.Generic;
using DPI.Util;

namespace SOLRELIO.DortaTro
{
    public class DDItemCollection : List<DDItemDefinition> { }


    /// <summary>
    /// DDIndexItemCollection
    /// </summary>
    public class DDIndexItemCollection : List<DDIndexItemDefinition> { }

    class OPCItemCollection : List<OPCItemDefinition>
    {

        /// <summary>
        /// Returns the first definition whose Name equals itemName, or null when none does.
        /// </summary>
        public OPCItemDefinition Find(string itemName)
        {
            Guard.StringNotNullOrEmpty(itemName, "ItemName");

            return base.Find(delegate (OPCItemDefinition compareItem)
            {
                return (itemName == compareItem.Name);
            });
        }

        /// <summary>
        /// Copies every match into a new OPCItemCollection so callers get the typed collection. It
        /// is empty when nothing matches, and definitions sharing the name all appear.
        /// </summary>
        public OPCItemCollection FindAll(string itemName)
        {
            Guard.StringNotNullOrEmpty(itemName, "ItemName");
            OPCItemCollection opcItemCollection = new OPCItemCollection();
            List<OPCItemDefinition> compItemCollection = base.FindAll(delegate (OPCItemDefinition compareItem)
            {
                return (itemName == compareItem.Name);
            });
            if (compItemCollection != null)
            {
                foreach (OPCItemDefinition opcItem in compItemCollection)
                {
                    opcItemCollection.Add(opcItem);
                }
            }
            return opcItemCollection;
        }
    }
}
