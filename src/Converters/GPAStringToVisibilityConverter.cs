using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ValleVia.Converters
{
    /// <summary>
    /// Shows an element when the value is a non-empty text; the parameter "Inverse" shows it when
    /// the text is empty instead.
    /// </summary>
    public class GPAStringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool hasText = !string.IsNullOrEmpty(value?.ToString());
            bool inverse = string.Equals(parameter?.ToString(), "Inverse", StringComparison.OrdinalIgnoreCase);
            return hasText != inverse ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
