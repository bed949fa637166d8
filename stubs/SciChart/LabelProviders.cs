// Replaces SciChart's axis label providers (namespace SciChart.Charting.Visuals.Axes.LabelProviders):
// NumericLabelProvider with the overridable members 006 ConfidenceIntervalGraph's
// CustomNumericLabelProvider overrides.
using System;
using System.Globalization;

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    /// <summary>Turns axis values into tick and cursor label text.</summary>
    public interface ILabelProvider
    {
        /// <summary>Called when the provider is given to an axis.</summary>
        void Init(IAxis parentAxis);

        /// <summary>Called before the axis draws its labels.</summary>
        void OnBeginAxisDraw();

        string FormatLabel(IComparable dataValue);

        string FormatCursorLabel(IComparable dataValue);
    }

    public class NumericLabelProvider : ILabelProvider
    {
        public NumericLabelProvider()
        {
            TextFormatting = "0.##";
        }

        /// <summary>Format string of the labels of numeric values.</summary>
        public string TextFormatting { get; set; }

        public IAxis ParentAxis { get; private set; }

        public virtual void Init(IAxis parentAxis)
        {
            ParentAxis = parentAxis;
        }

        public virtual void OnBeginAxisDraw()
        {
        }

        public virtual string FormatLabel(IComparable dataValue)
        {
            if (dataValue == null)
                return String.Empty;
            if (dataValue is IConvertible && !(dataValue is string) && !(dataValue is DateTime))
                return Convert.ToDouble(dataValue, CultureInfo.InvariantCulture).ToString(TextFormatting, CultureInfo.CurrentCulture);
            return dataValue.ToString();
        }

        public virtual string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
    }
}
