// Part of the Gigasoft ProEssentials stand-in (see Pego.cs): draws a Pego's titles, axes, subsets
// (lines, markers, error bars) and legend with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using Gigasoft.ProEssentials.Enums;

namespace Gigasoft.ProEssentials
{
    internal class PegoPainter
    {
        private readonly PegoData _Data;
        private readonly PegoStrings _Text;
        private readonly PegoPlot _PlotSettings;
        private readonly Graphics _G;
        private readonly Rectangle _Bounds;
        private RectangleF _Plot;
        private double _MinX, _MaxX, _MinY, _MaxY;

        public PegoPainter(PegoData data, PegoStrings text, PegoPlot plot, Graphics g, Rectangle bounds)
        {
            _Data = data;
            _Text = text;
            _PlotSettings = plot;
            _G = g;
            _Bounds = bounds;
        }

        public void Draw()
        {
            PegoData data = _Data;
            PegoStrings text = _Text;
            _G.SmoothingMode = SmoothingMode.AntiAlias;
            using (Font font = new Font(FontFamily.GenericSansSerif, 8f))
            using (Font titleFont = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold))
            {
                float top = _Bounds.Top + 4;
                top = DrawCentered(text.MainTitle, titleFont, top);
                top = DrawCentered(text.SubTitle, font, top);

                float legendHeight = data.Subsets > 0 ? font.Height + 6 : 0;
                _Plot = RectangleF.FromLTRB(_Bounds.Left + 60, top + 8, _Bounds.Right - 16,
                    _Bounds.Bottom - 2 * font.Height - 12 - legendHeight);
                if (_Plot.Width < 10 || _Plot.Height < 10)
                    return;

                FindRanges(data);
                DrawAxes(font, text);
                for (int s = 0; s < data.Subsets; s++)
                    DrawSubset(data, s);
                DrawLegend(font, text, _Plot.Bottom + 2 * font.Height + 8);
            }
        }

        private float DrawCentered(string s, Font font, float top)
        {
            if (String.IsNullOrEmpty(s))
                return top;
            SizeF size = _G.MeasureString(s, font);
            _G.DrawString(s, font, Brushes.Black, _Bounds.Left + (_Bounds.Width - size.Width) / 2, top);
            return top + size.Height + 2;
        }

        private double XOf(PegoData data, int s, int p)
        {
            return data.X.IsSet(s, p) ? data.X[s, p] : p;
        }

        private void FindRanges(PegoData data)
        {
            _MinX = _MinY = double.MaxValue;
            _MaxX = _MaxY = double.MinValue;
            for (int s = 0; s < data.Subsets; s++)
            {
                for (int p = 0; p < data.Points; p++)
                {
                    double x = XOf(data, s, p);
                    foreach (double y in new[] { data.Y[s, p], data.YHigh[s, p], data.YLow[s, p] })
                    {
                        if (double.IsNaN(y))
                            continue;
                        _MinX = Math.Min(_MinX, x);
                        _MaxX = Math.Max(_MaxX, x);
                        _MinY = Math.Min(_MinY, y);
                        _MaxY = Math.Max(_MaxY, y);
                    }
                }
            }
            if (_MinX > _MaxX)
            {
                _MinX = 0;
                _MaxX = Math.Max(1, data.Points - 1);
                _MinY = 0;
                _MaxY = 1;
            }
            PegoPlot plot = _PlotSettings;
            if (plot.ManualScaleControlY == ManualScaleControl.MinMax && plot.ManualMaxY > plot.ManualMinY)
            {
                _MinY = plot.ManualMinY;
                _MaxY = plot.ManualMaxY;
            }
            else
            {
                // A twentieth of the span above and below keeps markers off the frame.
                double pad = (_MaxY - _MinY) / 20;
                _MinY -= pad;
                _MaxY += pad;
            }
            // Half a slot on each side keeps the first and last point off the frame.
            _MinX -= 0.5;
            _MaxX += 0.5;
            if (_MaxY - _MinY < 1e-9)
            {
                _MinY -= 1;
                _MaxY += 1;
            }
        }

        private PointF ToScreen(double x, double y)
        {
            float sx = _Plot.Left + (float)((x - _MinX) / (_MaxX - _MinX) * _Plot.Width);
            float sy = _Plot.Bottom - (float)((y - _MinY) / (_MaxY - _MinY) * _Plot.Height);
            return new PointF(sx, sy);
        }

        private void DrawAxes(Font font, PegoStrings text)
        {
            const int yTicks = 10;
            for (int i = 0; i <= yTicks; i++)
            {
                double y = _MinY + (_MaxY - _MinY) * i / yTicks;
                PointF at = ToScreen(_MinX, y);
                _G.DrawLine(Pens.LightGray, _Plot.Left, at.Y, _Plot.Right, at.Y);
                string label = y.ToString("0.##", CultureInfo.CurrentCulture);
                SizeF size = _G.MeasureString(label, font);
                _G.DrawString(label, font, Brushes.Black, _Plot.Left - size.Width - 2, at.Y - size.Height / 2);
            }
            _G.DrawRectangle(Pens.Black, _Plot.X, _Plot.Y, _Plot.Width, _Plot.Height);
            using (Pen dashed = new Pen(Color.Black) { DashStyle = DashStyle.Dash })
            {
                foreach (double y in _PlotSettings.HorizontalLines)
                {
                    if (y < _MinY || y > _MaxY)
                        continue;
                    PointF at = ToScreen(_MinX, y);
                    _G.DrawLine(dashed, _Plot.Left, at.Y, _Plot.Right, at.Y);
                }
            }
            for (int p = (int)Math.Ceiling(_MinX); p <= _MaxX; p++)
            {
                PointF at = ToScreen(p, _MinY);
                _G.DrawLine(Pens.Black, at.X, _Plot.Bottom, at.X, _Plot.Bottom + 4);
                string label = text.PointLabels[p] ?? p.ToString(CultureInfo.CurrentCulture);
                SizeF size = _G.MeasureString(label, font);
                _G.DrawString(label, font, Brushes.Black, at.X - size.Width / 2, _Plot.Bottom + 5);
            }
            if (!String.IsNullOrEmpty(text.XAxisLabel))
            {
                SizeF size = _G.MeasureString(text.XAxisLabel, font);
                _G.DrawString(text.XAxisLabel, font, Brushes.Black, _Plot.Left + (_Plot.Width - size.Width) / 2, _Plot.Bottom + font.Height + 6);
            }
            if (!String.IsNullOrEmpty(text.YAxisLabel))
            {
                GraphicsState state = _G.Save();
                _G.TranslateTransform(_Bounds.Left + 2, _Plot.Top + _Plot.Height / 2);
                _G.RotateTransform(-90);
                SizeF size = _G.MeasureString(text.YAxisLabel, font);
                _G.DrawString(text.YAxisLabel, font, Brushes.Black, -size.Width / 2, 0);
                _G.Restore(state);
            }
        }

        private void DrawSubset(PegoData data, int s)
        {
            PegoPlot plot = _PlotSettings;
            Color color = plot.SubsetColors[s];
            bool lines = plot.Method != GraphPlottingMethod.Point;
            bool markers = plot.Method != GraphPlottingMethod.Line;
            PointF? previous = null;
            using (Pen pen = new Pen(color, 1.5f))
            using (Brush brush = new SolidBrush(color))
            {
                for (int p = 0; p < data.Points; p++)
                {
                    double x = XOf(data, s, p);
                    double high = data.YHigh[s, p], low = data.YLow[s, p];
                    if (!double.IsNaN(high) && !double.IsNaN(low))
                    {
                        PointF h = ToScreen(x, high), l = ToScreen(x, low);
                        _G.DrawLine(pen, h.X, h.Y, l.X, l.Y);
                        _G.DrawLine(pen, h.X - 4, h.Y, h.X + 4, h.Y);
                        _G.DrawLine(pen, l.X - 4, l.Y, l.X + 4, l.Y);
                    }
                    double y = data.Y[s, p];
                    if (double.IsNaN(y))
                    {
                        previous = null;
                        continue;
                    }
                    PointF at = ToScreen(x, y);
                    if (lines && previous.HasValue)
                        _G.DrawLine(pen, previous.Value, at);
                    if (markers)
                        DrawMarker(plot.SubsetPointTypes[s], brush, at, plot.PointSize);
                    previous = at;
                }
            }
        }

        private void DrawMarker(PointType type, Brush brush, PointF at, float size)
        {
            float h = size / 2;
            switch (type)
            {
                case PointType.Triangle:
                    PointF[] triangle = { new PointF(at.X, at.Y - h), new PointF(at.X + h, at.Y + h), new PointF(at.X - h, at.Y + h) };
                    _G.FillPolygon(brush, triangle);
                    _G.DrawPolygon(Pens.Black, triangle);
                    break;
                case PointType.Circle:
                    _G.FillEllipse(brush, at.X - h, at.Y - h, size, size);
                    _G.DrawEllipse(Pens.Black, at.X - h, at.Y - h, size, size);
                    break;
                case PointType.Cross:
                    using (Pen pen = new Pen(brush, 2))
                    {
                        _G.DrawLine(pen, at.X - h, at.Y - h, at.X + h, at.Y + h);
                        _G.DrawLine(pen, at.X - h, at.Y + h, at.X + h, at.Y - h);
                    }
                    break;
                default:
                    _G.FillRectangle(brush, at.X - h, at.Y - h, size, size);
                    _G.DrawRectangle(Pens.Black, at.X - h, at.Y - h, size, size);
                    break;
            }
        }

        private void DrawLegend(Font font, PegoStrings text, float top)
        {
            float x = _Plot.Left;
            for (int s = 0; s < _Data.Subsets; s++)
            {
                string label = text.SubsetLabels[s];
                if (String.IsNullOrEmpty(label))
                    continue;
                using (Brush brush = new SolidBrush(_PlotSettings.SubsetColors[s]))
                    DrawMarker(_PlotSettings.SubsetPointTypes[s], brush, new PointF(x + 5, top + font.Height / 2f), 8);
                _G.DrawString(label, font, Brushes.Black, x + 12, top);
                x += 24 + _G.MeasureString(label, font).Width;
            }
        }
    }
}
