/*
 * A StackPanel that leaves a Spacing gap between children along its orientation. Measure adds up
 * the children's desired sizes plus the gaps and drops the last gap. Arrange places each child at
 * a running offset built the same way from those sizes. Collapsed children, and children with zero
 * size along the stacking axis, get no gap. The other axis fills the space it is given when that
 * size is finite.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenraNix.Controls;

public class CustomStackPanel : StackPanel
{
    /// <summary>
    /// Not registered as affecting measure, so OnPropertyChanged triggers the new layout by hand.
    /// </summary>
    public static readonly DependencyProperty SpacingProperty = DependencyProperty.Register(nameof(Spacing), typeof(double), typeof(CustomStackPanel), new PropertyMetadata(0d));

    public double Spacing
    {
        get => (double) GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (e.Property.Name == nameof(Spacing))
            InvalidateMeasure();
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        double childVerticalPosition = 0;
        double maxChildWidth = 0; // Maximum child width
        double maxChildHeight = 0; // Maximum child height

        //https://stackoverflow.com/questions/8935956/how-to-make-stackpanel-aware-of-scrollviewer-size
        foreach (UIElement child in InternalChildren)
        {
            if (child.Visibility == Visibility.Collapsed)
                continue;

            // Each child is measured against the panel's full available size on both axes. A plain
            // StackPanel measures against infinity along the stacking axis, so here children are
            // limited to the space offered.
            child.Measure(availableSize);

            if (Orientation == Orientation.Vertical)
            {
                if (maxChildWidth < child.DesiredSize.Width) // get the maximum child width                
                    maxChildWidth = child.DesiredSize.Width;

                // A zero-height child still counts toward the widest width, but adds no height and
                // no gap.
                if (child.DesiredSize.Height <= 0)
                    continue;
                
                childVerticalPosition += child.DesiredSize.Height; // accumulate child vertical positions; it will be the panel's height.
            }
            else
            {
                if (maxChildHeight < child.DesiredSize.Height) // get the maximum child height                
                    maxChildHeight = child.DesiredSize.Height;

                if (child.DesiredSize.Width <= 0)
                    continue;
                
                childVerticalPosition += child.DesiredSize.Width; // accumulate child vertical positions; it will be the panel's width.
            }
            // A gap follows each counted child; the one after the last child is taken off below.
            childVerticalPosition += Spacing;
        }

        if (InternalChildren.Count > 0)
        {
            // Example: three children 20 high with Spacing 10 sum to 20+10+20+10+20+10 = 90, and
            // removing the trailing gap gives 80.
            if (childVerticalPosition >= Spacing)
                childVerticalPosition -= Spacing;
        }
        if (Orientation == Orientation.Vertical)
        {
            // The other axis takes the widest child when the offered width is infinite or not
            // positive, and otherwise fills the offered width.
            double width = availableSize.Width <= 0 || availableSize.Width == double.PositiveInfinity ? maxChildWidth : availableSize.Width;
            Size returnSize = new(width, childVerticalPosition);
            return returnSize;
        }
        else
        {
            double height = availableSize.Height <= 0 || availableSize.Height == double.PositiveInfinity ? maxChildHeight : availableSize.Height;
            Size returnSize = new(childVerticalPosition, height);
            return returnSize;
        }
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        double childVerticalPosition = 0;

        foreach (UIElement child in InternalChildren)
        {
            if (child.Visibility == Visibility.Collapsed)
                continue;

            if (Orientation == Orientation.Vertical)
            {
                // The arrange pass uses the desired sizes from measure and gives each child the
                // panel's full width, so it matches the offsets measure added up.
                child.Arrange(new Rect(0, childVerticalPosition, finalSize.Width, child.DesiredSize.Height));
                // A zero-height child is still arranged at the current offset, but adds no gap,
                // which keeps it in step with measure.
                if (child.DesiredSize.Height <= 0)
                    continue;

                childVerticalPosition += child.DesiredSize.Height;
            }
            else
            {
                child.Arrange(new Rect(childVerticalPosition, 0, child.DesiredSize.Width, finalSize.Height));
                if (child.DesiredSize.Width <= 0)
                    continue;

                childVerticalPosition += child.DesiredSize.Width;
            }
            childVerticalPosition += Spacing;
        }
        // The panel keeps the full final size, whatever the children's total extent.
        return finalSize;
    }
}
