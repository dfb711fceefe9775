/*
 * Combines two boolean binding values into a Visibility using the mode named by the converter
 * parameter: AND, OR, XOR, ONLYFIRST or ONLYSECOND. The mode is matched case-insensitively and
 * defaults to AND when no parameter is given. Any unknown mode collapses the element.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ValleVia.Converters
{
    public class GPATwoBoolToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool left = ParseBool(values, 0);
            bool right = ParseBool(values, 1);
            string mode = parameter?.ToString()?.ToUpperInvariant() ?? "AND";

            return mode switch
            {
                "AND" => (left && right) ? Visibility.Visible : Visibility.Collapsed,
                "OR" => (left || right) ? Visibility.Visible : Visibility.Collapsed,
                "XOR" => (left ^ right) ? Visibility.Visible : Visibility.Collapsed,
                // 'ONLYFIRST' requires left true and right false
                "ONLYFIRST" => (left && !right) ? Visibility.Visible : Visibility.Collapsed,
                "ONLYSECOND" => (!left && right) ? Visibility.Visible : Visibility.Collapsed,
                _ => Visibility.Collapsed
            };
        }

        /// <summary>
        /// A missing, null or unrecognized value counts as false; strings are accepted when
        /// bool.TryParse reads them, such as "true" or "False".
        /// </summary>
        private bool ParseBool(object[] values, int index)
        {
            if (values.Length > index && values[index] != null)
            {
                if (values[index] is bool b) return b;
                if (values[index] is string s && bool.TryParse(s, out bool parsed)) return parsed;
            }
            return false;
        }

        /// <summary>
        /// Only one-way binding is supported; converting back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
