/*
 * Computes the width left for a text block by subtracting fixed column widths and padding from a
 * container width, clamped at zero. Small changes are damped, so the result only moves when it
 * shifts by more than five units.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ValleVia.Converters
{
    public class GPATextBlockAvailableWidthConverter : IMultiValueConverter
    {
        /// <summary>
        /// Static, so the last result is shared by every instance and every binding that uses this
        /// converter.
        /// </summary>
        private static double _lastAvail;

        // values: [0]=container actual width, [1..n]=fixed columns widths (images, toggles), parameter = extra padding (double)
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double containerWidth = GetDouble(values, 0);
            double fixedWidths = 0;
            // Only values at indices 1 to 4 are summed; any further values are ignored.
            for (int i = 1; i <= 4 && i < values.Length; i++)
                fixedWidths += GetDouble(values, i);

            // Only a string parameter, parsed with the current culture, replaces the default
            // padding of 150; a double parameter is not read.
            double extraPadding = 150;
            if (parameter is string s && double.TryParse(s, out double p))
                extraPadding = p;

            double avail = containerWidth - fixedWidths - extraPadding;
            if (avail < 0) avail = 0;

            // Example: container 800, fixed widths 100 and 50 and default padding give 500; a
            // later 503 returns the stored 500, while 510 is stored and returned.
            if (Math.Abs(avail - _lastAvail) > 5)
            {
                _lastAvail = avail;
            }
            else
            {
                avail = _lastAvail;
            }
            return avail;
        }

        private double GetDouble(object[] values, int index)
        {
            if (index >= values.Length) return 0;
            var v = values[index];
            if (v == null) return 0;
            if (v is double d) return d;
            if (v is IConvertible c)
            {
                // Values that cannot be converted, such as a non-numeric string, count as zero.
                try { return System.Convert.ToDouble(c); } catch { return 0; }
            }
            return 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
