/*
 * Plots each verification run's change in tube stiffness as error bars and point markers for inlet
 * and outlet, with passed and failed results drawn as separate series. The constructor makes a
 * graph model the window's DataContext and gives it the same database context that the title code
 * reads from. RefreshGraph has the model build its series from a report list. It then adds those
 * series and annotations to the chart, sets up the run-index X axis and a Y range that is
 * symmetric about zero, and writes titles from the last report. The custom label provider turns
 * tick indexes into report numbers, and the custom tick provider places one major tick per run.
 */
using DPI;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using DPI.Localization;
using SciChart.Charting;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DalraLor
{
    public partial class ConfidenceIntervalGraph : Window
    {
        /// <summary>
        /// Built in the constructor and bound as DataContext; every series, the annotations,
        /// MaxRuns and the report numbers used below come from it after its RefreshGraph call.
        /// </summary>
        SmvStatisticalGraphModel DataModel;
        IResourceProvider _ResourceProvider;
        /// <summary>
        /// Same object handed to DataModel.DBContext; UpdateChartTitles reads device info, MV data
        /// and the current Report from it.
        /// </summary>
        private MeterVerificationContext MeterVerificationContext;
        /// <summary>
        /// Passed through to DataModel.RefreshGraph on every refresh.
        /// </summary>
        public FDADeviceConfiguration FDADeviceConfiguration;

        public ConfidenceIntervalGraph(MeterVerificationContext _dbContext, IResourceProvider ResourceProvider, FDADeviceConfiguration FDADeviceConfiguration)
        {
            // Must run first so the named elements that ApplyLables and RefreshGraph write to
            // exist.
            InitializeComponent();
            this.FDADeviceConfiguration = FDADeviceConfiguration;
            _ResourceProvider = ResourceProvider;
            DataModel = new SmvStatisticalGraphModel();
            this.DataContext = DataModel;
            DataModel.DBContext = _dbContext;
            MeterVerificationContext = _dbContext;
            ApplyLables();
        }

        /// <summary>
        /// Fills the legend and abort texts from localized resources by key; the legend pairs a
        /// passed and a failed entry for each side.
        /// </summary>
        public void ApplyLables()
        {
            RPODevice.Text = _ResourceProvider.GetString("ConfidenceIntervalOutletStiffnessFail");
            RPOSnapON.Text = _ResourceProvider.GetString("ConfidenceIntervalOutletStiffness");
            LPODevice.Text = _ResourceProvider.GetString("ConfidenceIntervalInletStiffnessFail");
            LPOSnapON.Text = _ResourceProvider.GetString("ConfidenceIntervalInletStiffness");
            DPAbort.Text = _ResourceProvider.GetString("Abort");
        }

        /// <summary>
        /// Every call appends new renderable series and annotations to the surface collections;
        /// nothing here removes ones added earlier.
        /// </summary>
        public void RefreshGraph(List<MVReport> reportCollection)
        {
            // Any exception is logged and swallowed, and because UpdateChartTitles sits inside
            // this try, a failure in chart setup also leaves the titles unchanged.
            try
            {
                if (DataModel != null)
                {
                    // Must come before the series reads below, since it fills the data series that
                    // they bind to.
                    DataModel.RefreshGraph(reportCollection, FDADeviceConfiguration);

                    // Error-bar series use blue for passed inlet data, green for passed outlet
                    // data, and red for both failed sets.
                    var LpTubStiffnessSeries = new CustomFastErrorBarsRenderableSeries();
                    LpTubStiffnessSeries.DataSeries = DataModel.LpoSeries;
                    LpTubStiffnessSeries.Stroke = Colors.Blue;
                    sciChartSurface.RenderableSeries.Add(LpTubStiffnessSeries);

                    var LpFailSeries = new CustomFastErrorBarsRenderableSeries();
                    LpFailSeries.DataSeries = DataModel.LpoSeriesFail;
                    LpFailSeries.Stroke = Colors.Red;
                    sciChartSurface.RenderableSeries.Add(LpFailSeries);

                    var RpTubStiffnessSeries = new CustomFastErrorBarsRenderableSeries();
                    RpTubStiffnessSeries.DataSeries = DataModel.RpoSeries;
                    RpTubStiffnessSeries.Stroke = Colors.Green;
                    sciChartSurface.RenderableSeries.Add(RpTubStiffnessSeries);

                    var RpFailSeries = new CustomFastErrorBarsRenderableSeries();
                    RpFailSeries.DataSeries = DataModel.RpoSeriesFail;
                    RpFailSeries.Stroke = Colors.Red;
                    sciChartSurface.RenderableSeries.Add(RpFailSeries);

                    // Marker-only series: the transparent stroke hides the connecting line,
                    // leaving squares for outlet points and triangles for inlet points, and the
                    // failed variants are filled red.
                    sciChartSurface.RenderableSeries.Add(new FastLineRenderableSeries
                    {
                        Stroke = Colors.Transparent,
                        PointMarker = new SquarePointMarker { Fill = Colors.Blue, Stroke = Colors.Black, StrokeThickness = 1, Width = 10, Height = 10 },
                        DataSeries = DataModel.RPOSnapOnStiffnessSeries
                    });

                    sciChartSurface.RenderableSeries.Add(new FastLineRenderableSeries
                    {
                        Stroke = Colors.Transparent,
                        PointMarker = new TrianglePointMarker { Fill = Colors.Green, Stroke = Colors.Black, StrokeThickness = 1, Width = 7, Height = 7 },
                        DataSeries = DataModel.LPOSnapOnStiffnessSeries
                    });
                    sciChartSurface.RenderableSeries.Add(new FastLineRenderableSeries
                    {
                        Stroke = Colors.Transparent,
                        PointMarker = new SquarePointMarker { Fill = Colors.Red, Stroke = Colors.Black, StrokeThickness = 1, Width = 10, Height = 10 },
                        DataSeries = DataModel.RPOSnapOnStiffnessSeriesFail
                    });

                    sciChartSurface.RenderableSeries.Add(new FastLineRenderableSeries
                    {
                        Stroke = Colors.Transparent,
                        PointMarker = new TrianglePointMarker { Fill = Colors.Red, Stroke = Colors.Black, StrokeThickness = 1, Width = 7, Height = 7 },
                        DataSeries = DataModel.LPOSnapOnStiffnessSeriesFail
                    });

                    // Dashed black reference line at Y = 0, the point of no stiffness change.
                    HorizontalLineAnnotation middleLine = new HorizontalLineAnnotation(); middleLine.X1 = 0;
                    SolidColorBrush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                    foreach (var ExclamatoryAnnotate in DataModel.ExclamatoryAnnotations)
                    {
                        sciChartSurface.Annotations.Add(ExclamatoryAnnotate);
                    }
                    middleLine.Y1 = 0;
                    // A single value of 5 in the dash array gives dashes and gaps of equal length.
                    middleLine.StrokeDashArray = new DoubleCollection() { 5 };
                    middleLine.Stroke = brush;
                    middleLine.StrokeThickness = 1;
                    sciChartSurface.Annotations.Add(middleLine);


                    // A step of 1 gives one tick per run index; DoubleTickProvider's minor ticks
                    // step by MinorDelta.
                    sciChartSurface.XAxis.MajorDelta = 1;
                    sciChartSurface.XAxis.MinorDelta = 1; RangeXAxis.AxisTitle = _ResourceProvider.GetString("RunCounter");
                    rangeAxis.AxisTitle = _ResourceProvider.GetString("ChangeInTubeStiffness") + " (%)";
                    sciChartSurface.XAxis.GrowBy = new DoubleRange(1, 1);

                    sciChartSurface.BorderThickness = new Thickness(2);
                    // Matches the auto tick limit to the run count so that every run can get a
                    // tick.
                    sciChartSurface.XAxis.MaxAutoTicks = this.DataModel.MaxRuns;

                    sciChartSurface.YAxis.GrowBy = new DoubleRange(1, 1);
                    sciChartSurface.XAxis.AutoRange = AutoRange.Always;
                    // The major ticks this provider returns ignore the visible range and are
                    // always 0 to MaxRuns-1.
                    DoubleTickProvider customAxisTickProvider = new DoubleTickProvider();
                    customAxisTickProvider.MaxMajorTicks = this.DataModel.MaxRuns;
                    sciChartSurface.XAxis.TickProvider = customAxisTickProvider;

                    // Keys are run indexes as strings ("0", "1", …), and values are report
                    // numbers. With report numbers [12, 15, 17], tick 1 shows "15". A float whole
                    // number prints without decimals, so its key matches the tick value's
                    // ToString.
                    CustomNumericLabelProvider labelProvider = new CustomNumericLabelProvider();
                    var count = 0f;
                    foreach (var label in this.DataModel.MVReportNumbers.ToArray())
                    {
                        labelProvider.labelValues.Add((count++).ToString(), label.ToString());
                    }

                    sciChartSurface.XAxis.LabelProvider = labelProvider;

                    // Five or more runs span -0.5 to MaxRuns-0.5, so 7 runs give -0.5..6.5. With
                    // fewer runs the window stays 4 wide and centred on (MaxRuns-1)/2: 2 runs give
                    // -1.5..2.5.
                    var end = this.DataModel.MaxRuns >= 5 ? this.DataModel.MaxRuns - 0.5 : this.DataModel.MaxRuns + ((3d - this.DataModel.MaxRuns) / 2d);
                    var start = this.DataModel.MaxRuns >= 5 ? -0.5 : 0 - ((5d - this.DataModel.MaxRuns) / 2d);

                    sciChartSurface.XAxis.VisibleRange = new DoubleRange(start, end);

                    // The Y range starts at ±5 and widens only when data falls outside it.
                    double maxStiffness = 5;

                    // All error-bar series and marker series, passed and failed, feed the range.
                    var localMax = GetMaxStiffness(Convert.ToDouble(this.DataModel.RpoSeries.YMax),
                                                    Convert.ToDouble(this.DataModel.RPOSnapOnStiffnessSeriesFail.YMax),
                                                    Convert.ToDouble(this.DataModel.LpoSeries.YMax),
                                                    Convert.ToDouble(this.DataModel.LPOSnapOnStiffnessSeriesFail.YMax),
                                                    Convert.ToDouble(this.DataModel.RpoSeriesFail.YMax),
                                                    Convert.ToDouble(this.DataModel.LpoSeriesFail.YMax),
                                                    Convert.ToDouble(this.DataModel.RPOSnapOnStiffnessSeries.YMax),
                                                    Convert.ToDouble(this.DataModel.LPOSnapOnStiffnessSeries.YMax));


                    if (localMax > maxStiffness)
                        maxStiffness = localMax;

                    double minimumStiffness = -5;

                    var localMin = GetMinimumStiffness(Convert.ToDouble(this.DataModel.RpoSeries.YMin),
                                                    Convert.ToDouble(this.DataModel.RPOSnapOnStiffnessSeriesFail.YMin),
                                                    Convert.ToDouble(this.DataModel.LpoSeries.YMin),
                                                    Convert.ToDouble(this.DataModel.LPOSnapOnStiffnessSeriesFail.YMin),
                                                    Convert.ToDouble(this.DataModel.RpoSeriesFail.YMin),
                                                    Convert.ToDouble(this.DataModel.LpoSeriesFail.YMin),
                                                    Convert.ToDouble(this.DataModel.RPOSnapOnStiffnessSeries.YMin),
                                                    Convert.ToDouble(this.DataModel.LPOSnapOnStiffnessSeries.YMin));

                    if (localMin < minimumStiffness)
                        minimumStiffness = localMin;

                    // When data exceeds ±5 the range becomes symmetric on the larger magnitude and
                    // is rounded up to a step of 2 (up to 10), 5 (over 10 up to 100) or 10 (over
                    // 100). Min -23 with max 4 becomes 25, and 134 becomes 140.
                    if (minimumStiffness < -5 || maxStiffness > 5)
                    {
                        // Both branches make the range symmetric about zero, so the zero line
                        // stays centred.
                        if (Math.Abs(minimumStiffness) > maxStiffness)
                            maxStiffness = Math.Abs(minimumStiffness);
                        else
                            minimumStiffness = maxStiffness * -1;

                        if (maxStiffness > 10 && maxStiffness <= 100)
                        {
                            maxStiffness = Math.Ceiling(maxStiffness / 5) * 5;
                            minimumStiffness = maxStiffness * -1;
                        }
                        else if (maxStiffness > 100)
                        {
                            maxStiffness = Math.Ceiling(maxStiffness / 10) * 10;
                            minimumStiffness = maxStiffness * -1;
                        }
                        else
                        {
                            maxStiffness = Math.Ceiling(maxStiffness / 2) * 2;
                            minimumStiffness = maxStiffness * -1;
                        }

                        // The lower bound works out to 1.1 × minimum and the upper to 1.1 ×
                        // maximum, a 10% margin, so 25 shows as -27.5..27.5. Setting the limit to
                        // the same range keeps zoom and pan inside it.
                        rangeAxis.VisibleRange = new DoubleRange(minimumStiffness - (-minimumStiffness / 10), maxStiffness + (maxStiffness / 10));//Buffer in scale
                        rangeAxis.VisibleRangeLimit = new DoubleRange(minimumStiffness - (-minimumStiffness / 10), maxStiffness + (maxStiffness / 10));
                    }
                    else
                    {
                        // Fixed range used when all data lies within ±5.
                        rangeAxis.VisibleRange = new DoubleRange(-5.2, 5.2);
                        rangeAxis.VisibleRangeLimit = new DoubleRange(-5.2, 5.2);
                    }

                    // Draws every Y label instead of letting the axis drop overlapping ones.
                    rangeAxis.IsLabelCullingEnabled = false;

                    //Flipping
                    sciChartSurface.XAxis.FlipCoordinates = true;
                }

                //Update the chart titles and label MV serial number
                UpdateChartTitles(reportCollection);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// To update the chart title and sub title with values
        /// </summary>
        /// <param name="reportCollection"></param>
        private void UpdateChartTitles(List<MVReport> reportCollection)
        {
            // Titles describe the last report in the list. Last() throws on an empty list, and
            // RefreshGraph's catch absorbs it.
            var mvReport = reportCollection.Last();

            var deviceInfo = MeterVerificationContext.GetDeviceInfo(mvReport);

            var sensorModel = deviceInfo.SensorModel;

            // The serial number defaults to the context's current report and is replaced below by
            // the last run's logged value if one is present.
            var sensorSerialNumber = MeterVerificationContext.Report.SensorSerialNumber.Trim();

            //Get the Mvdata of the MV id equals to latest MV run
            var mvDataList = MeterVerificationContext.GetMVDataListForReport(mvReport.ID);

            //Get the sensor serial number of the last MV run in the list of overall run for update in the chart
            //title
            MVData mvData = mvDataList.Where(I => I.Name == "FCFVDatalog_SensorSerialNumber").FirstOrDefault();
            // A datalog entry for the last run overrides the serial taken from the report.
            if (mvData != null)
            {
                sensorSerialNumber = mvData.Value.ToString();
            }

            //Get the sensor type of the last MV run in the list of overall run for update in the chart
            //title
           mvData = mvDataList.Where(I => I.Name == "FCFVDatalog_SensorType").FirstOrDefault();
            // Likewise, a logged sensor type overrides the model from the device info.
            if (mvData != null)
            {
                sensorModel = mvData.Value.ToString();
            }

            // Builds "label: value, label: value" text; an empty model or serial leaves its label
            // with nothing after the colon.
            string transmodel = _ResourceProvider.GetString("TransModel") + ": ";
            if (!string.IsNullOrEmpty(deviceInfo.TransmitterModel))
            {
                transmodel += deviceInfo.TransmitterModel;
            }
            transmodel += ", " + _ResourceProvider.GetString("TranSerialNum") + ": ";
            if (!string.IsNullOrEmpty(deviceInfo.TransmitterSerialNumber))
            {
                transmodel += deviceInfo.TransmitterSerialNumber;
            }

            string sensor = _ResourceProvider.GetString("SensorModel") + ": ";
            if (!string.IsNullOrEmpty(sensorModel))
            {
                sensor += sensorModel;
            }

            // The header and both subheaders are set only when the context has a current report.
            if (MeterVerificationContext.Report != null)
            {
                sensor += ", " + _ResourceProvider.GetString("SensorSerialNum") + ": ";
                if (!string.IsNullOrEmpty(sensorSerialNumber))
                {
                    sensor += sensorSerialNumber;
                }
                Header1.Text = _ResourceProvider.GetString("MVGraphTitle");
                // Ends with ", " so the two subheaders read as one continued line.
                SubHeader1.Text = transmodel + ", ";
                SubHeader2.Text = sensor;
            }
        }

        /// <summary>
        /// To get the max stiffness value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="yMaxValueSet"></param>
        /// <returns></returns>
        private T GetMaxStiffness<T>(params T[] yMaxValueSet)
        {
            // Called with the eight series maxima converted to double, so the array is never empty
            // here.
            return yMaxValueSet.Max();
        }

        /// <summary>
        /// To get the min stiffness value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="yMinValueSet"></param>
        /// <returns></returns>
        private T GetMinimumStiffness<T>(params T[] yMinValueSet)
        {
            // Counterpart of GetMaxStiffness, used with the eight series minima.
            return yMinValueSet.Min();
        }

    }

    #region Custom Things
    public class CustomNumericLabelProvider : NumericLabelProvider
    {
        public override void OnBeginAxisDraw()
        {
            // Empty override, so the base implementation does not run before each axis draw.
            return;
        }
        public Dictionary<string, string> labelValues = new Dictionary<string, string>();
        /// <summary>
        /// Looks up the label by the tick value's string form, so tick 2.0 finds key "2".
        /// Fractional ticks and indexes with no report get an empty label.
        /// </summary>
        public override string FormatLabel(IComparable dataValue)
        {
            string outputString = string.Empty;
            labelValues.TryGetValue(dataValue.ToString(), out outputString);

            // TryGetValue sets the out value to null on a miss, so this restores the empty string.
            if (outputString == null) outputString = string.Empty;

            return outputString;

        }

        /// <summary>
        /// Cursor labels show the raw axis value, not the mapped report number.
        /// </summary>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return dataValue.ToString();
        }
    }

    public class DoubleTickProvider : TickProvider<double>
    {
        /// <summary>
        /// Set from the model's run count; zero yields no major ticks.
        /// </summary>
        public int MaxMajorTicks;
        public override IList<double> GetMinorTicks(IAxisParams axis)
        {
            // Generates tickcoordinates (in screen space pixels) given an axis viewport which holds
            // visible range, available size and coordinate calcuation
            return GenerateMinorTicks((DoubleRange)axis.VisibleRange, (double)axis.MinorDelta);
        }

        /// <summary>
        /// Steps from the range minimum by delta. The bound is checked before each new tick, so one
        /// tick past the maximum is also added: -0.5..2.5 with delta 1 gives -0.5, 0.5, 1.5, 2.5,
        /// 3.5.
        /// </summary>
        private double[] GenerateMinorTicks(DoubleRange tickRange, double delta)
        {
            List<double> minorTicks = new List<double>();
            int count = 0;


            var currentTick = tickRange.Min;
            while (currentTick <= tickRange.Max)
            {
                currentTick = tickRange.Min + count * delta;
                minorTicks.Add(currentTick);
                count++;
            }

            return minorTicks.ToArray();
        }

        /// <summary>
        /// Range and delta are not used; returns the whole numbers 0 to MaxMajorTicks-1, so 4 gives
        /// 0, 1, 2, 3, which line up with the label keys.
        /// </summary>
        private double[] GenerateTicks(DoubleRange tickRange, double delta)
        {
            List<double> ticks = new List<double>();
            int count = 0;

            while (count < MaxMajorTicks)
            {
                    ticks.Add(count++);
            }

            return ticks.ToArray();
        }

        public override IList<double> GetMajorTicks(IAxisParams axis)
        {
            // Generates tickcoordinates (in screen space pixels) given an axis viewport which holds
            // visible range, available size and coordinate calcuation
            return GenerateTicks((DoubleRange)axis.VisibleRange, (double)axis.MajorDelta);
        }
    }

    public class CustomFastErrorBarsRenderableSeries : FastErrorBarsRenderableSeries
    {
        public CustomFastErrorBarsRenderableSeries()
        {
            // Small DataPointWidth keeps each error bar narrow relative to the spacing between
            // runs.
            DataPointWidth = 0.03;
        }
    }
    #endregion Custom Things
}
