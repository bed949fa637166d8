// Replaces SciChart's chart control (namespace SciChart.Charting.Visuals): SciChartSurface as
// 006 ConfidenceIntervalGraph.xaml/.cs uses it (XAxis/YAxis property elements, RenderableSeries,
// Annotations, BorderThickness) and the licence-key call of 003 App.xaml.cs and 005
// App.xaml.cs. It keeps what it is given; nothing is drawn.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Visuals
{
    public class SciChartSurface : Control
    {
        private readonly ObservableCollection<IRenderableSeries> _RenderableSeries = new ObservableCollection<IRenderableSeries>();
        private readonly AnnotationCollection _Annotations = new AnnotationCollection();

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get { return _RenderableSeries; }
        }

        public AnnotationCollection Annotations
        {
            get { return _Annotations; }
        }

        public IAxis XAxis { get; set; }

        public IAxis YAxis { get; set; }

        /// <summary>The key last given by the program (003/005 pass a placeholder); not checked.</summary>
        public static string RuntimeLicenseKey { get; private set; }

        public static void SetRuntimeLicenseKey(string key)
        {
            RuntimeLicenseKey = key;
        }
    }
}
