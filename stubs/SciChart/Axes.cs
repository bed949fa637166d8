// Replaces SciChart's axes (namespaces SciChart.Charting, SciChart.Charting.Visuals.Axes): the
// axis settings 006 ConfidenceIntervalGraph / SmvStatisticalGraphModel set, and NumericAxis as a
// XAML element of SciChartSurface.XAxis/YAxis. The axis keeps its settings; nothing is drawn.
using System;
using System.Windows.Controls;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

namespace SciChart.Charting
{
    /// <summary>When an axis fits its visible range to the data.</summary>
    public enum AutoRange
    {
        Once,
        Always,
        Never
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>What a tick provider reads from the axis.</summary>
    public interface IAxisParams
    {
        IRange VisibleRange { get; set; }

        IComparable MajorDelta { get; set; }

        IComparable MinorDelta { get; set; }
    }

    public interface IAxis : IAxisParams
    {
        /// <summary>Extra room added below/above the data range, as fractions of it.</summary>
        IRange<double> GrowBy { get; set; }

        int MaxAutoTicks { get; set; }

        SciChart.Charting.AutoRange AutoRange { get; set; }

        ITickProvider TickProvider { get; set; }

        ILabelProvider LabelProvider { get; set; }

        /// <summary>The range the user may not zoom or pan past; null: no limit.</summary>
        IRange VisibleRangeLimit { get; set; }

        string AxisTitle { get; set; }

        bool IsLabelCullingEnabled { get; set; }

        bool FlipCoordinates { get; set; }
    }

    /// <summary>An axis holding the settings of <see cref="IAxis"/>.</summary>
    public abstract class AxisBase : Control, IAxis
    {
        private ILabelProvider _LabelProvider;

        protected AxisBase()
        {
            AutoRange = SciChart.Charting.AutoRange.Once;
            MaxAutoTicks = 10;
            IsLabelCullingEnabled = true;
        }

        public IRange VisibleRange { get; set; }

        public IComparable MajorDelta { get; set; }

        public IComparable MinorDelta { get; set; }

        public IRange<double> GrowBy { get; set; }

        public int MaxAutoTicks { get; set; }

        public SciChart.Charting.AutoRange AutoRange { get; set; }

        public ITickProvider TickProvider { get; set; }

        public ILabelProvider LabelProvider
        {
            get { return _LabelProvider; }
            set
            {
                _LabelProvider = value;
                if (value != null)
                    value.Init(this);
            }
        }

        public IRange VisibleRangeLimit { get; set; }

        public string AxisTitle { get; set; }

        public bool IsLabelCullingEnabled { get; set; }

        public bool FlipCoordinates { get; set; }
    }

    /// <summary>An axis of double values.</summary>
    public class NumericAxis : AxisBase
    {
        public NumericAxis()
        {
            VisibleRange = new DoubleRange(0, 10);
            MajorDelta = 1d;
            MinorDelta = 0.2d;
            LabelProvider = new NumericLabelProvider();
        }
    }
}
