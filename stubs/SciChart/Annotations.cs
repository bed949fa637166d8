// Replaces SciChart's annotations (namespace SciChart.Charting.Visuals.Annotations): CustomAnnotation
// (root element of 006 YellowExclamationMarkerAnnotation.xaml, content = an Image; X1/Y1 set by
// SmvStatisticalGraphModel), HorizontalLineAnnotation and AnnotationCollection as 006
// ConfidenceIntervalGraph uses them. They hold their settings; nothing is drawn.
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace SciChart.Charting.Visuals.Annotations
{
    /// <summary>Something placed on a chart at data coordinates.</summary>
    public interface IAnnotation
    {
        IComparable X1 { get; set; }

        IComparable Y1 { get; set; }
    }

    /// <summary>An annotation whose content is any WPF element (content property: Content).</summary>
    public abstract class AnnotationBase : ContentControl, IAnnotation
    {
        public IComparable X1 { get; set; }

        public IComparable Y1 { get; set; }
    }

    /// <summary>Places its content at (X1, Y1).</summary>
    public class CustomAnnotation : AnnotationBase
    {
    }

    /// <summary>A horizontal line at Y1 from X1 across the chart.</summary>
    public class HorizontalLineAnnotation : AnnotationBase
    {
        public HorizontalLineAnnotation()
        {
            StrokeThickness = 1;
        }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public DoubleCollection StrokeDashArray { get; set; }
    }

    public class AnnotationCollection : ObservableCollection<IAnnotation>
    {
    }
}
