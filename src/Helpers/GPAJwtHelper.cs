/*
 * Reads a JWT's payload claims without checking its signature, and copies selected claims into a
 * GPAJwtInfoModel. Claims are grouped by type, ignoring case, into a dictionary. TryParseLong and
 * TryGet then fill each field, using 0 or an empty string when a claim is absent.
 */
using ValleVia.Models.Auth;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;

namespace ValleVia.Helpers
{
    /// <summary>
    /// Jwt帮助类
    /// </summary>
    public class GPAJwtHelper
    {
        /// <summary>
        /// 解析JWT
        /// </summary>
        /// <param name="jwtToken">Jwt Token</param>
        /// <returns>解析结果实体</returns>
        public static GPAJwtInfoModel? Parse(string jwtToken)
        {
            if (string.IsNullOrWhiteSpace(jwtToken))
            {
                // Blank input gives null instead of an exception. A malformed token instead throws
                // from ReadJwtToken, and that exception reaches the caller.
                return null;
            }

            try
            {
                var handler = new JwtSecurityTokenHandler();
                // Every occurrence of "Bearer " is removed, matched case-sensitively and with its
                // trailing space, before trimming.
                var token = handler.ReadJwtToken(jwtToken.Replace("Bearer ", string.Empty).Trim());

                // Claims sharing a type (in any case) are joined with commas. For example, two aud
                // claims "api" and "web" become "api,web". The case-insensitive comparer also lets
                // the lookups below ignore case.
                var claims = token.Claims
                    .GroupBy(c => c.Type, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(
                        g => g.Key,
                        g => string.Join(",", g.Select(c => c.Value)),
                        StringComparer.OrdinalIgnoreCase
                );

                return new GPAJwtInfoModel
                {
                    Exp = TryParseLong(claims, "exp"),
                    Iat = TryParseLong(claims, "iat"),
                    AuthTime = TryParseLong(claims, "auth_time"),
                    Jti = TryGet(claims, "jti"),
                    Iss = TryGet(claims, "iss"),
                    Aud = TryGet(claims, "aud"),
                    Sub = TryGet(claims, "sub"),
                    Typ = TryGet(claims, "typ"),
                    Azp = TryGet(claims, "azp"),
                    Sid = TryGet(claims, "sid"),
                    IdentityProviderAlias = TryGet(claims, "identity_provider_alias")
                };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static long TryParseLong(Dictionary<string, string> dict, string key) 
        {
            // A missing claim, or a value that does not parse as a long, gives 0. A comma-joined
            // value such as "1,2" therefore also gives 0, while "3600" gives 3600.
            if (dict.TryGetValue(key, out var value) && long.TryParse(value, out var result))
                return result;

            return 0;
        }

        private static string TryGet(Dictionary<string, string> dict, string key) 
        {
            // Dictionary values come from string.Join and are never null, so every string field of
            // the model is either a claim value or empty.
            return dict.TryGetValue(key, out var value) ? value : string.Empty;
        }
    }
}
