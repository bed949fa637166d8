/*
 * Builds an enumerated data item's choices from just one group of its enumeration definition: the
 * first group, in definition order, whose condition the device reports as valid. RefreshEnumItems
 * collects the group conditions and asks the device about each in turn. It then loads that group's
 * items with the same feature filtering, value parsing and label building that EnumDataItem
 * applies to flat enumerations. GetEnumGroup maps a condition back to its group. Items are only
 * appended, so the collection has to be cleared beforehand, as AttachEnumeration does.
 */
using System;
using SOLRELIO.Client;
using SOLRELIO.Common;
using System.Collections.Generic;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Represents an enumerated Data Item whose items come from the first enum group
    /// whose condition is valid on the device.
    /// </summary>
    public class ConditionalEnumDataItem : EnumDataItem
    {
        #region Constructor / Destructor...
        public ConditionalEnumDataItem(VariableDefinition dataItemDefinition, SOLRELIO.Network.IDevice device, DPI.Localization.IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
        }
        #endregion
        #region Methods...
        /// <summary>
        /// Unlike the base version, this replacement neither drops a current selection that is no
        /// longer listed nor applies the IsSort ordering. When no condition is valid, no items are
        /// added.
        /// </summary>
        public override void RefreshEnumItems()
        {
            List<string> conditionalList = new List<string>();
            if (_EnumerationDefinition.Children != null && _EnumerationDefinition.Children.Count > 0)
            {
                foreach (EnumGroupDefinition element in _EnumerationDefinition.Children)
                {
                    conditionalList.Add(element.Condition);
                }

                // Conditions are tested in definition order and the loop stops at the first valid
                // one, so later groups are ignored even when their conditions also hold.
                foreach (string conditionName in conditionalList)
                {
                    bool value = _Device.IsConditionValid(conditionName);
                    if (value)
                    {
                        // The group is found again by its condition text; if two groups share a
                        // condition, the first of them is used.
                        EnumGroupDefinition enumItemDef = GetEnumGroup(conditionName);
                        foreach (EnumItemDefinition enumItemDefinition in enumItemDef.Children)
                        {
                            if (string.IsNullOrEmpty(enumItemDefinition.IncludeIf) || _Device.IsFeatureSetMatch(enumItemDefinition.IncludeIf))
                            {
                                // Supplies the DataType that decides how the item's text value is
                                // parsed: the type of the StandardUnit variable when one is named,
                                // otherwise this item's own type.
                                VariableDefinition standardUnitDataItemDefinition = GetAssociatedDataItemDefinition();
                                object itemValue = enumItemDefinition.Value;

                                switch (standardUnitDataItemDefinition.DataType)
                                {
                                    case "Bool":
                                        {
                                            // bool.TryParse accepts only true or false text, in
                                            // any case, so a value such as 1 parses as false.
                                            if (!string.IsNullOrEmpty(enumItemDefinition.Value))
                                            {
                                                bool unitValue = false;
                                                bool.TryParse(enumItemDefinition.Value, out unitValue);
                                                itemValue = unitValue;
                                            }
                                            break;
                                        }
                                    case "Int":
                                    case "Int32":
                                    case "Byte":
                                    case "UInt16":
                                    case "UInt32":
                                        {
                                            // Every integer type, and any unknown type through the
                                            // default branch, is parsed as a 32-bit int, and text
                                            // that fails to parse becomes 0. Empty text keeps the
                                            // raw string as the value.
                                            if (!string.IsNullOrEmpty(enumItemDefinition.Value))
                                            {
                                                int unitValue = 0;
                                                int.TryParse(enumItemDefinition.Value, out unitValue);
                                                itemValue = unitValue;
                                            }
                                            break;
                                        }
                                    case "String":
                                        {
                                            itemValue = enumItemDefinition.Value;
                                            break;
                                        }
                                    case "Float":
                                        {
                                            if (!string.IsNullOrEmpty(enumItemDefinition.Value))
                                            {
                                                float unitValue = 0.0f;
                                                // Parsed with the invariant culture and thousands
                                                // separators allowed, so 1,234.5 becomes 1234.5
                                                // whatever the user's locale.
                                                float.TryParse(enumItemDefinition.Value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out unitValue);
                                                itemValue = unitValue;
                                            }
                                            break;
                                        }
                                    default:
                                        {
                                            if (!string.IsNullOrEmpty(enumItemDefinition.Value))
                                            {
                                                int unitValue = 0;
                                                int.TryParse(enumItemDefinition.Value, out unitValue);
                                                itemValue = unitValue;
                                            }
                                            break;
                                        }
                                }
                                // The label is the localized prefix followed by the Delimiter,
                                // when a prefix is given, and then the localized label; a prefix
                                // resolving to Range, a delimiter of ': ' and a label resolving to
                                // Low give 'Range: Low'.
                                string labelText = string.Empty;
                                if (!string.IsNullOrWhiteSpace(enumItemDefinition.PrefixLabel))
                                {
                                    labelText += _ResourceProvider.GetString(enumItemDefinition.PrefixLabel);
                                    labelText += enumItemDefinition.Delimiter;
                                }
                                labelText += _ResourceProvider.GetString(enumItemDefinition.Label);
                                // AddEnumItem also subscribes to the item's Visible changes.
                                EnumItem dataValue = new EnumItem(enumItemDefinition.Name, itemValue, labelText);
                                dataValue.EnumItemDefinition = enumItemDefinition;
                                AddEnumItem(dataValue);
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no group carries the condition; RefreshEnumItems only passes
        /// conditions that it took from the groups themselves.
        /// </summary>
        private EnumGroupDefinition GetEnumGroup(string conditionName)
        {
            foreach (EnumGroupDefinition enumGroupDef in _EnumerationDefinition.Children)
            {
                if (enumGroupDef.Condition == conditionName)
                    return enumGroupDef;
			}
			return null;
		}
        #endregion
    }
}
