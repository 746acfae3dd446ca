/*
 * Wraps children into rows from left to right, starting a new row when the next child would pass
 * the width. Measuring and laying out share Arrange, which walks the visible children once and
 * either only totals the row heights or also places each child, so the two passes use the same
 * wrapping rule. Changing Spacing invalidates the layout.
 */
using System;
using Xamarin.Forms;

namespace IxriLia.App.Controls
{
    /// <summary>
    /// Lays its children out left to right, wrapping to a new row when the width is used up;
    /// Spacing separates both columns and rows.
    /// </summary>
    public class FlowLayout : Layout<View>
    {
        public static readonly BindableProperty SpacingProperty =
            BindableProperty.Create(nameof(Spacing), typeof(double), typeof(FlowLayout), 0.0,
                propertyChanged: (b, o, n) => ((FlowLayout)b).InvalidateLayout());

        public double Spacing
        {
            get { return (double)GetValue(SpacingProperty); }
            set { SetValue(SpacingProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var height = Arrange(widthConstraint, false);
            // An unbounded width is reported as 0 wide, and the height is then a single row
            // because no child can pass an infinite width.
            return new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 0 : widthConstraint, height));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(width, true, x, y);
        }

        private double Arrange(double width, bool place, double left = 0, double top = 0)
        {
            double x = 0, y = 0, rowHeight = 0;
            foreach (var child in Children)
            {
                if (!child.IsVisible) continue;
                var size = child.Measure(width, double.PositiveInfinity).Request;
                // The x > 0 test keeps a child wider than the whole width on the current row
                // instead of leaving an empty row before it. With width 100, Spacing 10 and three
                // children 40 wide, x goes 0, 50, 100, and the third child wraps because 100 + 40
                // > 100.
                if (x > 0 && x + size.Width > width)
                {
                    x = 0;
                    y += rowHeight + Spacing;
                    rowHeight = 0;
                }
                if (place) LayoutChildIntoBoundingRegion(child, new Rectangle(left + x, top + y, size.Width, size.Height));
                x += size.Width + Spacing;
                rowHeight = Math.Max(rowHeight, size.Height);
            }
            return y + rowHeight;
        }
    }
}
