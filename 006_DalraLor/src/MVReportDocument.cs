using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DPI.Localization;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace DalraLor
{
    /// <summary>
    /// The verification report of one stored run as label/value rows: customer and test details
    /// (MVTestInfo), device (MVDeviceInfo), the run (MVReport) and its result, then every stored
    /// MVData value. Written as CSV (UTF-16, tab-separated, quoted like the SMV export) or as PDF
    /// (PDFsharp; the rows, then the chart image when given). Labels are the language file's texts
    /// for the keys below, the key itself where the language has none.
    /// </summary>
    public class MVReportDocument
    {
        private readonly IResourceProvider _ResourceProvider;

        public MVReportDocument(MeterVerificationContext meterVerificationContext, MVReport report, IResourceProvider resourceProvider)
        {
            // A missing run fails here. So the static WriteCsv throws ArgumentNullException when
            // no run matches that time and tag.
            if (report == null)
                throw new ArgumentNullException("report");
            _ResourceProvider = resourceProvider;
            Report = report;
            DeviceInfo = meterVerificationContext.GetDeviceInfo(report);
            TestInfo = meterVerificationContext.GetTestInfo(report);
            // Empty rather than null, so ResultText and Rows need no null check.
            Data = meterVerificationContext.GetMVDataListForReport(report.ID) ?? new List<MVData>();
        }

        public MVReport Report { get; private set; }

        public MVDeviceInfo DeviceInfo { get; private set; }

        public MVTestInfo TestInfo { get; private set; }

        public List<MVData> Data { get; private set; }

        public string Title
        {
            get { return Label("MVGraphTitle"); }
        }

        /// <summary>
        /// Abort text when the run stored an abort code other than 0, else pass or fail by Result.
        /// </summary>
        public string ResultText
        {
            get
            {
                // Only the first AbortCode entry counts, and an empty value or "0" means no abort.
                MVData abortCode = Data.FirstOrDefault(d => d.Name == "AbortCode");
                if (abortCode != null && !string.IsNullOrEmpty(abortCode.Value) && abortCode.Value != "0")
                    return Label("Abort_Text");
                // Only a Result of true gives the pass text.
                return Report.Result == true ? Label("MeterVerificationPassMessage") : Label("MeterVerificationFailMessage");
            }
        }

        /// <summary>The report's rows in print order (label, value).</summary>
        public List<KeyValuePair<string, string>> Rows
        {
            get
            {
                // The list is built anew on every read. The view, the CSV and the PDF each read
                // it, so labels and the result are looked up each time.
                List<KeyValuePair<string, string>> rows = new List<KeyValuePair<string, string>>();
                if (TestInfo != null)
                {
                    Add(rows, "InstrumentOwner", TestInfo.InstrumentOwner);
                    Add(rows, "CompanyName", TestInfo.Company);
                    Add(rows, "ContactName", TestInfo.TestedBy);
                    Add(rows, "Telephone", TestInfo.Telephone);
                    Add(rows, "TestName", TestInfo.TestName);
                    Add(rows, "NoteText", TestInfo.Note);
                    Add(rows, "Location", TestInfo.Location);
                    Add(rows, "ApplicationService", TestInfo.AppService);
                }
                Add(rows, "AMSTag", Report.AMSTag);
                if (DeviceInfo != null)
                {
                    Add(rows, "Tag", DeviceInfo.Tag);
                    Add(rows, "LongTag", DeviceInfo.LongTag);
                    Add(rows, "TransModel", DeviceInfo.TransmitterModel);
                    Add(rows, "TranSerialNum", DeviceInfo.TransmitterSerialNumber);
                    // Numbers use the invariant culture. The dates below use the current culture,
                    // so they read differently per machine locale.
                    Add(rows, "TransmitterRevision", DeviceInfo.TransmitterRevision.ToString(CultureInfo.InvariantCulture));
                    Add(rows, "SensorModel", DeviceInfo.SensorModel);
                    Add(rows, "Manufacturer", DeviceInfo.Manufacturer);
                    Add(rows, "Protocol", DeviceInfo.Protocol);
                }
                Add(rows, "SensorSerialNum", Report.SensorSerialNumber);
                Add(rows, "CPUniqueID", Report.CPHartUniqueID);
                Add(rows, "RunCounter", Report.RunNumber.HasValue ? Report.RunNumber.Value.ToString(CultureInfo.InvariantCulture) : null);
                Add(rows, "DateTime", Report.DateTime.HasValue ? Report.DateTime.Value.ToString(CultureInfo.CurrentCulture) : null);
                Add(rows, "MVResult", ResultText);
                Add(rows, "NextScheduledTest", Report.NextScheduledTime.HasValue ? Report.NextScheduledTime.Value.ToString(CultureInfo.CurrentCulture) : null);
                // Stored data follows in ID order. The raw names serve as labels without
                // translation, and the values are not trimmed.
                foreach (MVData data in Data.OrderBy(d => d.ID))
                {
                    rows.Add(new KeyValuePair<string, string>(data.Name, data.Value ?? string.Empty));
                }
                return rows;
            }
        }

        /// <summary>
        /// The stored run of an AMS tag at a run time (exact match, MeterVerificationContext.GetReport)
        /// written as CSV: the scheduler's "Export to CSV" (SaveReport.ExportSMVDataToCSVFile).
        /// </summary>
        public static void WriteCsv(string filePath, DateTime runTime, string amsTag,
            MeterVerificationContext meterVerificationContext, IResourceProvider resourceProvider)
        {
            MVReport report = meterVerificationContext.GetReport(runTime, amsTag);
            new MVReportDocument(meterVerificationContext, report, resourceProvider).WriteCsv(filePath);
        }

        public void WriteCsv(string filePath)
        {
            StringBuilder text = new StringBuilder();
            // The first line is the title alone as one quoted field. Each row after it is label,
            // tab, value, CRLF.
            text.Append(Quote(Title)).Append("\r\n");
            foreach (KeyValuePair<string, string> row in Rows)
            {
                text.Append(Quote(row.Key)).Append('\t').Append(Quote(row.Value)).Append("\r\n");
            }
            // Encoding.Unicode writes UTF-16 little-endian with a byte order mark.
            File.WriteAllText(filePath, text.ToString(), Encoding.Unicode);
        }

        /// <summary>
        /// A4 pages: title, the rows as "label: value" lines, then the chart image (when the file
        /// exists) on a page of its own.
        /// </summary>
        public void WritePdf(string filePath, string chartImagePath)
        {
            // The resolver is registered before the first XFont is made, because PDFsharp resolves
            // fonts through it.
            ReportFontResolver.Register();
            using (PdfDocument document = new PdfDocument())
            {
                document.Info.Title = Title;
                XFont titleFont = new XFont(ReportFontResolver.FamilyName, 14, XFontStyleEx.Bold);
                XFont labelFont = new XFont(ReportFontResolver.FamilyName, 9, XFontStyleEx.Bold);
                XFont valueFont = new XFont(ReportFontResolver.FamilyName, 9, XFontStyleEx.Regular);
                // These are PDF points (1/72 inch); an A4 page is about 595 × 842 points.
                const double margin = 40, lineHeight = 14, valueColumn = 240;

                PdfPage page = null;
                XGraphics graphics = null;
                double y = 0;
                // The previous page's graphics is disposed first, so only one XGraphics is open at
                // a time.
                Action newPage = () =>
                {
                    if (graphics != null)
                        graphics.Dispose();
                    page = document.AddPage();
                    page.Size = PdfSharp.PageSize.A4;
                    graphics = XGraphics.FromPdfPage(page);
                    y = margin;
                };

                newPage();
                graphics.DrawString(Title, titleFont, XBrushes.Black, new XPoint(margin, y + 14));
                // Rows start 34 points below the top margin: two line heights plus 6.
                y += 2 * lineHeight + 6;
                foreach (KeyValuePair<string, string> row in Rows)
                {
                    // A new page starts when the next row would cross the bottom margin. On A4 a
                    // row may start at y up to 788 (842 - 40 - 14).
                    if (y + lineHeight > page.Height.Point - margin)
                        newPage();
                    graphics.DrawString(row.Key, labelFont, XBrushes.Black, new XPoint(margin, y + 10));
                    graphics.DrawString(row.Value ?? string.Empty, valueFont, XBrushes.Black, new XPoint(valueColumn, y + 10));
                    y += lineHeight;
                }

                if (!string.IsNullOrEmpty(chartImagePath) && File.Exists(chartImagePath))
                {
                    // The chart always starts a page of its own, even when the last page has room.
                    newPage();
                    using (XImage image = XImage.FromFile(chartImagePath))
                    {
                        double width = page.Width.Point - 2 * margin;
                        // The image keeps its aspect ratio across the 515-point width, so a 674 ×
                        // 600 chart becomes about 458 points high. The Math.Max keeps a zero-width
                        // image from dividing by zero.
                        double height = width * image.PixelHeight / Math.Max(1, image.PixelWidth);
                        graphics.DrawImage(image, margin, margin, width, height);
                    }
                }
                // The last page's graphics is disposed before saving.
                graphics.Dispose();
                document.Save(filePath);
            }
        }

        private void Add(List<KeyValuePair<string, string>> rows, string key, string value)
        {
            rows.Add(new KeyValuePair<string, string>(Label(key), value == null ? string.Empty : value.Trim()));
        }

        private string Label(string key)
        {
            string text = _ResourceProvider != null ? _ResourceProvider.GetString(key) : null;
            // An empty or missing text falls back to the key, so a label is never blank.
            return string.IsNullOrEmpty(text) ? key : text;
        }

        private static string Quote(string value)
        {
            // Embedded quotes are doubled, so ab"c becomes "ab""c", and null becomes "".
            return "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// PDFsharp's font source: Arial from the Windows fonts folder, else DejaVu Sans (Linux).
        /// </summary>
        private class ReportFontResolver : IFontResolver
        {
            public const string FamilyName = "Arial";
            private static readonly object _Lock = new object();

            public static void Register()
            {
                lock (_Lock)
                {
                    // FontResolver is process-wide and set only once. A resolver already set
                    // elsewhere is kept and then serves these fonts.
                    if (GlobalFontSettings.FontResolver == null)
                        GlobalFontSettings.FontResolver = new ReportFontResolver();
                }
            }

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                // Every family maps to one of two faces, "bold" or "regular"; italic is ignored.
                return new FontResolverInfo(isBold ? "bold" : "regular");
            }

            public byte[] GetFont(string faceName)
            {
                bool bold = faceName == "bold";
                string windowsFonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
                // The paths are tried in order: the Fonts special folder, then Fonts under the
                // Windows folder, then the DejaVu path.
                string[] candidates =
                {
                    Path.Combine(windowsFonts, bold ? "arialbd.ttf" : "arial.ttf"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Fonts", bold ? "arialbd.ttf" : "arial.ttf"),
                    bold ? "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf" : "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"
                };
                foreach (string candidate in candidates)
                {
                    if (!string.IsNullOrEmpty(candidate) && File.Exists(candidate))
                        return File.ReadAllBytes(candidate);
                }
                // This reaches the caller of WritePdf, and no PDF is written.
                throw new FileNotFoundException("No font for the PDF report (Arial or DejaVu Sans).");
            }
        }
    }
}
