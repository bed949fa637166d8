/*
 * WCF collection of WcfItemValue keyed by Name, with a readable text dump and item-by-item
 * conversion both ways to Data.ItemValueCollection.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace SOLRELIO.DortaTro.WPFCore
{
    [CollectionDataContract]
    public class WcfItemValueCollection : System.Collections.ObjectModel.KeyedCollection<string, WcfItemValue>
    {
        /// <summary>
        /// Names must be unique, so adding a second item with the same Name throws.
        /// </summary>
        protected override string GetKeyForItem(WcfItemValue item)
        {
            return item.Name;
        }

        /// <summary>
        /// Writes one line per item in collection order, such as "Flow = 12.5", or "Flow =  Null "
        /// when Value is null. An empty collection gives an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder itemValueCollectionString = new System.Text.StringBuilder();
            foreach (WcfItemValue itemValue in this)
            {
                itemValueCollectionString.Append(itemValue.Name);
                itemValueCollectionString.Append(" = ");
                if (itemValue.Value == null)
                    itemValueCollectionString.Append(" Null ");
                else
                    itemValueCollectionString.Append(itemValue.Value.ToString());
                itemValueCollectionString.AppendLine();
            }
            return itemValueCollectionString.ToString();
        }

        public Data.ItemValueCollection CloneToItemValueCollection()
        {
            Data.ItemValueCollection itemValueCollection = new Data.ItemValueCollection();
            foreach (WcfItemValue item in this)
            {
                Data.ItemValue itemValue = item.CloneToItemValue();
                itemValueCollection.Add(itemValue);
            }
            return itemValueCollection;
        }

        static public WcfItemValueCollection CloneWcfItemValueCollection(Data.ItemValueCollection itemValueCollection)
        {
            WcfItemValueCollection wcfItemValueCollection = new WcfItemValueCollection();
            foreach (Data.ItemValue item in itemValueCollection)
            {
                // Null entries are skipped, so the result can hold fewer items than the source.
                if (item != null)
                {
                    WcfItemValue itemValue = WcfItemValue.CloneToWcfItemValue(item);
                    wcfItemValueCollection.Add(itemValue);
                }
            }
            return wcfItemValueCollection;
        }
    }
}
