// Replaces SciChart's series views and point markers (namespaces
// SciChart.Charting.Visuals.RenderableSeries, SciChart.Charting.Visuals.PointMarkers): the
// properties 006 ConfidenceIntervalGraph sets (DataSeries, Stroke, PointMarker, DataPointWidth;
// marker Fill, Stroke, StrokeThickness, Width, Height). They hold their settings; nothing is drawn.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;

namespace SciChart.Charting.Visuals.PointMarkers
{
    /// <summary>The shape drawn at each data point.</summary>
    public abstract class BasePointMarker : Control
    {
        public Color Fill { get; set; }

        public Color Stroke { get; set; }

        public double StrokeThickness { get; set; }
    }

    public class SquarePointMarker : BasePointMarker
    {
    }

    public class TrianglePointMarker : BasePointMarker
    {
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    /// <summary>Shows one data series on a chart surface.</summary>
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }

        Color Stroke { get; set; }

        BasePointMarker PointMarker { get; set; }
    }

    public abstract class BaseRenderableSeries : FrameworkElement, IRenderableSeries
    {
        public IDataSeries DataSeries { get; set; }

        public Color Stroke { get; set; }

        public BasePointMarker PointMarker { get; set; }
    }

    /// <summary>Joins the points of an XY series with a line.</summary>
    public class FastLineRenderableSeries : BaseRenderableSeries
    {
    }

    /// <summary>Draws the high-low span of each point of an HLC series as an error bar.</summary>
    public class FastErrorBarsRenderableSeries : BaseRenderableSeries
    {
        public FastErrorBarsRenderableSeries()
        {
            DataPointWidth = 0.2;
        }

        /// <summary>Width of the bar caps in X data units.</summary>
        public double DataPointWidth { get; set; }
    }
}
