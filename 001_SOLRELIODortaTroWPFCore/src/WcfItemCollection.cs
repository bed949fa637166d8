/*
 * Keeps WcfItem objects in insertion order with lookup by Name through KeyedCollection, and
 * converts whole collections to and from ItemCollection through the per-item clone methods.
 */
namespace SOLRELIO.DortaTro.WPFCore
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Collections.ObjectModel;
    using SOLRELIO.Data;

    [Serializable]
    [CollectionDataContract]
    public class WcfItemCollection : KeyedCollection<string, WcfItem>
    {

        /// <summary>
        /// Because the key is Name, adding a second item with an equal name throws
        /// ArgumentException, and adding a null item throws here when its Name is read.
        /// </summary>
        protected override string GetKeyForItem(WcfItem item)
        {
            return item.Name;
        }

        public override string ToString()
        {
            return String.Join(", ", this);
        }

        /// <summary>
        /// Items are added one at a time, so a duplicate name part way through throws after the
        /// earlier names are already in the collection.
        /// </summary>
        public void AddItems(params String[] items)
        {
            foreach(string s in items)
            {
                this.Add(new WcfItem(s));
            }
        }

        /// <summary>
        /// Scans by position and returns the first match, or -1 when no item has that name.
        /// </summary>
        public Int32 IndexOf(string name)
        {
            for (Int32 i = 0; i < this.Count; i++)
            {
                if (this[i].Name == name)
                    return i;
            }
            return -1;
        }

        public WcfItem[] ToArray()
        {
            return Enumerable.ToArray<WcfItem>(this);
        }

        public ItemCollection CloneToItemCollection()
        {
            var retVal = new ItemCollection();
            foreach(WcfItem wcfItem in this)
            {
                var item = wcfItem.CloneToItem();
                retVal.Add(item);
            }
            return retVal;
        }

        public static WcfItemCollection CloneWcfItemCollection(ItemCollection itemCollection)
        {
            var wcfItemCollection = new WcfItemCollection();
            foreach (var item in itemCollection as ItemCollection)
            {
                var wcfItem = WcfItem.CloneToWcfItem(item);
                wcfItemCollection.Add(wcfItem);
            }
            return wcfItemCollection;
        }
    }
}
