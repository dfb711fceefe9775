/*
 * Lays out visible children in left-to-right rows and centers each row. Every child gets the same
 * cell width, equal to the widest child's natural width. MeasureOverride computes that width into
 * a field, and ArrangeOverride and CenterLine rely on it, so Measure must run before Arrange, as
 * WPF does.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Helpers;

// WrapPanel that keeps complete child items away from horizontal overflow.
// Centers each arranged row without stretching card controls.
// Uses a uniform cell width so leftover panel width does not split between cards.
public class GPACenteredWrapPanelHelper : WrapPanel
{
    /// <summary>
    /// Written only by MeasureOverride and read through GetItemWidth during arrange.
    /// </summary>
    private double _uniformItemWidth;

    protected override Size MeasureOverride(Size constraint)
    {
        _uniformItemWidth = 0;

        double panelWidth = double.IsInfinity(constraint.Width) ? double.PositiveInfinity : constraint.Width;

        foreach (UIElement element in InternalChildren)
        {
            if (element.Visibility == Visibility.Collapsed) continue;

            // Measuring with unlimited width makes each child report its natural width. The widest
            // one sets the cell, e.g. widths 120, 150 and 90 give a 150 cell for all three.
            element.Measure(new Size(double.PositiveInfinity, constraint.Height));
            _uniformItemWidth = Math.Max(_uniformItemWidth, element.DesiredSize.Width);
        }

        double lineWidth = 0;
        double lineHeight = 0;
        double totalHeight = 0;
        double desiredWidth = 0;

        foreach (UIElement element in InternalChildren)
        {
            if (element.Visibility == Visibility.Collapsed) continue;

            double itemWidth = _uniformItemWidth;
            double itemHeight = element.DesiredSize.Height;

            // lineWidth > 0 keeps at least one item on each row, even when a cell is wider than
            // the panel. With a 150 cell and a 400 panel, two items fit (300) and the third wraps.
            if (!double.IsInfinity(panelWidth) && lineWidth > 0 && (lineWidth + itemWidth) > panelWidth)
            {
                desiredWidth = Math.Max(desiredWidth, lineWidth);
                totalHeight += lineHeight;
                lineWidth = 0;
                lineHeight = 0;
            }

            lineWidth += itemWidth;
            lineHeight = Math.Max(lineHeight, itemHeight);
        }

        desiredWidth = Math.Max(desiredWidth, lineWidth);
        totalHeight += lineHeight;

        return new Size(desiredWidth, totalHeight);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        double lineWidth = 0;
        double lineHeight = 0;
        double lineTop = 0;

        var children = InternalChildren;
        int lineStart = 0;

        for (int i = 0; i < children.Count; i++)
        {
            UIElement element = children[i];

            if (element.Visibility == Visibility.Collapsed) continue;

            // Clamped to the panel width. A 150 cell in a 100-wide panel is arranged 100 wide, one
            // per row.
            double itemWidth = GetItemWidth(finalSize.Width);
            double itemHeight = element.DesiredSize.Height;

            if (lineWidth > 0 && (lineWidth + itemWidth) > finalSize.Width)
            {
                CenterLine(children, lineStart, i, finalSize.Width, lineWidth, lineTop, lineHeight);
                lineTop += lineHeight;
                lineWidth = 0;
                lineHeight = 0;
                lineStart = i;
            }

            lineWidth += itemWidth;
            lineHeight = Math.Max(lineHeight, itemHeight);
        }

        if (lineStart < children.Count)
        {
            // Center every line, including the final partial line.
            CenterLine(children, lineStart, children.Count, finalSize.Width, lineWidth, lineTop, lineHeight);
        }

        return finalSize;
    }

    // Repositions one row so the row sits horizontally centered in the panel.
    private void CenterLine(
        UIElementCollection children,
        int start,
        int end,
        double panelWidth,
        double lineWidth,
        double y,
        double lineHeight)
    {
        double rowWidth = lineWidth;
        // With a 400 panel and a 300 row, x starts at 50. Max keeps the offset from going negative
        // when the row is wider than the panel.
        double x = Math.Max(0, (panelWidth - rowWidth) / 2);

        for (int j = start; j < end; j++)
        {
            UIElement element = children[j];

            // Collapsed children get no arrange call and take no space in the row.
            if (element.Visibility == Visibility.Collapsed) continue;

            double itemWidth = GetItemWidth(panelWidth);
            double itemHeight = element.DesiredSize.Height;

            element.Arrange(new Rect(x, y, itemWidth, itemHeight));
            x += itemWidth;
        }
    }

    // Keeps the width used by Measure, Arrange, and row-width calculations the same.
    private double GetItemWidth(double panelWidth)
    {
        if (_uniformItemWidth <= 0) return 0;

        if (!double.IsInfinity(panelWidth) && panelWidth > 0)
        {
            return Math.Min(_uniformItemWidth, panelWidth);
        }

        return _uniformItemWidth;
    }
}
