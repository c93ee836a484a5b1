// Stand-in for NChart3D's series, series settings, points and the series data source (not
// served): a series holds its data source and the points it gave on the chart's UpdateData.
using Android.Graphics;

namespace NChart3D_Android
{
    public interface INChartSeriesDataSource
    {
        Bitmap Image(NChartSeries series);
        string Name(NChartSeries series);
        NChartPoint[] Points(NChartSeries series);
        NChartPoint[] ExtraPoints(NChartSeries series);
    }

    public abstract class NChartSeries : Java.Lang.Object
    {
        public NChart Chart { get; internal set; }
        public INChartSeriesDataSource DataSource { get; set; }
        public NChartBrush Brush { get; set; }
        public string Name { get; internal set; }
        public NChartPoint[] Points { get; internal set; } = new NChartPoint[0];
    }

    public class NChartColumnSeries : NChartSeries
    {
    }

    public class NChartPieSeries : NChartSeries
    {
    }

    public class NChartFunnelSeries : NChartSeries
    {
        public float TopRadius { get; set; }
        public float BottomRadius { get; set; }
    }

    public abstract class NChartSeriesSettings : Java.Lang.Object
    {
    }

    public enum NChartColumnAnimationType
    {
        OneByOne
    }

    public class NChartColumnSeriesSettings : NChartSeriesSettings
    {
        public NChartColumnAnimationType AnimationType { get; set; }
    }

    public class NChartPieSeriesSettings : NChartSeriesSettings
    {
        public float HoleRatio { get; set; }
    }

    public class NChartFunnelSeriesSettings : NChartSeriesSettings
    {
    }

    public class NChartPoint : Java.Lang.Object
    {
        public NChartPoint(NChartPointState state, NChartSeries series)
        {
            State = state;
            Series = series;
        }

        public NChartPointState State { get; private set; }
        public NChartSeries Series { get; private set; }
        public NChartTooltip Tooltip { get; set; }
    }

    public class NChartPointState : Java.Lang.Object
    {
        double x, y, z, value;
        int circle = -1;

        public NChartMarker Marker { get; set; }

        public static NChartPointState PointStateWithXYZ(double x, double y, double z)
        {
            return new NChartPointState { x = x, y = y, z = z };
        }

        public static NChartPointState PointStateWithCircleValue(int circle, double value)
        {
            return new NChartPointState { circle = circle, value = value };
        }

        /// <summary>
        /// Internal, so only code in this assembly can call it. A circle of -1, the default, marks
        /// a state made by PointStateWithXYZ. A state from PointStateWithCircleValue with a
        /// negative circle is therefore written as its x, y and z, which are all zero.
        /// </summary>
        internal string Describe()
        {
            if (circle >= 0)
                return "(circle " + circle + ", value " + Format.Number(value) + ")";
            return "(" + Format.Number(x) + ", " + Format.Number(y) + ", " + Format.Number(z) + ")";
        }
    }
}
