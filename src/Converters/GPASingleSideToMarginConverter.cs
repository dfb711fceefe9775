/*
 * Builds a Thickness from one double, setting only the side named by the converter parameter, and
 * reads that side back when converting in reverse. The parameter is lower-cased first, so "Left"
 * and "left" both match KEY_LEFT. An unknown side gives a zero Thickness one way and 0.0 the
 * other.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ValleVia.Converters
{
    public class GPASingleSideToMarginConverter : IValueConverter
    {
        public const string KEY_LEFT = "left";
        public const string KEY_TOP = "top";
        public const string KEY_RIGHT = "right";
        public const string KEY_BOTTOM = "bottom";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val = 0;
            // Values that are not doubles, including ints, become 0, which still yields a zero
            // margin.
            if (value is double d) val = d;

            string? side = parameter?.ToString()?.ToLower() ?? string.Empty;

            // For example, 12 with "top" gives Thickness(0, 12, 0, 0).
            return side switch
            {
                KEY_LEFT => new Thickness(val, 0, 0, 0), // dài sang trái
                KEY_TOP => new Thickness(0, val, 0, 0),
                KEY_RIGHT => new Thickness(0, 0, val, 0),
                KEY_BOTTOM => new Thickness(0, 0, 0, val),  // dài xuống dưới
                _ => new Thickness(0)
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything other than a Thickness converts back to 0.0 whatever the side.
            if (value is not Thickness th) return 0.0;

            // With no parameter, side stays null and falls to the default 0.0.
            string? side = parameter?.ToString()?.ToLower();
            return side switch
            {
                KEY_LEFT => th.Left,
                KEY_TOP => th.Top,
                KEY_RIGHT => th.Right,
                KEY_BOTTOM => th.Bottom,
                _ => 0.0
            };
        }
    }
}
