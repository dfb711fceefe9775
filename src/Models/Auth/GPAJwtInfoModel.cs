/*
 * Holds the claims of a decoded token as strings and Unix-second numbers. From these it derives
 * local dates, formatted date strings, an expiry check and a flag for whether the identity
 * provider needs its own logout. Each derived property is recomputed on every read, so a change to
 * Exp, Iat or AuthTime shows up at once.
 */
using ValleVia.Enums;
using ValleVia.Helpers;
using log4net;

namespace ValleVia.Models.Auth
{
    public class GPAJwtInfoModel
    {
        public string Jti { get; set; } = string.Empty;
        public string Iss { get; set; } = string.Empty;
        public string Aud { get; set; } = string.Empty;
        public string Sub { get; set; } = string.Empty;
        public string Typ { get; set; } = string.Empty;
        public string Azp { get; set; } = string.Empty;
        public string Sid { get; set; } = string.Empty;
        public string IdentityProviderAlias { get; set; } = string.Empty;

        public long Exp { get; set; }
        public long Iat { get; set; }
        public long AuthTime { get; set; }

        /// <summary>
        /// Converts seconds since the epoch to local time. A default Exp of 0 gives the epoch
        /// itself, and values outside the DateTimeOffset range throw.
        /// </summary>
        public DateTime ExpDate => DateTimeOffset.FromUnixTimeSeconds(Exp).LocalDateTime;
        public string ExpDateStr => GPADateTimeHelper.Format(ExpDate, GPAHelperEnum.DateTimePattern.DateTimeFull, GPAHelperEnum.DateTimeDelimiter.Slash);

        public DateTime IatDate => DateTimeOffset.FromUnixTimeSeconds(Iat).LocalDateTime;
        public string IatDateStr => GPADateTimeHelper.Format(IatDate, GPAHelperEnum.DateTimePattern.DateTimeFull, GPAHelperEnum.DateTimeDelimiter.Slash);

        public DateTime AuthDate => DateTimeOffset.FromUnixTimeSeconds(AuthTime).LocalDateTime;
        public string AuthDateStr => GPADateTimeHelper.Format(AuthDate, GPAHelperEnum.DateTimePattern.DateTimeFull, GPAHelperEnum.DateTimeDelimiter.Slash);

        public bool IsExpiredBak
        {
            get
            {
                // A missing or zero expiry counts as expired.
                if (Exp <= 0) return true;

                var expDate = DateTimeOffset
                    .FromUnixTimeSeconds(Exp)
                    .UtcDateTime;

                var nowUtc = DateTime.UtcNow;

                // The token counts as expired 30 seconds early: with Exp of 1000, every read from
                // Unix second 970 onward returns true.
                return nowUtc >= expDate.AddSeconds(-30);
            }
        }

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAJwtInfoModel)));

        public bool NeedLogoutVNeID
        {
            get
            {
                if (!string.IsNullOrEmpty(IdentityProviderAlias))
                {
                    // Upper-casing makes the match ignore case, so an alias of vneid also returns
                    // true.
                    if (IdentityProviderAlias.ToUpper().Equals("VNEID"))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
