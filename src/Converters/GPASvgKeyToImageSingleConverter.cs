/*
 * Recolors a DrawingImage resource for a single-value binding. The bound string is the resource
 * key, and a Brush passed as the converter parameter becomes the brush of every direct
 * GeometryDrawing child of the cloned root group. Non-string or blank keys, unknown keys and
 * non-group images give null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ValleVia.Converters
{
    class GPASvgKeyToImageSingleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not string svgKey || string.IsNullOrWhiteSpace(svgKey))
                return null;

            if (Application.Current.TryFindResource(svgKey) is not DrawingImage resolved
                || resolved.Drawing is not DrawingGroup originalGroup)
                return null;

            var group = originalGroup.Clone();

            // Any other parameter, including a color string, leaves the icon's own colors.
            if (parameter is Brush defaultColorBrush)
            {
                foreach (Drawing child in group.Children)
                {
                    if (child is GeometryDrawing gd)
                        gd.Brush = defaultColorBrush;
                }
            }

            return new DrawingImage(group);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
