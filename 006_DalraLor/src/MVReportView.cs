using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using DPI.Localization;
using Gigasoft.ProEssentials;
using MVSnapOnApp.UI;
using SOLRELIO.Common;

namespace DalraLor
{
    /// <summary>
    /// Shows a verification report: title, result, the report's rows and the tube-stiffness chart of
    /// the device's runs (Pego in a WindowsFormsHost, drawn by MVGraphSetting, which also saves the
    /// chart image the PDF takes). Used by MVReportControl (wizard) and MVReportWindow (scheduler).
    /// </summary>
    internal class MVReportView : DockPanel
    {
        private readonly TextBlock _Title = new TextBlock { FontWeight = FontWeights.Bold, FontSize = 16, Margin = new Thickness(5) };
        private readonly TextBlock _Result = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(5) };
        private readonly Grid _Rows = new Grid { Margin = new Thickness(5) };
        /// <summary>
        /// The host and the Pego share 674 × 600. That is also the size of the saved chart image,
        /// since SaveChartImage takes the Pego's size.
        /// </summary>
        private readonly WindowsFormsHost _GraphHost = new WindowsFormsHost { Width = 674, Height = 600, HorizontalAlignment = HorizontalAlignment.Left };
        private Pego _Graph;

        public MVReportView()
        {
            LastChildFill = true;
            StackPanel header = new StackPanel();
            header.Children.Add(_Title);
            header.Children.Add(_Result);
            SetDock(header, Dock.Top);
            Children.Add(header);

            _Rows.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _Rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            StackPanel body = new StackPanel();
            body.Children.Add(_Rows);
            body.Children.Add(_GraphHost);
            Children.Add(new ScrollViewer { Content = body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        }

        /// <summary>
        /// Fills the view from <paramref name="document"/>; the chart shows <paramref name="runs"/>,
        /// with confidence intervals when <paramref name="online"/>.
        /// </summary>
        public void Show(MVReportDocument document, MeterVerificationContext meterVerificationContext, List<MVReport> runs,
            bool online, IResourceProvider resourceProvider, FDADeviceConfiguration fdaDeviceConfiguration)
        {
            _Title.Text = document.Title;
            _Result.Text = document.ResultText;
            // Both collections are cleared, so a repeated Show replaces the rows instead of
            // stacking them.
            _Rows.Children.Clear();
            _Rows.RowDefinitions.Clear();
            foreach (KeyValuePair<string, string> row in document.Rows)
            {
                _Rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                TextBlock label = new TextBlock { Text = row.Key, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 1, 10, 1) };
                TextBlock value = new TextBlock { Text = row.Value, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 1, 0, 1) };
                // The row just added is the last definition.
                Grid.SetRow(label, _Rows.RowDefinitions.Count - 1);
                Grid.SetRow(value, _Rows.RowDefinitions.Count - 1);
                Grid.SetColumn(value, 1);
                _Rows.Children.Add(label);
                _Rows.Children.Add(value);
            }

            // The previous chart is disposed before a new Pego replaces it.
            CloseGraph();
            _Graph = new Pego { Width = 674, Height = 600 };
            _GraphHost.Child = _Graph;
            // true means every Show overwrites the chart image the PDF takes. A missing
            // ReportFormat counts as 0.
            MVGraphSetting graphSetting = new MVGraphSetting(_Graph, resourceProvider, fdaDeviceConfiguration, meterVerificationContext,
                document.Report.ReportFormat ?? 0, true);
            if (online)
                graphSetting.OnlineSupport(runs);
            else
                graphSetting.OfflineDevice(runs);
        }

        public void CloseGraph()
        {
            // The chart is detached from the host before disposal, so the host does not keep a
            // disposed control.
            _GraphHost.Child = null;
            if (_Graph != null)
            {
                _Graph.Dispose();
                _Graph = null;
            }
        }
    }
}
