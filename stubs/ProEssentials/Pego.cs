// Replaces Gigasoft ProEssentials' Pego graph control (namespace Gigasoft.ProEssentials): a WinForms
// Control (003/006 callers: new Pego(), Width, Height, Dispose, WindowsFormsHost child, XAML element
// in mvChartControl.xaml, DrawToBitmap in MVTestResult.SaveAsBMP) that draws subsets of (x, y)
// points. The plotting model (PeData, PeString, PePlot, PeFunction) is this stand-in's own, for
// 006 MVGraphSetting: fill it, then call PeFunction.ReinitializeResetImage() to redraw.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Gigasoft.ProEssentials.Enums;

namespace Gigasoft.ProEssentials
{
    public class Pego : Control
    {
        public Pego()
        {
            PeData = new PegoData();
            PeString = new PegoStrings();
            PePlot = new PegoPlot();
            PeFunction = new PegoFunctions(this);
            BackColor = Color.White;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        }

        /// <summary>The values: Subsets × Points, X/Y per [subset, point], optional error bar ends.</summary>
        public PegoData PeData { get; private set; }

        public PegoStrings PeString { get; private set; }

        public PegoPlot PePlot { get; private set; }

        public PegoFunctions PeFunction { get; private set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            new PegoPainter(PeData, PeString, PePlot, e.Graphics, ClientRectangle).Draw();
        }
    }

    /// <summary>Values by [subset, point]; an unset value is NaN (not drawn).</summary>
    public class PegoValues
    {
        private readonly Dictionary<long, double> _Values = new Dictionary<long, double>();

        public double this[int subset, int point]
        {
            get
            {
                double value;
                return _Values.TryGetValue(Key(subset, point), out value) ? value : double.NaN;
            }
            set { _Values[Key(subset, point)] = value; }
        }

        public bool IsSet(int subset, int point)
        {
            return _Values.ContainsKey(Key(subset, point));
        }

        public void Clear()
        {
            _Values.Clear();
        }

        private static long Key(int subset, int point)
        {
            if (subset < 0 || point < 0)
                throw new ArgumentOutOfRangeException(subset < 0 ? "subset" : "point");
            return ((long)subset << 32) | (uint)point;
        }
    }

    /// <summary>A list indexed by position that grows on assignment; unset entries read as default.</summary>
    public class PegoList<T>
    {
        private readonly List<T> _Items = new List<T>();
        private readonly T _Default;

        public PegoList(T defaultValue)
        {
            _Default = defaultValue;
        }

        public T this[int index]
        {
            get { return index >= 0 && index < _Items.Count ? _Items[index] : _Default; }
            set
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index");
                while (_Items.Count <= index)
                    _Items.Add(_Default);
                _Items[index] = value;
            }
        }

        public void Clear()
        {
            _Items.Clear();
        }
    }

    public class PegoData
    {
        public PegoData()
        {
            X = new PegoValues();
            Y = new PegoValues();
            YHigh = new PegoValues();
            YLow = new PegoValues();
        }

        public int Subsets { get; set; }

        public int Points { get; set; }

        /// <summary>X per [subset, point]; an unset X is the point's index.</summary>
        public PegoValues X { get; private set; }

        public PegoValues Y { get; private set; }

        /// <summary>Upper end of the point's error bar; drawn where both YHigh and YLow are set.</summary>
        public PegoValues YHigh { get; private set; }

        public PegoValues YLow { get; private set; }
    }

    public class PegoStrings
    {
        public PegoStrings()
        {
            SubsetLabels = new PegoList<string>(null);
            PointLabels = new PegoList<string>(null);
        }

        public string MainTitle { get; set; }

        public string SubTitle { get; set; }

        public string XAxisLabel { get; set; }

        public string YAxisLabel { get; set; }

        /// <summary>Legend text per subset; a subset without one is left out of the legend.</summary>
        public PegoList<string> SubsetLabels { get; private set; }

        /// <summary>Label under each point index on the X axis (e.g. run numbers); unset: the X value.</summary>
        public PegoList<string> PointLabels { get; private set; }
    }

    public class PegoPlot
    {
        public PegoPlot()
        {
            Method = GraphPlottingMethod.PointsPlusLine;
            SubsetColors = new PegoList<Color>(Color.Black);
            SubsetPointTypes = new PegoList<PointType>(PointType.Square);
            PointSize = 8;
        }

        public GraphPlottingMethod Method { get; set; }

        public PegoList<Color> SubsetColors { get; private set; }

        public PegoList<PointType> SubsetPointTypes { get; private set; }

        /// <summary>Marker size in pixels.</summary>
        public int PointSize { get; set; }

        public ManualScaleControl ManualScaleControlY { get; set; }

        public double ManualMinY { get; set; }

        public double ManualMaxY { get; set; }

        /// <summary>Y values at which a dashed horizontal line is drawn (e.g. 0).</summary>
        public List<double> HorizontalLines { get; } = new List<double>();
    }

    public class PegoFunctions
    {
        private readonly Pego _Owner;

        internal PegoFunctions(Pego owner)
        {
            _Owner = owner;
        }

        /// <summary>Takes the current settings and values into the picture: redraws the control.</summary>
        public void ReinitializeResetImage()
        {
            _Owner.Invalidate();
        }

        /// <summary>Clears values, strings and per-subset settings.</summary>
        public void Reset()
        {
            PegoData data = _Owner.PeData;
            data.Subsets = 0;
            data.Points = 0;
            data.X.Clear();
            data.Y.Clear();
            data.YHigh.Clear();
            data.YLow.Clear();
            _Owner.PeString.SubsetLabels.Clear();
            _Owner.PeString.PointLabels.Clear();
            _Owner.PePlot.SubsetColors.Clear();
            _Owner.PePlot.SubsetPointTypes.Clear();
            _Owner.PePlot.HorizontalLines.Clear();
            _Owner.Invalidate();
        }
    }
}
