/*
 * Shows an empty string while the item has no value, so a bound view stays blank until a value
 * arrives; any non-null value is formatted by the base DataItem logic.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;

namespace SOLRELIO.Data
{
    public class BindableUnitDataItem : DataItem
    {
        #region Constructor / Destructor...
        public BindableUnitDataItem(VariableDefinition dataItemDefinition, SOLRELIO.Network.IDevice device, DPI.Localization.IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
        }
        #endregion

        #region Methods...
        public override string GetFormatedText()
        {
            if (Value == null)
            {
                return string.Empty;
            }
            return base.GetFormatedText();
        }
        #endregion
    }
}
