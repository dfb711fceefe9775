/*
 * Flips the sign of double values in both binding directions, for example 2.5 to -2.5 and back;
 * any other value, including null or a boxed int, passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ValleVia.Views.General;


public class NegatingConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is double number)
        {
            return -number;
        }
        else
        {
            return value;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is double number) {
            return -number;
        } else {
            return value;
        }
    }
}
