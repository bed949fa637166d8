// Replaces SciChart's range types (namespace SciChart.Data.Model): DoubleRange as 006
// ConfidenceIntervalGraph uses it (ctor(min, max), Min, Max, cast from an axis' VisibleRange).
using System;

namespace SciChart.Data.Model
{
    /// <summary>A span of axis values, without its value type.</summary>
    public interface IRange
    {
        IComparable Min { get; set; }

        IComparable Max { get; set; }
    }

    public interface IRange<T> : IRange where T : IComparable
    {
        new T Min { get; set; }

        new T Max { get; set; }
    }

    public class DoubleRange : IRange<double>
    {
        public DoubleRange()
        {
        }

        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }

        public double Max { get; set; }

        IComparable IRange.Min
        {
            get { return Min; }
            set { Min = Convert.ToDouble(value); }
        }

        IComparable IRange.Max
        {
            get { return Max; }
            set { Max = Convert.ToDouble(value); }
        }

        public override string ToString()
        {
            return "DoubleRange(" + Min + ", " + Max + ")";
        }
    }
}
