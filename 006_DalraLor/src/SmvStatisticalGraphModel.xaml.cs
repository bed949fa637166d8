/*
 * Turns a list of meter-verification reports into chart series: for each report, taken newest
 * first by ROWID, it reads normalized LPO and RPO values and their spreads through
 * GetDataItemValue, which fetches items from DBContext and converts them using the variable
 * definitions in FDADeviceConfiguration. Each run lands in pass or fail HLC and XY series
 * according to bit flags in its MV output, while aborted runs get a yellow exclamation annotation
 * instead of points. DBContext must be set before RefreshGraph, which rebuilds every series on
 * each call and stops after 20 reports. A small window shows localized labels and a PNG read from
 * the application path.
 */
using System;
using System.Linq;
using SciChart.Charting.Model.DataSeries;
using System.Windows;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using System.Collections.Generic;
using DPI;
using SOLRELIO.Client;
using DPI.Localization;
using System.Windows.Media.Imaging;
using System.IO;

namespace DalraLor
{
    public class SmvStatisticalGraphModel : BaseModel
    {
        #region fields
        double _dataPointWidth;
        int _strokeThickness;

        private double _symbolSize;

        private IAxis _YAxis;

        /// <summary>
        /// Number of reports handled by the last RefreshGraph; reset to 0 at its start and never
        /// above 20.
        /// </summary>
        public int MaxRuns = 0;

        public FDADeviceConfiguration FDADeviceConfiguration;
        /// <summary>
        /// Created anew by RefreshGraph before its loop, so CreateAnnotations always has a
        /// collection to add to during a refresh.
        /// </summary>
        public AnnotationCollection ExclamatoryAnnotations;

        #endregion

        #region Properties

        public IAxis YAxis
        {
            get { return _YAxis; }
            set
            {
                _YAxis = value;
                OnPropertyChanged("YAxis");
            }
        }

        /// <summary>
        /// x is the run index, close the normalized value, and high and low that value plus and
        /// minus its spread.
        /// </summary>
        public HlcDataSeries<double, double> LpoSeries;
        public HlcDataSeries<double, double> RpoSeries;

        public HlcDataSeries<double, double> LpoSeriesFail;
        public HlcDataSeries<double, double> RpoSeriesFail;

        /// <summary>
        /// Receive the same x and normalized value as the matching HLC series, without the spread;
        /// RefreshGraph replaces these instances, so a reference taken before a refresh keeps the
        /// old data.
        /// </summary>
        public XyDataSeries<int, double> LPOSnapOnStiffnessSeries = new XyDataSeries<int, double>();
        public XyDataSeries<int, double> RPOSnapOnStiffnessSeries = new XyDataSeries<int, double>();

        
        public XyDataSeries<int, double> LPOSnapOnStiffnessSeriesFail = new XyDataSeries<int, double>();
        public XyDataSeries<int, double> RPOSnapOnStiffnessSeriesFail = new XyDataSeries<int, double>();

        /// <summary>
        /// Must be assigned before RefreshGraph, since GetDataItemValue reads every item through
        /// it.
        /// </summary>
        public MeterVerificationContext DBContext;

        /// <summary>
        /// Run numbers in processing order (newest first), one per handled report, including
        /// aborted runs that get no series point.
        /// </summary>
        public List<double> MVReportNumbers= new List<double>();


        /// <summary>
        /// Gets or Sets the DataPointWidth for both series
        /// </summary>
        public double DataPointWidth
        {
            get { return _dataPointWidth; }
            set { _dataPointWidth = value; OnPropertyChanged("DataPointWidth"); }
        }

        /// <summary>
        /// Gets or Sets the StrokeThinkness for both series
        /// </summary>
        public int StrokeThickness
        {
            get { return _strokeThickness; }
            set { _strokeThickness = value; OnPropertyChanged("StrokeThickness"); }
        }

        public double SymbolSize
        {
            get { return _symbolSize; }
            set { _symbolSize = value; OnPropertyChanged("SymbolSize"); }
        }

        public SOLRELIO.Client.ClientFDADevice _Device;
        #endregion

        public SmvStatisticalGraphModel()
        {
            DataPointWidth = 0.4; // 0 <= DataPointWidth <= 1
            StrokeThickness = 1;
            SymbolSize = 10;
        }

        /// <summary>
        /// Starts from empty state every time: counters, run numbers, annotations and all eight
        /// series are replaced before any report is read.
        /// </summary>
        public void RefreshGraph(List<MVReport> chartControlReportes, FDADeviceConfiguration FDADeviceConfiguration)
        {
            MaxRuns = 0;
            MVReportNumbers.Clear();
            this.FDADeviceConfiguration = FDADeviceConfiguration;
            ExclamatoryAnnotations = new AnnotationCollection();
            LpoSeries = new HlcDataSeries<double, double>();
            RpoSeries = new HlcDataSeries<double, double>();

            LpoSeriesFail = new HlcDataSeries<double, double>();
            RpoSeriesFail = new HlcDataSeries<double, double>();

            LPOSnapOnStiffnessSeries = new XyDataSeries<int, double>();
            RPOSnapOnStiffnessSeries = new XyDataSeries<int, double>();
            
            LPOSnapOnStiffnessSeriesFail  = new XyDataSeries<int, double>();
            RPOSnapOnStiffnessSeriesFail = new XyDataSeries<int, double>();

            // Lets each series take x values out of ascending order.
            LpoSeries.AcceptsUnsortedData = true;
            RpoSeries.AcceptsUnsortedData = true;

            LpoSeriesFail.AcceptsUnsortedData = true;
            RpoSeriesFail.AcceptsUnsortedData = true;

            LPOSnapOnStiffnessSeries.AcceptsUnsortedData = true;
            RPOSnapOnStiffnessSeries.AcceptsUnsortedData = true;

            LPOSnapOnStiffnessSeriesFail.AcceptsUnsortedData = true;
            RPOSnapOnStiffnessSeriesFail.AcceptsUnsortedData = true;

            string strLPONormalized = string.Empty;
            string strRPONormalized = string.Empty;

            strLPONormalized = "FCFVDatalog_LPONormalizedData";
            strRPONormalized = "FCFVDatalog_RPONormalizedData";

            // x position of the current report; 0 is the newest.
            int i = 0;
            double dblLPONormalized = 0;
            float fltRPONormalized = 0;
            double dblStiffnessStdDev = 0;
            double dblStdDev_ROP = 0;
            double dblUp = 0;
            double dblDown =0;
            double dblRPOUp = 0;
            double dblRPODown = 0;
            int intMVResult = 0;
            float intStiffnessStdDev = 0;
            float intStdDev_ROP = 0;
            
            #region adding chart points





            foreach (MVReport report in chartControlReportes.OrderByDescending(x=>x.ROWID).ToList())
            {
                MVReportNumbers.Add(Convert.ToInt32(report.RunNumber));
                StatusCode statusCode;


                // A missing or empty item comes back as -1 with Bad status; the run then plots at
                // 0 if Result is true and at -1 otherwise, so a missing LPO value with Result
                // false gives -1.
                dblLPONormalized = GetDataItemValue<double>(report, strLPONormalized, out statusCode);
                if (dblLPONormalized == -1 && !StatusCode.IsGood(statusCode))
                {
                    var result = (bool?)report.Result;
                    dblLPONormalized = (result == true ? 0 : -1);
                }

                fltRPONormalized = GetDataItemValue<float>(report, strRPONormalized, out statusCode);
                if (fltRPONormalized == -1 && !StatusCode.IsGood(statusCode))
                {
                    var result = (bool?)report.Result;
                    fltRPONormalized = (result == true ? 0 : -1);
                }

                // Spread source order: FRF_Std_Pooled_Stiff, else FRF_Std_LPO_Dev times 2.12, else
                // 0 or -1 from Result. Example: no pooled value and an LPO deviation of 0.1 gives
                // a spread of 0.212.
                dblStiffnessStdDev = GetDataItemValue<float>(report, "FRF_Std_Pooled_Stiff", out statusCode);
                if (dblStiffnessStdDev == -1 && !StatusCode.IsGood(statusCode))
                {
                    intStiffnessStdDev = GetDataItemValue<float>(report, "FRF_Std_LPO_Dev", out statusCode);
                    if (intStiffnessStdDev != -1 && StatusCode.IsGood(statusCode))
                        dblStiffnessStdDev = intStiffnessStdDev * 2.12;
                    else
                    {
                        var result = (bool?)report.Result;
                        dblStiffnessStdDev = (result == true ? 0 : -1);
                    }
                }

                // Same three-step fallback for the RPO spread, using FRF_Uncertainty and
                // FRF_Std_RPO_Dev.
                dblStdDev_ROP = GetDataItemValue<float>(report, "FRF_Uncertainty", out statusCode);
                if (dblStdDev_ROP == -1 && !StatusCode.IsGood(statusCode))
                {
                    intStdDev_ROP = GetDataItemValue<float>(report, "FRF_Std_RPO_Dev", out statusCode);
                    if (intStdDev_ROP != -1 && StatusCode.IsGood(statusCode))
                        dblStdDev_ROP = intStdDev_ROP * 2.12;
                    else
                    {
                        var result = (bool?)report.Result;
                        dblStdDev_ROP = (result == true ? 0 : -1);
                    }
                }

                // -1 here means the item was absent; that case is resolved from Result further
                // down.
                intMVResult = GetDataItemValue<int>(report, "FRF_MV_OUTPUT", out statusCode);

                int intMV = 0;
                // Bounds are rounded to three decimals. Example: value 0.5 with spread 0.212 gives
                // up 0.712 and down 0.288.
                dblUp = dblLPONormalized + dblStiffnessStdDev;
                dblDown = dblLPONormalized - dblStiffnessStdDev;
                dblUp = Math.Round(dblUp, 3);
                dblDown = Math.Round(dblDown, 3);
                dblRPOUp = fltRPONormalized + dblStdDev_ROP;
                dblRPODown = fltRPONormalized - dblStdDev_ROP;
                dblRPOUp = Math.Round(dblRPOUp, 3);
                dblRPODown = Math.Round(dblRPODown, 3);


                #region MV Output
               
                // statusCode is overwritten by each read and only the -1 results are checked. An
                // absent AbortCode reads as -1, which is non-zero and so takes the abort branch
                // below.
                int value = GetDataItemValue<int>(report, "DeviceTypeCode", out statusCode);
                int AbortCode = GetDataItemValue<int>(report, "AbortCode", out statusCode);
                int StateAtAbort = GetDataItemValue<int>(report, "StateAtAbort", out statusCode);
                // Falls back to AbortStatus when StateAtAbort is absent.
                if (StateAtAbort == -1)
                    StateAtAbort = GetDataItemValue<int>(report, "AbortStatus", out statusCode);

                bool skipMeterVer = false;

                // For these device type codes, any non-zero AbortCode skips the run; for all other
                // codes a StateAtAbort of 16 keeps it. A skipped run gets an exclamation at (i,
                // -0.3) and no series point, but it still takes an x index and counts toward
                // MaxRuns.
                if (value == 8006 || value == 8007 || value == 22272 ||
                    value == 8011 || value == 8012)
                {
                    if (AbortCode != 0)
                    {

                        skipMeterVer = true;
                        CreateAnnotations(i, -0.3);
                    }
                }
                else
                {
                    if (AbortCode != 0 && StateAtAbort != 16)
                    {
                        skipMeterVer = true;
                        CreateAnnotations(i, -0.3);
                    }
                }

                if (!skipMeterVer)
                {
                    // Without FRF_MV_OUTPUT, Result false maps to 30 (2+4+8+16), which trips the
                    // 16 test and fails both sides; Result true or null leaves 0, so both sides
                    // pass.
                    if (intMVResult == -1 )
                    {
                        if(report.Result!= null)
                            intMV = (bool)report.Result == false ? 30 : 0;
                    }
                    else
                    {
                        intMV = intMVResult;
                    }

                #endregion

                    // Bit 16 or 32 fails both sides together; otherwise bits 1 and 2 fail only LPO
                    // and bits 4 and 8 fail only RPO. Example: 2 fails LPO alone, while 5 fails
                    // both through the separate checks.
                    if ((intMV & 16) == 16 ||
                        (intMV & 32) == 32)
                    {
                        LpoSeriesFail.Append(i, dblLPONormalized, dblUp, dblDown);
                        LPOSnapOnStiffnessSeriesFail.Append(i, dblLPONormalized);
                        RpoSeriesFail.Append(i, fltRPONormalized, dblRPOUp, dblRPODown);
                        RPOSnapOnStiffnessSeriesFail.Append(i, fltRPONormalized);
                    }
                    else
                    {
                        //LPO
                        if ((intMV & 1) == 1 ||
                            (intMV & 2) == 2)
                        {
                            LpoSeriesFail.Append(i, dblLPONormalized, dblUp, dblDown);
                            LPOSnapOnStiffnessSeriesFail.Append(i, dblLPONormalized);
                        }
                        else
                        {
                            LpoSeries.Append(i, dblLPONormalized, dblUp, dblDown);
                            LPOSnapOnStiffnessSeries.Append(i, dblLPONormalized);
                        }
                        //ROP

                        if ((intMV & 4) == 4 ||
                            (intMV & 8) == 8)
                        {
                            RpoSeriesFail.Append(i, fltRPONormalized, dblRPOUp, dblRPODown);
                            RPOSnapOnStiffnessSeriesFail.Append(i, fltRPONormalized);

                        }
                        else
                        {
                            RpoSeries.Append(i, fltRPONormalized, dblRPOUp, dblRPODown);
                            RPOSnapOnStiffnessSeries.Append(i, fltRPONormalized);

                        }
                    }
                }

                // Returning at 20 means only the 20 newest reports are ever plotted.
                MaxRuns++;
                if (MaxRuns == 20)
                    return;
                i++;
            }
            #endregion
           
        }

        /// <summary>
        /// Places the marker at the given data coordinates and adds it to ExclamatoryAnnotations.
        /// </summary>
        private void CreateAnnotations(double x1,double y1)
        {
            var annExclamations = new YellowExclamationMarkerAnnotation
            {

                X1 = x1,
                Y1 = y1
            };

            ExclamatoryAnnotations.Add(annExclamations);
        }


        #region MV Report Aquisition helper
        /// <summary>
        /// Returns -1 converted to T, with Bad status, when the item is absent or empty. If a
        /// variable definition exists, the text is first converted to that native type and written
        /// back as a string; the result is then converted to T, and Convert.ChangeType throws when
        /// the text cannot be read as T.
        /// </summary>
        public T GetDataItemValue<T>(MVReport report, string itemName, out StatusCode statusCode) where T : IConvertible
        {
            statusCode = StatusCode.Good;
            var dataItem = DBContext.GetMVData(report, itemName);
            if (dataItem == null || String.IsNullOrEmpty(dataItem.Value))
            {
                statusCode = StatusCode.Bad;
                return ConvertTo<T>(-1);
            }
            if (dataItem != null)
            {
                VariableDefinition definition = GetVariableDefinition(dataItem.Name, FDADeviceConfiguration);
                if (definition != null)
                {
                    object convertTo;
                    LanguageNeutralConvertor.ConvertValueToNativeType(definition.DataType, dataItem.Value, out convertTo);
                    // Overwrites Value on the item returned by GetMVData.
                    dataItem.Value = convertTo.ToString();
                }
                else
                    return ConvertTo<T>(dataItem.Value);
            }

            return ConvertTo<T>(dataItem.Value);
        }
        /// <summary>
        /// Convert.ChangeType parses strings with the current culture.
        /// </summary>
        public T ConvertTo<T>(object sourceValue)
            where T : IConvertible
        {
            return (T)Convert.ChangeType(sourceValue, typeof(T));
        }

        /// <summary>
        /// Any exception during the lookup is logged and yields null, which makes GetDataItemValue
        /// convert the raw stored string directly.
        /// </summary>
        public VariableDefinition GetVariableDefinition(string name, FDADeviceConfiguration FDADeviceConfiguration)
        {
            try
            {
                return FDADeviceConfiguration.GetSection("variableSection").GetElement(name) as VariableDefinition;
            }
            catch (Exception ex) { DPI.Log.Error("Terminal Image Could not found" + ex); }
            return null;
        }
        #endregion
    }

    /// <summary>
    /// The annotation used to draw exclamation mark in chart
    /// </summary>
    public partial class YellowExclamationMarkerAnnotation : CustomAnnotation
    {
        public YellowExclamationMarkerAnnotation()
        {
            // Loads the XAML part of this annotation.
            InitializeComponent();
        }
    }

    public partial class StiffnessIntervalGraph : Window
    {
        private readonly DPI.Localization.IResourceProvider _ResourceProvider;
        private readonly string _ApplicationPath;
        /// <summary>
        /// Keeps the provider and path for UpdateGraph.
        /// </summary>
        public StiffnessIntervalGraph(IResourceProvider resourceProvider,string applicationPath)
        {
            _ResourceProvider = resourceProvider;
            _ApplicationPath = applicationPath;
            InitializeComponent();
        }

        /// <summary>
        /// Sets the labels first, then the image; a missing or unreadable file leaves the image
        /// Source null.
        /// </summary>
        public void UpdateGraph()
        {
            ApplyLables();
            PegoChartSource.Source = GetICon(_ApplicationPath + "\\MVReportChartSub.png");

        }

        /// <summary>
        /// Returns null for an empty path or for any failure while opening or decoding. OnLoad
        /// decodes the pixels right away, so the frame stays usable after the using block closes
        /// the stream.
        /// </summary>
        private BitmapFrame GetICon(string iconFilePath)
        {
            if (String.IsNullOrEmpty(iconFilePath)) return null;
            try
            {
                using (Stream stream = File.Open(iconFilePath, FileMode.Open, FileAccess.Read))
                {
                    if (stream != null)
                        return BitmapFrame.Create(
                            stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Each label's text comes from the resource key paired with it here.
        /// </summary>
        public void ApplyLables()
        {
            RPODevice.Text = _ResourceProvider.GetString("SnapOnInitiatedOutletStiffness");
            RPOSnapOn.Text = _ResourceProvider.GetString("DeviceInitiatedOutletStiffness");
            LPODevice.Text = _ResourceProvider.GetString("SnapOnInitiatedInletStiffness");
            LPOSnapOn.Text = _ResourceProvider.GetString("DeviceInitiatedInletStiffness");
            DPAbort.Text = _ResourceProvider.GetString("Abort");
        }
    }

   
}
