/*
 * Decides whether a monthly or yearly plan card is visible from two bound flags and a card-type
 * parameter. The on-demand flag hides every card; otherwise a "MONTH" card shows only when the
 * monthly flag is true, and a "YEAR" card only when it is false.
 */
using ValleVia.Extensions;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ValleVia.Converters
{
    public class GPAPlanCardVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2) return Visibility.Collapsed;

            // Non-bool inputs, such as an unset binding, count as false.
            bool isMonthly = values[0] is bool m && m;
            bool isOnDemand = values[1] is bool o && o;
            // No parameter means "MONTH"; upper-casing lets "year" match too.
            var cardType = parameter?.ToString()?.ToUpperInvariant() ?? "MONTH";

            if (isOnDemand) return Visibility.Collapsed; // Ẩn tất cả nếu là On Demand

            return cardType switch
            {
                "MONTH" => isMonthly ? Visibility.Visible : Visibility.Collapsed,
                "YEAR" => isMonthly ? Visibility.Collapsed : Visibility.Visible,
                _ => Visibility.Collapsed
            };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

}
