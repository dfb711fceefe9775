/*
 * Defines the keys and default values of the application's INI settings and assembles them into
 * one read-only default map. The map has a single "APP" section whose entries pair each setting
 * key with its default. Lookups ignore case for both section and key names. Boolean defaults are
 * passed through GPAHelper.BoolToString, so every value in the map is a string, the form an INI
 * file stores. The map is built once, the first time GPAIniDefaultMap is used.
 */
using ValleVia.Helpers;
using System;
using System.Collections.Generic;

namespace ValleVia.Constants
{
    public class GPAIniConstants
    {
        public static class GPAIniDefaultMap
        {
            /// <summary>
            /// Outer and inner dictionaries both use StringComparer.OrdinalIgnoreCase, so "app"
            /// finds the APP section and "lang" finds LANG, and lookups do not depend on the
            /// current culture. Exposing them as IReadOnlyDictionary gives callers no add or remove
            /// through this type.
            /// </summary>
            public static readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> All =
                new Dictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.OrdinalIgnoreCase)
                {
                    [GPAIniConstants.AppSession.KEY_SESSION] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        [GPAIniConstants.AppSession.Key.LANG] = GPAIniConstants.AppSession.Value.LANG_EN,
                        [GPAIniConstants.AppSession.Key.THEME] = GPAIniConstants.AppSession.Value.THEME_DARK,
                        [GPAIniConstants.AppSession.Key.USE_WINDOW_HELLO] = GPAHelper.BoolToString(GPAIniConstants.AppSession.Value.USE_WINDOW_HELLO),
                        [GPAIniConstants.AppSession.Key.AUTO_UPDATE_ENABLED] = GPAHelper.BoolToString(GPAIniConstants.AppSession.Value.AUTO_UPDATE_ENABLED),
                        [GPAIniConstants.AppSession.Key.USER_SYS_NOTIFY] = GPAHelper.BoolToString(GPAIniConstants.AppSession.Value.USER_SYS_NOTIFY),
                        [GPAIniConstants.AppSession.Key.USER_NOTIFY_CERT] = GPAHelper.BoolToString(GPAIniConstants.AppSession.Value.USER_NOTIFY_CERT),
                        [GPAIniConstants.AppSession.Key.USER_NOTIFY_PAYMENT] = GPAHelper.BoolToString(GPAIniConstants.AppSession.Value.USER_NOTIFY_PAYMENT),
                    }
                };
        }

        public class AppSession
        {
            /// <summary>
            /// Section name under which every default setting in this file is grouped.
            /// </summary>
            public const string KEY_SESSION = "APP";

            public class Key
            {
                /// <summary>
                /// nameof yields the member's own name, so these two keys are "LANG" and "THEME";
                /// renaming either member changes the stored key with it.
                /// </summary>
                public const string LANG = nameof(LANG);
                public const string THEME = nameof(THEME);
                /// <summary>
                /// Several key strings contain spaces, such as "AUTO UPDATE"; they are used
                /// verbatim, so spaces must match exactly, though the default map ignores case.
                /// </summary>
                public const string USE_WINDOW_HELLO = "WINDOW_HELLO";
                public const string AUTO_UPDATE_ENABLED = "AUTO UPDATE";
                public const string USER_SYS_NOTIFY = "SYS NOTIFY";
                public const string USER_NOTIFY_CERT = "SYS NOTIFY CERT";
                public const string USER_NOTIFY_PAYMENT = "SYS NOTIFY PAYMENTS";
            }
            public class Value
            {
                /// <summary>
                /// Only LANG_EN and THEME_DARK go into the default map; LANG_VI, THEME_LIGHT and
                /// THEME_SYSTEM are alternative values a setting may hold.
                /// </summary>
                public const string LANG_EN = "en-US";
                public const string LANG_VI = "vi-VN";
                public const string THEME_DARK = "Dark";
                public const string THEME_LIGHT = "Light";
                public const string THEME_SYSTEM = "System";
                /// <summary>
                /// Boolean defaults: only AUTO_UPDATE_ENABLED is true, and the rest start off.
                /// </summary>
                public const bool USE_WINDOW_HELLO = false;
                public const bool AUTO_UPDATE_ENABLED = true;
                public const bool USER_SYS_NOTIFY = false;
                public const bool USER_NOTIFY_CERT = false;
                public const bool USER_NOTIFY_PAYMENT = false;
            }
        }
    }
}
