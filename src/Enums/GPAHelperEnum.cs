namespace ValleVia.Enums
{
    /// <summary>
    /// Container for helper enumerations used by date formatting and sign-in options.
    /// </summary>
    public class GPAHelperEnum
    {
        /// <summary>
        /// Các loại dãn cách trong ngày tháng
        /// </summary>
        public enum DateTimeDelimiter
        {
            Dash,        // "-" (ví dụ: 10-10-2024)
            Slash,       // "/" (ví dụ: 10/10/2024)
            Dot,         // "." (ví dụ: 10.10.2024)
            Space,       // " " (ví dụ: 10 10 2024)
            None         // Không có dấu dãn cách (ví dụ: 10102024)
        }

        /// <summary>
        /// NONE is the default, meaning no Windows Hello method has been chosen.
        /// </summary>
        public enum WindowHelloMethod
        {
            NONE,
            FACE,
            PIN,
            FINGERPRINT
        }

        public enum IndustryType
        {
            OTHER,
            HEALTHCARE,
            EDUCATION
        }

        /// <summary>
        /// Comments beside each member give the format string each pattern represents; Custom
        /// stands for a format supplied by the caller.
        /// </summary>
        public enum DateTimePattern
        {
            // Định dạng ngày tháng
            DateOnly, // yyyy-MM-dd, dd-MM-yyyy, MM-dd-yyyy

            // Định dạng giờ
            TimeOnly, // HH:mm:ss, HH:mm, hh:mm:ss (12h)

            // Định dạng kết hợp
            DateTimeFull, // yyyy-MM-dd HH:mm:ss

            // Định dạng có mili giây
            DateTimeWithMs, // yyyy-MM-dd HH:mm:ss.ffffff (fixed 6-digit ms)
            IsoDateTime,    // yyyy-MM-dd HH:mm:ss (ISO format)
            IsoDateTimeWithMs,  // yyyy-MM-dd HH:mm:ss.fff (ISO format with 3-digit ms)
            /// <summary>
            /// Seven f characters give up to seven fractional digits, the full tick precision of
            /// DateTime.
            /// </summary>
            IsoDateTimeWithFlexibleMs,  // yyyy-MM-dd HH:mm:ss.fffffff (ISO format with flexible ms precision)
            /// <summary>
            /// K writes "Z" for UTC values, an offset such as "-05:00" for local ones, and nothing
            /// for unspecified kinds.
            /// </summary>
            IsoDateTimeWithOffset, // yyyy-MM-dd HH:mm:ssK (ISO format with timezone offset, for Z or -05:00, etc.)

            DateMonthYear,      // dd-MM-yyyy
            DateMonthYearFull,  // dd MM yyyy
            MonthDateYear,      // MM-dd-yyyy
            MonthDateYearFull,  // MM dd yyyy

            // Tùy chỉnh hoặc nâng cao
            Custom
        }
    }
}
