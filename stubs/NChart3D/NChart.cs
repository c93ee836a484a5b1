// Stand-in for NChart3D's NChartView and NChart (not served): the chart keeps its series, asks
// their data sources for points on UpdateData, lists them as text and reports a point tap to its
// delegate. Nothing is drawn.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Android.Content;
using Android.Views;

namespace NChart3D_Android
{
    public class NChartView : View
    {
        public NChartView(Context context)
            : base(context)
        {
            Chart = new NChart();
        }

        public NChart Chart { get; private set; }
    }

    public class NChart : Java.Lang.Object
    {
        readonly List<NChartSeries> series = new List<NChartSeries>();
        readonly List<NChartSeriesSettings> seriesSettings = new List<NChartSeriesSettings>();

        public string LicenseKey { get; set; }
        public INChartDelegate Delegate { get; set; }
        public bool ShouldAntialias { get; set; }
        public bool DrawIn3D { get; set; }
        public NChartCartesianSystem CartesianSystem { get; } = new NChartCartesianSystem();
        public NChartLegend Legend { get; } = new NChartLegend();
        public NChartSizeAxis SizeAxis { get; } = new NChartSizeAxis();

        public void AddSeries(NChartSeries s)
        {
            s.Chart = this;
            series.Add(s);
        }

        public void AddSeriesSettings(NChartSeriesSettings settings)
        {
            seriesSettings.Add(settings);
        }

        public void RemoveAllSeries()
        {
            series.Clear();
        }

        /// <summary>
        /// Asks each series' data source for its name and points.
        /// </summary>
        public void UpdateData()
        {
            foreach (var s in series)
            {
                s.Name = s.DataSource?.Name(s);
                s.Points = s.DataSource?.Points(s) ?? new NChartPoint[0];
            }
        }

        /// <summary>
        /// One line per series: its name and each point's values, with the tooltip of a point whose
        /// tooltip is visible.
        /// </summary>
        public IList<string> Describe()
        {
            var lines = new List<string>();
            for (int i = 0; i < series.Count; i++)
            {
                var text = new StringBuilder();
                text.Append(i).Append(' ').Append(series[i].GetType().Name).Append(" \"").Append(series[i].Name).Append("\":");
                foreach (var point in series[i].Points)
                {
                    text.Append(' ').Append(point.State.Describe());
                    if (point.Tooltip != null && point.Tooltip.Visible)
                        text.Append(" tooltip \"").Append(point.Tooltip.Text).Append('"');
                }
                lines.Add(text.ToString());
            }
            return lines;
        }

        /// <summary>
        /// A tap on the point'th point of the given series, as the chart reports it to its delegate.
        /// </summary>
        public void SelectPoint(int seriesIndex, int pointIndex)
        {
            Delegate?.PointSelected(this, series[seriesIndex].Points[pointIndex]);
        }
    }

    public interface INChartDelegate
    {
        void DidEndAnimating(NChart chart, Java.Lang.Object @object, NChartAnimationType animation);
        void PointSelected(NChart chart, NChartPoint point);
        void TimeIndexChanged(NChart chart, double timeIndex);
    }

    public enum NChartAnimationType
    {
    }

    static class Format
    {
        public static string Number(double value) => value.ToString(CultureInfo.InvariantCulture);
    }
}
