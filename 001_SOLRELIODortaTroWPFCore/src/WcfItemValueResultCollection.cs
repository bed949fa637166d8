/*
 * WcfItemValueResult items keyed by Name, with a check for a usable value, a text dump, and
 * conversions to and from Data.ItemValueResult as collections or arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;

namespace SOLRELIO.DortaTro.WPFCore
{
    [CollectionDataContract]
    public class WcfItemValueResultCollection : KeyedCollection<string, WcfItemValueResult>
    {
        protected override string GetKeyForItem(WcfItemValueResult item)
        {
            return item.Name;
        }

        /// <summary>
        /// True only when the name is present and both the item and its Value are non-null. A
        /// "Flow" item holding a null Value gives false, and a missing name gives false instead of
        /// throwing.
        /// </summary>
        public Boolean HasValidValue(String name)
        {
            if (Contains(name)
                && this[name] != null
                && this[name].Value != null)
                return true;
            return false;
        }

        /// <summary>
        /// Writes a "Name = value" line per item, with " Null " standing in for a null Value.
        /// </summary>
        public override string ToString()
        {
            StringBuilder itemValueCollectionString = new System.Text.StringBuilder();
            foreach (WcfItemValueResult itemValue in this)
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

        /// <summary>
        /// Calls Enumerable.ToArray as a static method, because writing this.ToArray() would bind
        /// to this method and recurse.
        /// </summary>
        new public WcfItemValueResult[] ToArray()
        {
            return Enumerable.ToArray(this);
        }

        public Data.ItemValueResultCollection CloneToItemValueCollection()
        {
            Data.ItemValueResultCollection itemValueCollection = new Data.ItemValueResultCollection();
            foreach (WcfItemValueResult item in this)
            {
                Data.ItemValueResult itemValue = item.CloneToItemValueResult();
                itemValueCollection.Add(itemValue);
            }
            return itemValueCollection;
        }

        static public Data.ItemValueResult[] CloneToItemValueResultArray(WcfItemValueResult[] wcfItemValueArray)
        {
            // The array is copied into a list before converting. A null array throws
            // ArgumentNullException here, and a null element throws when its
            // CloneToItemValueResult is called.
            List<WcfItemValueResult> wcfitemValueList = new List<WcfItemValueResult>(wcfItemValueArray);

            List<Data.ItemValueResult> itemValueResultList = new List<Data.ItemValueResult>();
            foreach (WcfItemValueResult item in wcfitemValueList)
            {
                Data.ItemValueResult itemValueResult = item.CloneToItemValueResult();
                itemValueResultList.Add(itemValueResult);
            }
            return itemValueResultList.ToArray();
        }

        static public WcfItemValueResultCollection CloneToWcfItemValueResultCollection(Data.ItemValueResultCollection itemValueResultCollection)
        {
            WcfItemValueResultCollection wcfItemValueCollection = new WcfItemValueResultCollection();
            // Every entry, null included, is passed to CloneToWcfItemValueResult, and names must
            // be unique or Add throws.
            foreach (Data.ItemValueResult item in itemValueResultCollection)
            {
                WcfItemValueResult itemValue = WcfItemValueResult.CloneToWcfItemValueResult(item);
                wcfItemValueCollection.Add(itemValue);
            }
            return wcfItemValueCollection;
        }

        static public WcfItemValueResult[] CloneToWcfItemValueResultArray(Data.ItemValueResultCollection itemValueResultCollection)
        {
            // The array is sized to Count and filled by index, so order matches the source and no
            // duplicate-name check applies.
            WcfItemValueResult[] wcfItemValueResultCollection = new WcfItemValueResult[itemValueResultCollection.Count];
            for (int i = 0; i < itemValueResultCollection.Count; i++)
            {
                Data.ItemValueResult item = itemValueResultCollection[i];
                wcfItemValueResultCollection[i] = WcfItemValueResult.CloneToWcfItemValueResult(item);
            }
            return wcfItemValueResultCollection;
        }
    }
}
