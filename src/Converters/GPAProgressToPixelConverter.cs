/*
 * Turns a percentage progress and a container width into a pixel width, 40 pixels shorter than the
 * plain proportion and never negative.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ValleVia.Converters
{
    public class GPAProgressToPixelConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2)
                return 0;

            if (values[0] is not double progress)
                return 0;
            // A missing or non-positive width ends the conversion at zero.
            double parentWidth = values[1] is double w && w > 0 ? w : 0;

            if (parentWidth <= 0)
                return 0;

            // Width 400 at 50% gives 200 - 40 = 160; at 5% it gives 20 - 40 = -20, which Math.Max
            // clamps to 0.
            double targetWidth = parentWidth * progress / 100 - 40;
            return Math.Max(0, targetWidth);

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
