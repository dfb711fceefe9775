using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ValleVia.Converters
{
    /// <summary>
    /// Converter for nullable decimal values with comma formatting
    /// </summary>
    public class GPANullableDecimalCommaConverter : IMultiValueConverter
    {
        /// <summary>
        /// Convert nullable decimal to comma-separated string
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0) return string.Empty;
            var val = values[0];
            // UnsetValue arrives while a source binding has not resolved yet, and it is shown as
            // blank rather than as its type name.
            if (val == null || val == System.Windows.DependencyProperty.UnsetValue) return string.Empty;
            if (val is decimal dec)
                return dec.ToString("N0", culture);
            // Strings and other numeric types are parsed with the culture's rules and reformatted.
            // "1234.6" under invariant culture becomes "1,235", since N0 rounds the fraction away.
            if (decimal.TryParse(val.ToString(), System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands, culture, out dec))
            {
                return dec.ToString("N0", culture);
            }
            // Unparseable input is shown unchanged so the user can still see what was typed.
            return val.ToString() ?? string.Empty;
        }
        /// <summary>
        /// Convert comma-separated string back to nullable decimal
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Every target starts as DoNothing so that only the first bound source is ever
            // written.
            var result = Enumerable.Repeat<object>(Binding.DoNothing, targetTypes.Length).ToArray();
            string s = value?.ToString();
            if (string.IsNullOrWhiteSpace(s))
            {
                result[0] = null; // null nếu trống
                return result;
            }
            // Xóa khoảng trắng và ký hiệu tiền tệ
            s = s.Replace(" ", string.Empty)
                 .Replace("VND", string.Empty, StringComparison.OrdinalIgnoreCase)
                 .Replace("VNĐ", string.Empty, StringComparison.OrdinalIgnoreCase)
                 .Replace("₫", string.Empty);
            if (decimal.TryParse(s, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands, culture, out decimal dec))
            {
                result[0] = dec; // decimal
                return result;
            }
            // Invalid text leaves the source unchanged instead of clearing it.
            result[0] = Binding.DoNothing; // giữ nguyên giá trị cũ nếu không hợp lệ
            return result;
        }
    }
}
