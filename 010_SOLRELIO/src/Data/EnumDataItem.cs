/*
 * Enumerated data items: a device variable whose value is chosen from a list of EnumItem entries
 * built from an EnumerationDefinition. AttachEnumeration clears the list, stores the definition
 * and calls RefreshEnumItems, which filters items by feature set, parses their values by the
 * associated data type and localizes their labels. Device reads arrive through SetDeviceValue or
 * ForceSetDeviceValue, and user input arrives through SetUserValue, SetValue or SetManualValue.
 * These resolve the incoming value to an item, usually by comparing string forms, and record it in
 * CurrentEnumDataValue. BindableSpecialEnumVariable rebuilds the list partly from labels it reads
 * from the device.
 */
using System;
using SOLRELIO.Client;
using SOLRELIO.Common;
using DPI.Util;
using System.Collections.Generic;
using System.Linq;
using DPI;
using System.ComponentModel;
namespace SOLRELIO.Data
{
    /// <summary>
    /// Represents a Enumerated Variable defined in the Communication Language, it allows you to get and set both
    /// its actual value and work with its defined enumeration.
    /// </summary>
    public class EnumDataItem : DataItem
    {
        /// <summary>
        /// Source of the items; set by AttachEnumeration and read again on a culture change and by
        /// the RefreshEnumItems overrides.
        /// </summary>
        protected EnumerationDefinition _EnumerationDefinition;

        #region Constructor / Destructor...
        /// <summary>
        /// Constructs an EnumDataItem.
        /// </summary>
        /// <param name="dataItemDefinition">
        /// A VariableDefinition that specifies an Enumerated Variable on the device.
        /// </param>
        /// <param name="device">
        /// The Device in which this LocalVariable belongs to.
        /// </param>
        /// <param name="stringProvider">
        /// The provider of the localized strings.
        /// </param>
        public EnumDataItem(VariableDefinition dataItemDefinition, SOLRELIO.Network.IDevice device, DPI.Localization.IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
            // The collection must exist before AttachEnumeration runs, because it clears the
            // collection first; without an Enum name in the definition the list stays empty.
            Enumeration = new Enumeration();

            if (!string.IsNullOrEmpty(Definition.Enum))
                AttachEnumeration(_Device.FDADeviceConfiguration.GetEnumeration(Definition.Enum));
        }

        /// <summary>
        /// Dispose method which will dispose off managed as well as unmanaged data.
        /// </summary>
        /// <param name="disposing">
        /// Specifies if the method is called from a disposable context or from a
        /// finalizer.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                if (Enumeration != null)
                {
                    // Each item's PropertyChanged handler is detached before the item is disposed,
                    // so the items no longer hold a reference back to this data item.
                    IEnumerator<EnumItem> _enumeratedData = Enumeration.GetEnumerator();
                    while (_enumeratedData.MoveNext())
                    {
                        EnumItem _dataValue = _enumeratedData.Current;
                        if (_dataValue != null)
                        {
                            _dataValue.PropertyChanged -= dataValue_PropertyChanged;
                            _dataValue.Dispose();
                            _dataValue = null;
                        }
                    }

                    Enumeration.Dispose();
                    Enumeration = null;
                }

                // The current selection is disposed separately from the list, since it may be an
                // EnumItem that was never added to it, such as one created by SetDataItemValue.
                if (_CurrentEnumDataValue != null)
                {
                    _CurrentEnumDataValue.Dispose();
                    _CurrentEnumDataValue = null;
                }
                _EnumerationDefinition = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Properties...
        /// <summary>
        /// Order matters: clearing first also resets the current selection, and RefreshEnumItems
        /// appends to the collection rather than replacing it. The Enumeration notification goes
        /// out only after the rebuild.
        /// </summary>
        public virtual void AttachEnumeration(EnumerationDefinition enumerationDefinition)
        {
            RemoveAllEnumItems();
            this._EnumerationDefinition = enumerationDefinition;
            RefreshEnumItems();
            OnPropertyChanged("Enumeration");
        }

        /// <summary>
        /// Re-attaching the same definition rebuilds every label through the resource provider in
        /// the new culture; this rebuild also clears the current selection.
        /// </summary>
        public override void OnCultureChanged(string culture)
        {
            AttachEnumeration(this._EnumerationDefinition);
        }

        public Enumeration Enumeration { get; set; }
        #endregion

        #region Methods...
        /// <summary>
        /// Gets the formatted string of the current value based on the Definition.FormatString and the Value
        /// of the current data item.
        /// </summary>
        /// <returns>
        /// A string of the formatted value.
        /// </returns>
        public override string GetFormatedText()
        {
            if (Value == null)
                return string.Empty;
            try
            {
                // Values are matched by string form, so an int 2 matches an item value of 2 and a
                // bool true matches an item value parsed as True. The first match's Text is
                // returned; if nothing matches, or a comparison throws, the raw value's string is
                // shown.
                foreach (var item in Enumeration)
                {
                    if (item.Value.ToString() == Value.ToString())
                        return item.Text;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while formatting",ex);
            }

            return this.Value.ToString();
        }
        /// <summary>
        /// Sets the UserValue and the current enum item to the enum item matching the given value.
        /// </summary>
        /// <param name="value">
        /// The value to which UserValue is to be Set to.
        /// </param>
        public override void SetValue(object value)
        {
            Guard.ArgumentNotNull(value, "value");
            bool itemSet = false;

            try
            {
                // An EnumItem argument is taken as the selection without checking that it belongs
                // to the list. Other values are matched by string form, and the user value is
                // written straight to the field, unlike SetUserValue, which goes through the base
                // method.
                if (value is EnumItem)
                {
                        CurrentEnumDataValue = (value as EnumItem);
                        OldValue = _UserValue;
                        _UserValue = CurrentEnumDataValue.Value;
                }
                else
                {
                    foreach (var item in Enumeration)
                    {
                        if (item.Value.ToString() == value.ToString())
                        {
                            CurrentEnumDataValue = item;
                            OldValue = _UserValue;
                            _UserValue = CurrentEnumDataValue.Value;
                            itemSet = true;
                            break;
                        }
                    }

                    // The Bool fallback applies only when this variable's own DataType is Bool.
                    // Example: a device value of int 1 finds no item whose value prints as 1, so
                    // it is mapped to True and then matches the item parsed from true; 0 or 2 map
                    // to False.
                    if (!itemSet && Definition.DataType == "Bool")
                    {
                        // A value of "1" is matched to the "True" enum item, any other value to "False".
                        try
                        {
                            string newValue = "False";
                            if (value.ToString() == "1")
                                newValue = "True";

                            foreach (var item in Enumeration)
                            {
                                if (item.Value.ToString() == newValue.ToString())
                                {
                                    CurrentEnumDataValue = item;
                                    OldValue = _UserValue;
                                    _UserValue = CurrentEnumDataValue.Value;
                                    itemSet = true;
                                    break;
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            Log.Error("SetValue Exception occured", ex);
                        }
                    }

                    // With no match, the selection and the user value are cleared, while OldValue
                    // keeps the previous user value.
                    if (!itemSet)
                    {
                        OldValue = _UserValue;
                        _UserValue = null;
                        CurrentEnumDataValue = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error in SetValue ", ex);
            }
            // These notifications are raised even when matching failed or an exception was logged.
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }

        /// <summary>
        /// Sets the Value and the current enum item to the enum item matching the given value,
        /// and marks the Data Item as hot.
        /// </summary>
        /// <param name="value">
        /// The value to which Value is to be Set to.
        /// </param>
        /// <param name="setHot">
        /// The hot state applied when the value matches an enum item's value.
        /// </param>
        public void SetManualValue(object value, bool setHot)
        {
            Guard.ArgumentNotNull(value, "value");
            bool itemSet = false;
            // Unlike SetValue, this writes the Value property and, on a match, sets IsHot to
            // setHot; with setHot true, SetDeviceValue then leaves the item alone. OldValue still
            // records the previous user value.
            if (value is EnumItem)
            {
                CurrentEnumDataValue = (value as EnumItem);
                OldValue = _UserValue;
                Value = CurrentEnumDataValue.Value;
                IsHot = setHot;
            }
            else
            {
                foreach (var item in Enumeration)
                {
                    if (item.Value.ToString() == value.ToString())
                    {
                        CurrentEnumDataValue = item;
                        OldValue = _UserValue;
                        Value = CurrentEnumDataValue.Value;
                        IsHot = setHot;
                        itemSet = true;
                        break;
                    }
                }
                // An unmatched value clears Value and the selection but leaves IsHot unchanged.
                if (!itemSet)
                {
                    CurrentEnumDataValue = null;
                    OldValue = _UserValue;
                    Value = null;
                }
            }
        }

        /// <summary>
        /// Sets the UserValue, without further modification.
        /// </summary>
        /// <param name="value">The value to which UserValue is to be Set to.</param>
        public override void SetUserValue(object value)
        {
            Guard.ArgumentNotNull(value, "value");
            bool itemSet = false;
            try
            {
                float v = 0;
                // A string that does not parse as a float is treated as a display text or a name,
                // for example Low. A numeric string such as 3 falls through to the value
                // comparison below. float.TryParse here uses the current culture.
                if (value is string && !float.TryParse(value as string, out v))
                {
                    // Unmatched text leaves the selection and user value as they were, unlike an
                    // unmatched numeric value, which clears both.
                    foreach (var item in Enumeration)
                    {
                        if (item.Text.ToString() == value.ToString() || item.Name.ToString() == value.ToString())
                        {
                            CurrentEnumDataValue = item;
                            OldValue = _UserValue;
                            base.SetUserValue(CurrentEnumDataValue.Value);
                            itemSet = true;
                            break;
                        }
                    }
                }
                else if (value is EnumItem)
                {
                   
                        CurrentEnumDataValue = (value as EnumItem);
                        OldValue = _UserValue;
						base.SetUserValue(CurrentEnumDataValue.Value);
                }
                else
                {
                    foreach (var item in Enumeration)
                    {
                        if (value != null && item.Value.ToString() == value.ToString())
                        {
                            CurrentEnumDataValue = item;
                            OldValue = _UserValue;
                            base.SetUserValue(CurrentEnumDataValue.Value);
                            itemSet = true;
                            break;
                        }
                    }

                    // Only this branch clears on failure, and it nulls _UserValue directly instead
                    // of calling the base setter.
                    if (!itemSet)
                    {
                        CurrentEnumDataValue = null;
                        OldValue = _UserValue;
                        _UserValue = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("error while setting user value ", ex);
            }
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");

        }



        /// <summary>
        /// Sets the UserValue, without modification and without any verification from available enum Values.
        /// This method is used by subclass Bindable Color.
        /// </summary>
        /// <param name="value"></param>
        public void SetDataItemValue(object value)
        {
            // The created EnumItem takes the value's string form as its name and is not added to
            // Enumeration. The value must be non-null, because ToString is called after the user
            // value has already been replaced.
            OldValue = _UserValue;
            _UserValue = value;
            CurrentEnumDataValue = new EnumItem(value.ToString(), value);
            OnPropertyChanged("Value");

        }

        /// <summary>
        /// Sets the Value of Data Item but first checks if the Data Item is Hot,
        /// if it is hot, does nothing. Used for updating a Data Item from Server.
        /// </summary>
        /// <param name="itemValueResult"></param>
        public override void SetDeviceValue(ItemValueResult itemValueResult)
        {
            DPI.Util.Guard.ArgumentNotNull(itemValueResult, "itemValueResult");

            // A hot item keeps its user-set value: device reads are dropped until IsHot is
            // cleared. Exceptions from the update are logged rather than passed on.
            if (IsHot == true)
                return;

            try
            {
                ForceSetDeviceValue(itemValueResult);
            }
            catch (Exception ex)
            {
                Log.Error("Exception in SetDeviceValue", ex);
            }
        }

        /// <summary>
        /// set CurrentDataItem based on the value generated from Device
        /// </summary>
        public void SetCurrentEnumItem()
        {
            if (this.Value == null || this.Enumeration == null)
                return;
            // Each item is tested twice: by string equality first, then by integer equality.
            // Example: a Value of the text 02 does not equal an item value of 2 as a string, but
            // Convert.ToInt32 turns both into 2. An item whose value cannot be converted throws,
            // is logged, and the search moves on to the next item.
            foreach (var item in Enumeration)
            {
                try
                {

                    if (item.Value.ToString() == Value.ToString())
                    {
                        // SetCurrentDataItem also writes Value from the item's own value, so a
                        // matched 02 becomes the int 2.
                        SetCurrentDataItem(item);
                        return;
                    }


                    if (Convert.ToInt32(item.Value) == Convert.ToInt32(Value))
                    {
                        SetCurrentDataItem(item);
                        return;
                    }
                }
                catch (Exception ex)
                {
                 
                     Log.Error("Exception Captured in SetCurrentEnumItem()",ex);

                }

            }

        }

        /// <summary>
        /// Sets the Value of Data Item regardless of the Data Items Hot state and sets its device value.
        /// </summary>
        /// <param name="itemValueResult"></param>
        public override void ForceSetDeviceValue(ItemValueResult itemValueResult)
        {
            DPI.Util.Guard.ArgumentNotNull(itemValueResult, "itemValueResult");
            // A null device value is ignored entirely: there is no selection change and no
            // notification.
            if (itemValueResult.Value != null)
            {
                try
                {
                    // SetValue resolves the selection and the user value first. The device value
                    // is then stored, and SetCurrentEnumItem resolves the selection again from
                    // Value, adding the integer comparison that SetValue lacks.
                    SetValue(itemValueResult.Value);
                }
                catch (Exception ex)
                {
                    Value = null;

                    Log.Error("Exception Captured in " + ex.Message, ex);
                }
                SetDeviceValueInternal(itemValueResult.Value);
                SetCurrentEnumItem();
                OnPropertyChanged("Value");
            }

        }

        /// <summary>
        /// Returns the definition whose DataType governs how enum values are parsed. When this
        /// variable has a StandardUnit property, that is the data item tag it names in the device
        /// configuration; otherwise it is the variable itself.
        /// </summary>
        protected VariableDefinition GetAssociatedDataItemDefinition()
        {
            var dataItemVariableDefinition = Definition;
            if (dataItemVariableDefinition.ContainsElement("StandardUnit"))
            {
                var standardUnitElement = dataItemVariableDefinition.GetElement("StandardUnit") as PropertyDefinition;

                if (standardUnitElement != null)
                    dataItemVariableDefinition = _Device.FDADeviceConfiguration.GetDataItemTag(standardUnitElement.Value);
            }
            return dataItemVariableDefinition;
        }

        /// <summary>
        /// The write request carries this item's Name and whatever Value currently holds.
        /// </summary>
        public override ItemValue GetWritableValue()
        {

            var itemValue = new ItemValue(new ItemIdentifier(Name));
            itemValue.Value = this.Value;

            return itemValue;
        }

        /// <summary>
        /// A read request needs only the identifier built from Name.
        /// </summary>
        public override Item GetItemToRead()
        {
            Item itemValue = null;
            itemValue = new Item(new ItemIdentifier(Name));
            return itemValue;
        }

        #region Child(Enum Item Related) Methods...
        /// <summary>
        /// Resets the Enumerated DataItems Children based on the current Feature Set on the device.
        /// </summary>
        public virtual void RefreshEnumItems()
        {
            // Items that pass the IncludeIf feature filter are appended in definition order;
            // nothing is removed here, so callers clear the list first, as AttachEnumeration does.
            if (_EnumerationDefinition != null)
            {
                foreach (EnumItemDefinition enumItemDefinition in _EnumerationDefinition.Children)
                {
                    if (string.IsNullOrEmpty(enumItemDefinition.IncludeIf) || _Device.IsFeatureSetMatch(enumItemDefinition.IncludeIf))
                    {
                        VariableDefinition standardUnitDataItemDefinition = GetAssociatedDataItemDefinition();
                        object itemValue = enumItemDefinition.Value;

                        // Parsing by data type: Bool uses bool.TryParse, so true or True give true
                        // and 1 gives false. Integer and unknown types go through int.TryParse,
                        // with 0 on failure. Float uses the invariant culture with thousands
                        // separators, so 1,234.5 gives 1234.5. String types, and empty text, keep
                        // the raw string.
                        switch (standardUnitDataItemDefinition.DataType)
                        {
                            case "Bool":
                                {
                                    if (!string.IsNullOrEmpty(enumItemDefinition.Value))
                                    {
                                        bool value = false;
                                        bool.TryParse(enumItemDefinition.Value, out value);
                                        itemValue = value;
                                    }
                                    break;
                                }
                            case "Int":
                            case "Int32":
                            case "Byte":
                            case "UInt16":
                            case "UInt32":
                                {
                                    if (!string.IsNullOrEmpty(enumItemDefinition.Value))
                                    {
                                        int value = 0;
                                        int.TryParse(enumItemDefinition.Value, out value);
                                        itemValue = value;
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
                                        float value = 0.0f;
                                        float.TryParse(enumItemDefinition.Value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out value);
                                        itemValue = value;
                                    }
                                    break;
                                }
                            default:
                                {
                                    if (!string.IsNullOrEmpty(enumItemDefinition.Value))
                                    {
                                        int value = 0;
                                        int.TryParse(enumItemDefinition.Value, out value);
                                        itemValue = value;
                                    }
                                    break;
                                }
                        }

                        // A prefix key and a Delimiter of ' - ' followed by the label key yield
                        // 'localized prefix - localized label'; without a prefix, only the
                        // localized label is used.
                        string labelText = string.Empty;
                        if (!string.IsNullOrWhiteSpace(enumItemDefinition.PrefixLabel))
                        {
                            labelText += _ResourceProvider.GetString(enumItemDefinition.PrefixLabel);
                            labelText += enumItemDefinition.Delimiter;
                        }
                        labelText += _ResourceProvider.GetString(enumItemDefinition.Label);

                        EnumItem enumItem = new EnumItem(enumItemDefinition.Name, itemValue, labelText);
                        enumItem.EnumItemDefinition = enumItemDefinition;
                        AddEnumItem(enumItem);
                    }
                }
            }

            //make current value null if current value is no longer available in enum item
            if (CurrentEnumDataValue != null)
            {
                // After AttachEnumeration the selection is already null, so this check matters
                // when RefreshEnumItems is called on its own.
                if (Enumeration.Contains(CurrentEnumDataValue) == false)
                    CurrentEnumDataValue = null;
            }



            // OrderBy buffers every item before the loop begins, so moving items inside the loop
            // does not disturb the iteration. Removing each item and appending it in Text order
            // leaves the collection sorted; for example, Low, High, Mid becomes High, Low, Mid.
            if (Definition.IsSort == true)
            {
                var sortedEnum = from variable in Enumeration
                                 orderby variable.Text
                                 select variable;
                foreach (var item in sortedEnum)
                {
                    Enumeration.Remove(item);
                    Enumeration.Add(item);
                }

            }
        }

        /// <summary>
        /// Adds an existing enumerated value for the Data Item, looked up by its name.
        /// </summary>
        /// <param name="Item">
        ///     The name which uniquely identifies the enumerated value of the Data Item.
        /// </param>
        public void AddEnumItem(string Item)
        {
            // The item is looked up by name among the loaded items, and the guard throws if the
            // lookup yields null.
            EnumItem dataValue = GetEnumItem(Item);
            Guard.ArgumentNotNull(dataValue, "dataValue");

            Enumeration.Add(dataValue);

            dataValue.PropertyChanged += dataValue_PropertyChanged;
        }

        /// <summary>
        /// Adds an enumerated value for the Data Item.
        /// </summary>
        /// <param name="dataValue">
        ///     The enumerated value of the Data Item.
        /// </param>
        public void AddEnumItem(EnumItem dataValue)
        {
            Guard.ArgumentNotNull(dataValue, "dataValue");

            Enumeration.Add(dataValue);

            // Each added item is watched so that a Visible change re-raises Enumeration; Dispose
            // removes this handler again.
            dataValue.PropertyChanged += dataValue_PropertyChanged;
        }

        private void dataValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Visible changes are forwarded, because ToArray, the filtered list, depends on
            // them.
            if (e.PropertyName == "Visible")
                OnPropertyChanged("Enumeration");
        }

        #endregion

        #region CurrentEnumDataItem Managing Methods...
        /// <summary>
        /// The public field and the property share the same storage; setting either raises no
        /// notification.
        /// </summary>
        public EnumItem _CurrentEnumDataValue;

        public EnumItem CurrentEnumDataValue
        {
            get { return _CurrentEnumDataValue; }
            set { _CurrentEnumDataValue = value; }
        }

        public EnumItem GetCurrentDataItem()
        {
            return CurrentEnumDataValue;
        }

        public void SetCurrentDataItem(EnumItem selectedDataItem)
        {
            Guard.ArgumentNotNull(selectedDataItem, "selectedDataItem");

            // Unlike the matching setters, this writes Value straight from the chosen item and
            // leaves OldValue and the user value untouched.
            CurrentEnumDataValue = selectedDataItem;
            Value = selectedDataItem.Value;
            OnPropertyChanged("Value");
        }

        public void SetCurrentDataItem(int index)
        {
            EnumItem dataValue = GetEnumItem(index);
            SetCurrentDataItem(dataValue);
        }

        public void SetCurrentDataItem(string name)
        {
            EnumItem dataValue = GetEnumItem(name);
            SetCurrentDataItem(dataValue);
        }

        public void SetEnumCurrentDataItem(string value)
        {
            // The value is looked up in the definition, which also lists items that IncludeIf
            // filtered out, and the result is then selected by Name among the loaded items; a
            // filtered-out item leaves nothing to select.
            EnumItemDefinition enumItemValue = _EnumerationDefinition.GetItemMatchingValue(value);
            SetCurrentDataItem(enumItemValue.Name);
        }

      
        #endregion

        #region Enum Managing Methods...
        public bool IsSelectedEnumItem(string enumItem)
        {
            // The selection is compared by Name, not by value; a null or empty argument is
            // rejected by the guard.
            Guard.StringNotNullOrEmpty(enumItem, "enumItem");

            bool result = false;

            if (CurrentEnumDataValue != null && enumItem == CurrentEnumDataValue.Name)
            {
                result = true;
            }

            return result;
        }

        public EnumItem GetEnumItem(int index)
        {
            return Enumeration[index];
        }

        public void RemoveEnumItem(int index)
        {
            EnumItem enumItem = Enumeration[index];
            RemoveEnumItem(enumItem);
        }

        public void RemoveAllEnumItems()
        {
            // Clearing also drops the selection but raises no Enumeration notification;
            // AttachEnumeration raises it after rebuilding.
            Enumeration.Clear();
            CurrentEnumDataValue = null;
        }

        public void RemoveEnumItem(EnumItem enumItem)
        {
            Guard.ArgumentNotNull(enumItem, "enumItem");

            // Removing a single item notifies at once; the selection is not checked, so
            // CurrentEnumDataValue may still refer to the removed item.
            Enumeration.Remove(enumItem);
            OnPropertyChanged("Enumeration");
        }

        public void RemoveEnumItem(string name)
        {
            EnumItem enumItem = GetEnumItem(name);
            // A null lookup result is ignored here, whereas ShowItem and HideItem pass it on to a
            // guard that throws.
            if (enumItem != null)
            {
                RemoveEnumItem(enumItem);
            }
        }

        public void ShowItem(int index)
        {
            EnumItem enumItem = GetEnumItem(index);

            ShowItem(enumItem);
        }

        public void ShowItem(string name)
        {
            EnumItem enumItem = GetEnumItem(name);

            ShowItem(enumItem);
        }

        public void ShowItem(EnumItem enumItem)
        {
            Guard.ArgumentNotNull(enumItem, "enumItem");

            // For items added through AddEnumItem, a Visible change that the item reports raises
            // Enumeration through dataValue_PropertyChanged.
            enumItem.Visible = true;
        }

        public void HideItem(int index)
        {
            EnumItem dataValue = GetEnumItem(index);

            HideItem(dataValue);
        }

        public void HideItem(string name)
        {
            EnumItem dataValue = GetEnumItem(name);

            HideItem(dataValue);
        }

        public void HideItem(EnumItem enumItem)
        {
            Guard.ArgumentNotNull(enumItem, "enumItem");

            enumItem.Visible = false;
        }

        public EnumItem GetEnumItem(string name)
        {
            return Enumeration.GetEnumItem(name);
        }

        public void Refresh()
        {
            // Lets callers make bound lists re-read the items.
            OnPropertyChanged("Enumeration");
        }

        public EnumItem[] ToArray()
        {
            // Only items whose Visible is true are returned, in collection order; hidden items
            // stay in Enumeration and can be shown again.
            List<EnumItem> list = new List<EnumItem>();
            foreach (EnumItem item in Enumeration)
            {
                if (item.Visible == true)
                    list.Add(item);
            }
            return list.ToArray();
        }
        #endregion
        #endregion

    }


    /// <summary>
	/// Represents special enumerated Data Item that has child Enum items which are determined from special Enum Management
	/// logic.
	/// </summary>
    public class BindableSpecialEnumVariable : EnumDataItem
    {
        #region Constructor / Destructor...
        /// <summary>
        /// Constructs a BindableSpecialEnumItem.
        /// </summary>
        /// <param name="dataItemDefinition">
        /// A VariableDefinition that specifies an Enumerated Variable on the device.
        /// </param>
        /// <param name="device">
        /// The Device in which this DataItem belongs to.
        /// </param>
        /// <param name="stringProvider">
        /// The provider of the localized strings.
        /// </param>
        public BindableSpecialEnumVariable(VariableDefinition dataItemDefinition, SOLRELIO.Network.IDevice device, DPI.Localization.IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
        }
        #endregion

        #region Methods...
        /// <summary>
        /// Resets the Enumerated DataItems Children based on data read from the device.
        /// </summary>
        public override void RefreshEnumItems()
        {
            // When the definition names a RememberableItem, its device value is read synchronously
            // before the items are rebuilt and written back asynchronously afterwards, so the
            // refresh ends by restoring the value found at the start. If the read returned no
            // result, null is written, and the write reply is ignored.
            object RememberableItemValue = null;

            if (_EnumerationDefinition != null && !string.IsNullOrEmpty(_EnumerationDefinition.RememberableItem))
            {
                // A one-item collection is read with ReadSync; the diagnostics are received but
                // not inspected.
                ItemCollection rememberItem = new ItemCollection();
                rememberItem.Add(new Item(_EnumerationDefinition.RememberableItem));
                DiagnosticInfoCollection diagnostics = null;
                ItemValueResultCollection _ResultCollection = _Device.ReadSync(new OperationContext(), rememberItem, out diagnostics);

                if (_ResultCollection != null)
                {
                    var itemValueResult = _ResultCollection.FirstOrDefault();
                    if (itemValueResult != null)
                    {
                        RememberableItemValue = itemValueResult.Value;
                    }
                }
            }

            if (_EnumerationDefinition != null)
            {
                foreach (EnumItemDefinition element in _EnumerationDefinition.Children)
                {
                    // Feature filtering and value parsing mirror the base method, except that
                    // Float text is parsed here with the current culture rather than the invariant
                    // one.
                    if (string.IsNullOrEmpty(element.IncludeIf) || _Device.IsFeatureSetMatch(element.IncludeIf))
                    {
                        VariableDefinition standardUnitDataItemDefinition = GetAssociatedDataItemDefinition();
                        object unitValue = element.Value;

                        switch (standardUnitDataItemDefinition.DataType)
                        {
                            case "Bool":
                                {
                                    if (!string.IsNullOrEmpty(element.Value))
                                    {
                                        bool unitVal = false;
                                        bool.TryParse(element.Value, out unitVal);
                                        unitValue = unitVal;
                                    }
                                    break;
                                }
                            case "Int":
                            case "Int32":
                            case "Byte":
                            case "UInt16":
                            case "UInt32":
                                {
                                    if (!string.IsNullOrEmpty(element.Value))
                                    {
                                        int unitVal = 0;
                                        int.TryParse(element.Value, out unitVal);
                                        unitValue = unitVal;
                                    }
                                    break;
                                }
                            case "String":
                                {
                                    unitValue = element.Value;
                                    break;
                                }
                            case "Float":
                                {
                                    if (!string.IsNullOrEmpty(element.Value))
                                    {
                                        float unitVal = 0.0f;
                                        float.TryParse(element.Value, out unitVal);
                                        unitValue = unitVal;
                                    }
                                    break;
                                }
                            default:
                                {
                                    if (!string.IsNullOrEmpty(element.Value))
                                    {
                                        int unitVal = 0;
                                        int.TryParse(element.Value, out unitVal);
                                        unitValue = unitVal;
                                    }
                                    break;
                                }
                        }

                        string labelText = string.Empty;
                        // Name might come from register Packet or Locally Resides as Enum Def
                        if (!string.IsNullOrEmpty(element.SpecialEnumName))
                        {
                            // The label read is asynchronous, so such an item is added only when
                            // the reply arrives, after this method has returned, and only if the
                            // reply holds a non-null value for that name.
                            ItemCollection specialItemCollection = new ItemCollection();
                            specialItemCollection.Add(new Item(element.SpecialEnumName));

                            // Each callback captures its own element and unitValue, since both are
                            // declared inside the loop body.
                            _Device.ReadAsync(new OperationContext(), specialItemCollection, (readResponse) =>
                            {
                                if (_Device != null && readResponse != null && readResponse.ResultCollection != null
                                    && readResponse.ResultCollection.Contains(element.SpecialEnumName))
                                {
                                    object labelTextObj = readResponse.ResultCollection[element.SpecialEnumName].Value;
                                    if (labelTextObj != null)
                                    {
                                        labelText = labelTextObj.ToString();
                                        // In both branches the prefix is used as literal text, not
                                        // as a resource key, and is joined with a single space
                                        // rather than the Delimiter; EnumItemDefinition is not set
                                        // on these items.
                                        if (!string.IsNullOrEmpty(element.PrefixLabel))
                                            labelText = element.PrefixLabel + " " + labelText;

                                        EnumItem newItem = new EnumItem(element.Name, unitValue, labelText);
                                        AddEnumItem(newItem);
                                    }
                                }
                            });
                        }
                        else
                        {
                            labelText = _ResourceProvider.GetString(element.Label);

                            if (!string.IsNullOrEmpty(element.PrefixLabel))
                                labelText = element.PrefixLabel + " " + labelText;

                            EnumItem newItem = new EnumItem(element.Name, unitValue, labelText);
                            AddEnumItem(newItem);
                        }
                    }
                }
            }

            //make current value null if current value is no longer available in enum item
            if (CurrentEnumDataValue != null)
            {
                // This check runs before any asynchronous label replies arrive, and this override
                // applies no IsSort ordering.
                if (!Enumeration.Contains(CurrentEnumDataValue))
                    CurrentEnumDataValue = null;
            }

            if (_EnumerationDefinition != null && !string.IsNullOrEmpty(_EnumerationDefinition.RememberableItem))
            {
                ItemValueCollection rememberItem = new ItemValueCollection();
                rememberItem.Add(new ItemValue(_EnumerationDefinition.RememberableItem, RememberableItemValue));

                _Device.WriteAsync(new OperationContext(), rememberItem, (writeResponse) =>
                {
                });
            }
        }
        #endregion
    }
}
