using System;
using Xamarin.Forms;

namespace MobileClient.Controls
{
    /// <summary>
    /// Places its children left to right and starts a new row when the next child would not fit.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(Arrange(widthConstraint, null));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(width, new Point(x, y));
        }

        /// <summary>
        /// Returns the size the rows take within the width; given an origin, it also lays each
        /// child out there.
        /// </summary>
        Size Arrange(double width, Point? origin)
        {
            double rowX = 0, rowY = 0, rowHeight = 0, totalWidth = 0;
            foreach (var child in Children)
            {
                if (!child.IsVisible)
                    continue;

                var size = child.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;
                if (rowX > 0 && rowX + size.Width > width)
                {
                    rowY += rowHeight;
                    rowX = 0;
                    rowHeight = 0;
                }

                if (origin.HasValue)
                    LayoutChildIntoBoundingRegion(child, new Rectangle(origin.Value.X + rowX, origin.Value.Y + rowY, size.Width, size.Height));

                rowX += size.Width;
                rowHeight = Math.Max(rowHeight, size.Height);
                totalWidth = Math.Max(totalWidth, rowX);
            }

            return new Size(totalWidth, rowY + rowHeight);
        }
    }
}
