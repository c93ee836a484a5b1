// Stand-in for NChart3D's axes, planes, legend, brushes, markers and tooltip (not served): they
// keep what they are given.
using Android.Graphics;

namespace NChart3D_Android
{
    public class NChartCartesianSystem : Java.Lang.Object
    {
        public float BorderThickness { get; set; }
        public bool BorderVisible { get; set; } = true;
        public NChartAxis XAxis { get; } = new NChartAxis();
        public NChartAxis YAxis { get; } = new NChartAxis();
        public NChartAxis ZAxis { get; } = new NChartAxis();
        public NChartPlane XZPlane { get; } = new NChartPlane();
        public NChartPlane YZPlane { get; } = new NChartPlane();
    }

    public class NChartAxis : Java.Lang.Object
    {
        public float MaxLabelLength { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class NChartPlane : Java.Lang.Object
    {
        public bool Visible { get; set; } = true;
    }

    public class NChartLegend : Java.Lang.Object
    {
        public bool Visible { get; set; } = true;
    }

    public class NChartSizeAxis : Java.Lang.Object
    {
        public INChartSizeAxisDataSource DataSource { get; set; }
    }

    public interface INChartSizeAxisDataSource
    {
        float MaxSize(NChartSizeAxis sizeAxis);
        Java.Lang.Number MaxValue(NChartSizeAxis sizeAxis);
        float MinSize(NChartSizeAxis sizeAxis);
        Java.Lang.Number MinValue(NChartSizeAxis sizeAxis);
    }

    public abstract class NChartBrush : Java.Lang.Object
    {
        public float Opacity { get; set; } = 1;
    }

    public class NChartSolidColorBrush : NChartBrush
    {
        public NChartSolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; private set; }
    }

    public class NChartMargin : Java.Lang.Object
    {
        public NChartMargin(float left, float right, float top, float bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public float Left { get; private set; }
        public float Right { get; private set; }
        public float Top { get; private set; }
        public float Bottom { get; private set; }
    }

    public class NChartTooltip : Java.Lang.Object
    {
        public string Text { get; set; }
        public NChartBrush Background { get; set; }
        public NChartMargin Padding { get; set; }
        public int BorderColor { get; set; }
        public float BorderThickness { get; set; }
        public bool Visible { get; set; }

        /// <summary>
        /// The duration is ignored and Visible changes at once, whereas NChart3D animates the
        /// tooltip's showing or hiding over the given duration.
        /// </summary>
        public void SetVisibleAnimated(bool visible, float duration)
        {
            Visible = visible;
        }
    }

    /// <summary>
    /// Only these two shapes are declared; NChart3D's marker shape enumeration has more.
    /// </summary>
    public enum NChartMarkerShape
    {
        Circle,
        Sphere
    }

    public class NChartMarker : Java.Lang.Object
    {
        public NChartBrush Brush { get; set; }
        public NChartMarkerShape Shape { get; set; }
    }
}
