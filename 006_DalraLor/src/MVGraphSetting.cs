using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DalraLor;
using DPI;
using DPI.Localization;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;

namespace MVSnapOnApp.UI
{
    /// <summary>
    /// Draws the tube-stiffness chart of a device's runs on a Pego graph (result page, report):
    /// per run the inlet (LPO) and outlet (RPO) normalized stiffness change in %, failed tubes in
    /// red, aborted runs as a marker at -0.3, a dashed zero line, the newest run on the right. The
    /// per-run values, fail bits and abort rule are SmvStatisticalGraphModel.RefreshGraph's (at most
    /// 20 runs, newest first by ROWID). Online devices show each value with its confidence interval
    /// (the stiffness uncertainty); offline devices show the values only.
    /// </summary>
    public class MVGraphSetting
    {
        /// <summary>File the chart is saved to when asked (read by StiffnessIntervalGraph).</summary>
        public const string ChartImageFileName = "MVReportChartSub.png";

        private const int LpoSubset = 0;
        private const int RpoSubset = 1;
        private const int LpoFailSubset = 2;
        private const int RpoFailSubset = 3;
        private const int AbortSubset = 4;

        private readonly Pego _Graph;
        private readonly IResourceProvider _ResourceProvider;
        private readonly FDADeviceConfiguration _FDADeviceConfiguration;
        private readonly MeterVerificationContext _MeterVerificationContext;
        private readonly bool _SaveChartImage;

        /// <param name="reportFormat">The latest report's layout (MVReport.ReportFormat); the chart is
        /// the same for every layout.</param>
        /// <param name="saveChartImage">true: after drawing, the chart is also saved as
        /// &lt;CommonAppData&gt;\MVReportChartSub.png.</param>
        public MVGraphSetting(Pego graph, IResourceProvider resourceProvider, FDADeviceConfiguration fdaDeviceConfiguration,
            MeterVerificationContext meterVerificationContext, int reportFormat, bool saveChartImage)
        {
            _Graph = graph;
            _ResourceProvider = resourceProvider;
            _FDADeviceConfiguration = fdaDeviceConfiguration;
            _MeterVerificationContext = meterVerificationContext;
            _SaveChartImage = saveChartImage;
        }

        /// <summary>Runs of an online-MV device: values with their confidence intervals.</summary>
        public void OnlineSupport(List<MVReport> reports)
        {
            Draw(reports, true);
        }

        /// <summary>Runs of an offline-MV device: values only.</summary>
        public void OfflineDevice(List<MVReport> reports)
        {
            Draw(reports, false);
        }

        private void Draw(List<MVReport> reports, bool withConfidenceIntervals)
        {
            SmvStatisticalGraphModel model = new SmvStatisticalGraphModel();
            model.DBContext = _MeterVerificationContext;
            model.RefreshGraph(reports ?? new List<MVReport>(), _FDADeviceConfiguration);

            _Graph.PeFunction.Reset();
            PegoData data = _Graph.PeData;
            int runs = model.MaxRuns;
            data.Subsets = 5;
            data.Points = runs;

            // RefreshGraph numbers the runs newest first (0 = newest); the chart shows the newest on
            // the right.
            AddSeries(data, LpoSubset, model.LpoSeries, runs, withConfidenceIntervals);
            AddSeries(data, RpoSubset, model.RpoSeries, runs, withConfidenceIntervals);
            AddSeries(data, LpoFailSubset, model.LpoSeriesFail, runs, withConfidenceIntervals);
            AddSeries(data, RpoFailSubset, model.RpoSeriesFail, runs, withConfidenceIntervals);
            int abortPoints = 0;
            foreach (IAnnotation marker in model.ExclamatoryAnnotations)
            {
                int run = Convert.ToInt32(marker.X1);
                data.X[AbortSubset, abortPoints] = runs - 1 - run;
                data.Y[AbortSubset, abortPoints] = Convert.ToDouble(marker.Y1);
                abortPoints++;
            }
            data.Points = Math.Max(runs, abortPoints);

            for (int run = 0; run < runs && run < model.MVReportNumbers.Count; run++)
            {
                _Graph.PeString.PointLabels[runs - 1 - run] = model.MVReportNumbers[run].ToString();
            }

            _Graph.PeString.MainTitle = _ResourceProvider.GetString("MVGraphTitle");
            _Graph.PeString.SubTitle = GetSubTitle(reports);
            _Graph.PeString.XAxisLabel = _ResourceProvider.GetString("RunCounter");
            _Graph.PeString.YAxisLabel = _ResourceProvider.GetString("ChangeInTubeStiffness") + " (%)";
            _Graph.PeString.SubsetLabels[LpoSubset] = _ResourceProvider.GetString("ConfidenceIntervalInletStiffness");
            _Graph.PeString.SubsetLabels[RpoSubset] = _ResourceProvider.GetString("ConfidenceIntervalOutletStiffness");
            _Graph.PeString.SubsetLabels[LpoFailSubset] = _ResourceProvider.GetString("ConfidenceIntervalInletStiffnessFail");
            _Graph.PeString.SubsetLabels[RpoFailSubset] = _ResourceProvider.GetString("ConfidenceIntervalOutletStiffnessFail");
            _Graph.PeString.SubsetLabels[AbortSubset] = _ResourceProvider.GetString("Abort");

            PegoPlot plot = _Graph.PePlot;
            plot.Method = GraphPlottingMethod.Point;
            plot.SubsetColors[LpoSubset] = Color.Green;
            plot.SubsetColors[RpoSubset] = Color.Blue;
            plot.SubsetColors[LpoFailSubset] = Color.Red;
            plot.SubsetColors[RpoFailSubset] = Color.Red;
            plot.SubsetColors[AbortSubset] = Color.Gold;
            plot.SubsetPointTypes[LpoSubset] = PointType.Triangle;
            plot.SubsetPointTypes[RpoSubset] = PointType.Square;
            plot.SubsetPointTypes[LpoFailSubset] = PointType.Triangle;
            plot.SubsetPointTypes[RpoFailSubset] = PointType.Square;
            plot.SubsetPointTypes[AbortSubset] = PointType.Cross;
            plot.HorizontalLines.Add(0);

            double bound = GetYBound(data);
            plot.ManualScaleControlY = ManualScaleControl.MinMax;
            plot.ManualMinY = -bound;
            plot.ManualMaxY = bound;

            _Graph.PeFunction.ReinitializeResetImage();

            if (_SaveChartImage)
            {
                SaveChartImage();
            }
        }

        private static void AddSeries(PegoData data, int subset, HlcDataSeries<double, double> series, int runs, bool withConfidenceIntervals)
        {
            for (int i = 0; i < series.Count; i++)
            {
                int run = Convert.ToInt32(series.XValues[i]);
                int point = runs - 1 - run;
                data.X[subset, point] = point;
                data.Y[subset, point] = series.YValues[i];
                if (withConfidenceIntervals)
                {
                    data.YHigh[subset, point] = series.HighValues[i];
                    data.YLow[subset, point] = series.LowValues[i];
                }
            }
        }

        /// <summary>
        /// ±5.2 while every value lies within ±5; beyond, symmetric about zero, rounded up to a
        /// multiple of 2 (up to 10), 5 (up to 100) or 10, plus a tenth.
        /// </summary>
        private static double GetYBound(PegoData data)
        {
            double largest = 0;
            for (int subset = 0; subset < data.Subsets; subset++)
            {
                for (int point = 0; point < data.Points; point++)
                {
                    foreach (double value in new[] { data.Y[subset, point], data.YHigh[subset, point], data.YLow[subset, point] })
                    {
                        if (!double.IsNaN(value))
                            largest = Math.Max(largest, Math.Abs(value));
                    }
                }
            }
            if (largest <= 5)
                return 5.2;
            double step = largest <= 10 ? 2 : (largest <= 100 ? 5 : 10);
            double bound = Math.Ceiling(largest / step) * step;
            return bound + bound / 10;
        }

        /// <summary>Transmitter model and serial number, sensor model and serial number of the newest run.</summary>
        private string GetSubTitle(List<MVReport> reports)
        {
            if (reports == null || reports.Count == 0)
                return string.Empty;
            MVReport newest = reports.OrderByDescending(r => r.ROWID).First();
            MVDeviceInfo deviceInfo = _MeterVerificationContext.GetDeviceInfo(newest);
            List<MVData> dataList = _MeterVerificationContext.GetMVDataListForReport(newest.ID) ?? new List<MVData>();
            MVData serial = dataList.FirstOrDefault(d => d.Name == "FCFVDatalog_SensorSerialNumber");
            MVData sensorType = dataList.FirstOrDefault(d => d.Name == "FCFVDatalog_SensorType");
            string sensorSerialNumber = serial != null ? serial.Value : newest.SensorSerialNumber;
            string sensorModel = sensorType != null ? sensorType.Value : (deviceInfo != null ? deviceInfo.SensorModel : null);

            return _ResourceProvider.GetString("TransModel") + ": " + (deviceInfo != null ? deviceInfo.TransmitterModel : string.Empty)
                + ", " + _ResourceProvider.GetString("TranSerialNum") + ": " + (deviceInfo != null ? deviceInfo.TransmitterSerialNumber : string.Empty)
                + ", " + _ResourceProvider.GetString("SensorModel") + ": " + sensorModel
                + ", " + _ResourceProvider.GetString("SensorSerialNum") + ": " + (sensorSerialNumber ?? string.Empty).Trim();
        }

        private void SaveChartImage()
        {
            try
            {
                using (Bitmap bitmap = new Bitmap(Math.Max(1, _Graph.Width), Math.Max(1, _Graph.Height)))
                {
                    _Graph.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                    using (FileStream file = File.Create(SnapOnApplication.GetCommonAppDataPath(ChartImageFileName)))
                    {
                        bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("MVGraphSetting: the chart image could not be saved", ex);
            }
        }
    }
}
