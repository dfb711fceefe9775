/*
 * Static helpers for reading the current time, converting between Unix timestamps, UTC and local
 * time, formatting and parsing dates with the invariant culture, and measuring spans between
 * dates. Format and Parse both get their pattern from GetFormatString, which combines a pattern
 * enum with a delimiter enum, so the same pair of arguments formats and parses the same shape.
 * Before exact parsing, the ISO parsers cut fractional seconds beyond seven digits off values
 * ending in Z. CheckRemainingDays parses two day-first timestamps and reports a rounded day count
 * and two flags through the nested DateCheckResult. No state is kept between calls.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using ValleVia.Enums;

namespace ValleVia.Helpers;

internal class GPADateTimeHelper
{
    public static DateTime GetNowUtc() => DateTime.UtcNow;

    public static DateTime GetNowLocal() => DateTime.Now;

    public static long GetUnixTimestamp() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    public static long GetUnixTimestampMilliseconds() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    /// <summary>
    /// The result has Kind Utc, so 0 gives 1970-01-01 00:00:00 UTC; values outside DateTimeOffset's
    /// range throw.
    /// </summary>
    public static DateTime FromUnixTimestamp(long unixSeconds) => DateTimeOffset.FromUnixTimeSeconds(unixSeconds).UtcDateTime;

    public static DateTime FromUnixTimestampMilliseconds(long unixMs) => DateTimeOffset.FromUnixTimeMilliseconds(unixMs).UtcDateTime;

    /// <summary>
    /// An Unspecified input is treated as UTC here, and an input that is already Local is returned
    /// unchanged.
    /// </summary>
    public static DateTime ToLocalTime(DateTime utcDateTime) => utcDateTime.ToLocalTime();

    /// <summary>
    /// An Unspecified input is treated as local time, so in a UTC+7 zone 10:00 becomes 03:00.
    /// </summary>
    public static DateTime ToUtcTime(DateTime localDateTime) => localDateTime.ToUniversalTime();

    public static bool IsSameDate(DateTime dt1, DateTime dt2) => dt1.Date == dt2.Date;

    /// <summary>
    /// Only calendar dates are compared, so 23:59 one day to 00:01 the next gives 1 while 00:01 to
    /// 23:59 the same day gives 0; the result is negative when to is earlier, and Kind is ignored.
    /// </summary>
    public static int DaysBetween(DateTime from, DateTime to) => (to.Date - from.Date).Days;

    /// <summary>
    /// Raw ticks are subtracted without looking at Kind, so mixing a UTC and a local value gives
    /// the zone offset as part of the result.
    /// </summary>
    public static double SecondsBetween(DateTime from, DateTime to) => (to - from).TotalSeconds;

    /// <summary>
    /// Only Local values are shifted to UTC; Utc and Unspecified values are written as they are,
    /// with the Z suffix added in both cases.
    /// </summary>
    public static string ToIso8601(DateTime dt, bool withMilliseconds = false)
        => withMilliseconds
            ? (dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : dt).ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)
            : (dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : dt).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

    /// <summary>
    /// Unlike ToIso8601, an Unspecified value is read as local time and shifted, so every kind ends
    /// up as true UTC before the Z is written.
    /// </summary>
    public static string ToIso8601Plus0(DateTime dt, bool withMilliseconds = false)
    {
        DateTime utc;
        switch (dt.Kind)
        {
            case DateTimeKind.Utc:
                utc = dt;
                break;

            case DateTimeKind.Local:
                utc = dt.ToUniversalTime();
                break;

            case DateTimeKind.Unspecified:
                utc = DateTime.SpecifyKind(dt, DateTimeKind.Local).ToUniversalTime();
                break;

            // Reached only by a value outside the three named kinds; it is formatted unchanged.
            default:
                utc = dt;
                break;
        }

        return withMilliseconds
            ? utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture)
            : utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Uses the same reading of Unspecified as ToIso8601Plus0, but writes the offset with zzz, so
    /// the text ends in +00:00 rather than Z.
    /// </summary>
    public static string ToIso8601Plus0V2(DateTime dt, bool withMilliseconds = false)
    {
        // A Local or Unspecified value takes the machine's zone offset, and a Utc value takes a
        // zero offset, before both are moved to UTC.
        DateTimeOffset dto = dt.Kind == DateTimeKind.Unspecified
            ? new DateTimeOffset(DateTime.SpecifyKind(dt, DateTimeKind.Local))
            : new DateTimeOffset(dt);

        DateTimeOffset utc = dto.ToUniversalTime();

        return utc.ToString(
            withMilliseconds
                ? "yyyy-MM-dd'T'HH:mm:ss.fffzzz"
                : "yyyy-MM-dd'T'HH:mm:sszzz",
            CultureInfo.InvariantCulture
        );
    }

    /// <summary>
    /// Both strings must match dd{delimiter}MM{delimiter}yyyy HH:mm:ss exactly, or ParseExact
    /// throws FormatException; an unlisted delimiter falls back to a slash here, while
    /// GetFormatString falls back to a dash.
    /// </summary>
    public static DateCheckResult CheckRemainingDays(string fromDate, string toDate, int checkDays, GPAHelperEnum.DateTimeDelimiter dateTimeDelimiter = GPAHelperEnum.DateTimeDelimiter.Slash)
    {
        CultureInfo culture = CultureInfo.InvariantCulture;
        string delimiter = dateTimeDelimiter switch
        {
            GPAHelperEnum.DateTimeDelimiter.Dash => "-",
            GPAHelperEnum.DateTimeDelimiter.Slash => "/",
            GPAHelperEnum.DateTimeDelimiter.Dot => ".",
            GPAHelperEnum.DateTimeDelimiter.Space => " ",
            GPAHelperEnum.DateTimeDelimiter.None => "",
            _ => "/"
        };
        string dateFormat = $"dd{delimiter}MM{delimiter}yyyy HH:mm:ss";
        DateTime from = DateTime.ParseExact(fromDate, dateFormat, culture, DateTimeStyles.None);
        DateTime to = DateTime.ParseExact(toDate, dateFormat, culture, DateTimeStyles.None);

        // Fractional days round away from zero: from 01/01 10:00 to 03/01 09:00 is about 1.96 days
        // and shows 2, and a span of -0.5 days shows -1.
        double totalRaw = (to - from).TotalDays;
        int displayCount = totalRaw >= 0
            ? (int)Math.Ceiling(totalRaw)
            : (int)Math.Floor(totalRaw);

        // The window includes both ends: with checkDays 7, a span of 7.2 days shows RemainingDays
        // 8 and is outside the window, and a span of exactly 0 is inside it and not expired.
        return new DateCheckResult
        {
            RemainingDays = displayCount,
            IsExpired = totalRaw < 0,
            IsWithinCheckDays = totalRaw >= 0 && totalRaw <= checkDays
        };
    }

    /// <summary>
    /// An invalid custom format makes ToString throw a FormatException, and the catch passes it on
    /// unchanged.
    /// </summary>
    public static string Format(DateTime dt, GPAHelperEnum.DateTimePattern pattern, GPAHelperEnum.DateTimeDelimiter delimiter = GPAHelperEnum.DateTimeDelimiter.Slash, string customFormat = null)
    {
        try
        {
            string formatString = GetFormatString(pattern, delimiter, customFormat);
            return dt.ToString(formatString, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Input that does not match the built pattern, null input included, returns null instead of
    /// throwing; only an error in the format itself reaches the rethrow.
    /// </summary>
    public static DateTime? Parse(string input, GPAHelperEnum.DateTimePattern pattern = GPAHelperEnum.DateTimePattern.DateTimeFull, GPAHelperEnum.DateTimeDelimiter delimiter = GPAHelperEnum.DateTimeDelimiter.Slash, string customFormat = null)
    {
        try
        {
            string formatString = GetFormatString(pattern, delimiter, customFormat);
            if (DateTime.TryParseExact(input, formatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                return result;

            return null;
        }
        catch (Exception)
        {
            throw;
        }
    }

    public static DateTime? ParseISOUTC(string input)
    {
        if (string.IsNullOrWhiteSpace(input)) return null;

        // Turns a value such as .12345678Z into .1234567Z, because the parse pattern takes at most
        // seven fraction digits.
        input = NormalizeFractionalSeconds(input);

        // AssumeUniversal reads the text as UTC and AdjustToUniversal keeps it there; with
        // AssumeUniversal alone the result would be converted to local time.
        if (DateTime.TryParseExact(
                input,
                "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal |
                DateTimeStyles.AdjustToUniversal,
                out var result))
        {
            // result.Kind == UTC
            return result;
        }

        return null;
    }

    /// <summary>
    /// Expects an explicit offset such as +07:00; AdjustToUniversal shifts by that offset, so
    /// 10:00+07:00 comes back as 03:00 with Kind Utc.
    /// </summary>
    public static DateTime? ParseISOGMT(string input)
    {
        if (string.IsNullOrWhiteSpace(input)) return null;

        input = NormalizeFractionalSeconds(input);

        if (DateTime.TryParseExact(
                input,
                "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFzzz",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal,
                out var result))
        {
            return result;
        }

        return null;
    }

    /// <summary>
    /// Parses the same trailing-Z form as ParseISOUTC, then applies a fixed seven-hour shift with
    /// no daylight-saving rule.
    /// </summary>
    public static DateTime? ParseISOUtcToGMT7(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return null;

        input = NormalizeFractionalSeconds(input);

        if (!DateTime.TryParseExact(
                input,
                "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal |
                DateTimeStyles.AdjustToUniversal,
                out var utc))
        {
            return null;
        }

        // For example, 20:30Z becomes 03:30 on the following day.
        var gmt7 = utc.AddHours(7);

        // Kind Unspecified means later ToUniversalTime or ToLocalTime calls read this value as
        // local or UTC time, not as UTC+7.
        return DateTime.SpecifyKind(
            gmt7,
            DateTimeKind.Unspecified);
    }

    private static string NormalizeFractionalSeconds(string input)
    {
        // Keeps the first seven fraction digits and drops the rest, and only when they are
        // directly followed by a final Z; any other input is returned unchanged.
        return Regex.Replace(input, @"\.(\d{7})\d+(Z)$", ".$1$2");
    }

    /// <summary>
    /// The delimiter fills only the patterns that have a slot for it; the time-only and ISO
    /// patterns are fixed. Custom with a blank customFormat falls through to yyyy-MM-dd HH:mm:ss.
    /// In the invariant culture, the / and : placeholders come out as / and :.
    /// </summary>
    private static string GetFormatString(GPAHelperEnum.DateTimePattern pattern, GPAHelperEnum.DateTimeDelimiter delimiter, string customFormat)
    {
        string delimiterStr = delimiter switch
        {
            GPAHelperEnum.DateTimeDelimiter.Dash => "-",
            GPAHelperEnum.DateTimeDelimiter.Slash => "/",
            GPAHelperEnum.DateTimeDelimiter.Dot => ".",
            GPAHelperEnum.DateTimeDelimiter.Space => " ",
            GPAHelperEnum.DateTimeDelimiter.None => "",
            _ => "-"
        };
        return pattern switch
        {
            GPAHelperEnum.DateTimePattern.DateOnly => $"yyyy{delimiterStr}MM{delimiterStr}dd",
            GPAHelperEnum.DateTimePattern.TimeOnly => "HH:mm:ss",
            GPAHelperEnum.DateTimePattern.DateTimeFull => $"yyyy{delimiterStr}MM{delimiterStr}dd HH:mm:ss",
            GPAHelperEnum.DateTimePattern.DateTimeWithMs => $"yyyy{delimiterStr}MM{delimiterStr}dd HH:mm:ss.fff",
            GPAHelperEnum.DateTimePattern.IsoDateTime => "yyyy-MM-ddTHH:mm:ssK",
            GPAHelperEnum.DateTimePattern.IsoDateTimeWithMs => "yyyy-MM-ddTHH:mm:ss.fffK",
            GPAHelperEnum.DateTimePattern.IsoDateTimeWithFlexibleMs => "yyyy-MM-ddTHH:mm:ss.FFFFFFFZ",
            GPAHelperEnum.DateTimePattern.IsoDateTimeWithOffset => "yyyy-MM-ddTHH:mm:ss.fffzzz",
            GPAHelperEnum.DateTimePattern.DateMonthYearFull => $"dd{delimiterStr}MM{delimiterStr}yyyy HH:mm:ss",
            GPAHelperEnum.DateTimePattern.DateMonthYear => $"dd{delimiterStr}MM{delimiterStr}yyyy",
            GPAHelperEnum.DateTimePattern.MonthDateYear => $"MM{delimiterStr}dd{delimiterStr}yyyy",
            GPAHelperEnum.DateTimePattern.MonthDateYearFull => $"MM{delimiterStr}dd{delimiterStr}yyyy HH:mm:ss",
            GPAHelperEnum.DateTimePattern.Custom when !string.IsNullOrWhiteSpace(customFormat) => customFormat,
            _ => "yyyy-MM-dd HH:mm:ss"
        };
    }

    /// <summary>
    /// RemainingDays is signed, IsExpired is true only when the end precedes the start, and
    /// IsWithinCheckDays needs a non-negative span no longer than checkDays.
    /// </summary>
    public class DateCheckResult
    {
        public int RemainingDays { get; set; }

        public bool IsExpired { get; set; }

        public bool IsWithinCheckDays { get; set; }
    }
}
