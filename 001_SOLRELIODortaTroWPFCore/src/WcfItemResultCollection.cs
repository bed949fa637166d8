/*
 * Holds WcfItemResult objects keyed by item Name and converts them to and from
 * ItemResultCollection and ItemResult arrays through the per-item clone methods in WcfItemResult.
 * The collection conversions pass every element straight to the per-item clone, while the array
 * conversions keep null entries in place.
 */
namespace SOLRELIO.DortaTro.WPFCore
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using SOLRELIO.Data;

    [Serializable]
    [CollectionDataContract]
    public class WcfItemResultCollection : KeyedCollection<string, WcfItemResult>
    {
        /// <summary>
        /// Each ItemResult goes straight to CloneToWcfItemResult, so a null entry throws, and two
        /// results with the same Name throw ArgumentException on Add.
        /// </summary>
        public static WcfItemResultCollection CloneWcfItemCollection(ItemResultCollection itemResultCollection)
        {
            var wcfItemResultCollection = new WcfItemResultCollection();
            foreach(var iResult in itemResultCollection as ItemResultCollection)
            {
                var wcfItemResult = WcfItemResult.CloneToWcfItemResult(iResult);
                wcfItemResultCollection.Add(wcfItemResult);
            }
            return wcfItemResultCollection;
        }

        /// <summary>
        /// Keeps the array's length and order: input [a, null, b] gives [a', null, b']. A null
        /// array throws ArgumentNullException from the List constructor.
        /// </summary>
        public static WcfItemResult[] CloneToWcfItemResultArray(ItemResult[] itemsResult)
        {
            var wcfItemList = new List<WcfItemResult>();
            foreach (var itemResult in new List<ItemResult>(itemsResult))
            {
                if (itemResult != null)
                {
                    var result = WcfItemResult.CloneToWcfItemResult(itemResult);
                    wcfItemList.Add(result);
                }
                else
                {
                    wcfItemList.Add(null);
                }
            }
            return wcfItemList.ToArray();
        }

        protected override string GetKeyForItem(WcfItemResult item)
        {
            return item.Name;
        }

        /// <summary>
        /// Writes one name per line, each followed by a line break, so an empty collection yields
        /// an empty string.
        /// </summary>
        public override string ToString()
        {
            var s = new StringBuilder();
            foreach (WcfItemResult item in this)
            {
                s.Append(item.Name);
                s.AppendLine();
            }
            return s.ToString();
        }

        /// <summary>
        /// The array is typed WcfItem[], but its elements are still the WcfItemResult instances
        /// held by the collection.
        /// </summary>
        public WcfItem[] ToArray()
        {
            return Enumerable.ToArray<WcfItem>(this);
        }

        public ItemResultCollection CloneToItemResult()
        {
            var itemResultCollection = new ItemResultCollection();
            foreach(WcfItemResult wci in this as WcfItemResultCollection)
            {
                var item = wci.CloneToItemResult();
                itemResultCollection.Add(item);
            }
            return itemResultCollection;
        }

        /// <summary>
        /// Mirrors CloneToWcfItemResultArray in the other direction, keeping null slots at the same
        /// positions.
        /// </summary>
        public static ItemResult[] CloneToItemResultArray(WcfItemResult[] wcfItemArray)
        {
            var resultArray = new List<ItemResult>();
            var wscArray = new List<WcfItemResult>(wcfItemArray);
            foreach(WcfItemResult wcfItemResult in wscArray)
            {
                ItemResult itemResult = null;
                if (wcfItemResult != null)
                {
                    itemResult = wcfItemResult.CloneToItemResult();
                }
                resultArray.Add(itemResult);
            }
            return resultArray.ToArray();
        }
    }
}
