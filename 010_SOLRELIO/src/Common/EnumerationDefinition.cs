using System;
using System.Globalization;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
    /// <summary>
    /// A named set of values: EnumItemDefinition children, or EnumGroupDefinition children (one
    /// set of items per condition).
    /// </summary>
    [Serializable]
    public class EnumerationDefinition : ElementDefinition
    {
        /// <summary>
        /// Name of a device item that is read before and written back after the enumeration's
        /// item changes.
        /// </summary>
        [ConfigXMLField("rememberableItem")]
        public string RememberableItem { get; set; }

        /// <summary>
        /// The first item (also inside groups) whose value equals value, as text or as a number
        /// (decimal or 0x hex);
        /// null when none does.
        /// </summary>
        public EnumItemDefinition GetItemMatchingValue(object value)
        {
            return FindItem(this, value);
        }

        private static EnumItemDefinition FindItem(ConfigurationElement parent, object value)
        {
            if (value == null)
            {
                return null;
            }
            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            foreach (IConfigurationElement child in parent.Children)
            {
                EnumItemDefinition item = child as EnumItemDefinition;
                if (item != null)
                {
                    if (IsMatch(item.Value, text))
                    {
                        return item;
                    }
                }
                else if (child is EnumGroupDefinition)
                {
                    EnumItemDefinition found = FindItem((ConfigurationElement)child, value);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        private static bool IsMatch(string itemValue, string text)
        {
            if (itemValue == null)
            {
                return false;
            }
            itemValue = itemValue.Trim();
            if (string.Equals(itemValue, text, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            double a;
            double b;
            return TryParseNumber(itemValue, out a) && TryParseNumber(text, out b) && a == b;
        }

        /// <summary>
        /// A decimal number (invariant culture) or a 0x hex number.
        /// </summary>
        private static bool TryParseNumber(string text, out double value)
        {
            long hex;
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                && long.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hex))
            {
                value = hex;
                return true;
            }
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        protected internal override Type GetChildElementType(string xmlName)
        {
            return xmlName == "enumGroup" ? typeof(EnumGroupDefinition) : typeof(EnumItemDefinition);
        }
    }

    /// <summary>
    /// One value of an enumeration: <c>&lt;item name="" value="" label="" .../&gt;</c>.
    /// </summary>
    [Serializable]
    public class EnumItemDefinition : ElementDefinition
    {
        [ConfigXMLField("prefixLabel")]
        public string PrefixLabel { get; set; }

        /// <summary>
        /// Text put between the prefix and the label.
        /// </summary>
        [ConfigXMLField("delimiter")]
        public string Delimiter { get; set; }

        /// <summary>
        /// Feature expression; the item is offered only when it matches.
        /// </summary>
        [ConfigXMLField("includeIf")]
        public string IncludeIf { get; set; }

        /// <summary>
        /// Name of a device item whose value is shown as the item's text.
        /// </summary>
        [ConfigXMLField("specialEnumName")]
        public string SpecialEnumName { get; set; }
    }

    /// <summary>
    /// The items of an enumeration that apply under one condition.
    /// </summary>
    [Serializable]
    public class EnumGroupDefinition : ElementDefinition
    {
        [ConfigXMLField("condition")]
        public string Condition { get; set; }

        protected internal override Type GetChildElementType(string xmlName)
        {
            return typeof(EnumItemDefinition);
        }
    }
}
