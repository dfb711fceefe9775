using System.Globalization;

namespace ValleVia.Helpers
{
    /// <summary>
    /// Small conversions shared by the whole program.
    /// </summary>
    public static class GPAHelper
    {
        /// <summary>
        /// The form in which settings files keep a bool; read back by StringToBool.
        /// </summary>
        public static string BoolToString(bool value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        /// Parses an enum member by name (or number); an empty or unknown value gives defaultOption.
        /// </summary>
        public static T ToEnum<T>(this string? value, T defaultOption, bool ignoreCase = true) where T : struct, Enum
        {
            return !string.IsNullOrWhiteSpace(value) && Enum.TryParse(value.Trim(), ignoreCase, out T result) ? result : defaultOption;
        }

        /// <summary>
        /// A number with thousands separators, e.g. 15000 becomes "15,000"; a value that is not a
        /// number comes back as its text.
        /// </summary>
        public static string FormatCommaNumbers(object? value)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var number)
                ? number.ToString("#,##0.##", CultureInfo.InvariantCulture)
                : text ?? string.Empty;
        }
    }
}
