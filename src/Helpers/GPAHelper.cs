using System.Diagnostics;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Models.Auth;
using ValleVia.Models.PlanBilling;
using ValleVia.Models.Settings;
using ValleVia.Services;

namespace ValleVia.Helpers
{
    /// <summary>
    /// Small conversions and window actions shared by the whole program.
    /// </summary>
    public static partial class GPAHelper
    {
        /// <summary>
        /// Held while this copy of the program runs, so a second copy can tell it is not alone.
        /// </summary>
        private static Mutex? _singleInstanceMutex;

        public static bool IsVNLang()
        {
            return GPALanguageService.Instance.CurrentCulture.Name == GPAIniConstants.AppSession.Value.LANG_VI;
        }

        /// <summary>
        /// Applies the language kept in the settings (LANG of the APP section).
        /// </summary>
        public static void SetCurrentCultureInfoFromLangIni()
        {
            GPALanguageService.Instance.ChangeLanguage(GPAIniService.Instance.GetValue(GPAIniConstants.AppSession.KEY_SESSION, GPAIniConstants.AppSession.Key.LANG));
        }

        /// <summary>
        /// isCloseAnyProcess is true when another copy of the program already runs; that copy is
        /// then the one to use.
        /// </summary>
        public static void CheckSingleInstanceAndNotify(out bool isCloseAnyProcess)
        {
            _singleInstanceMutex = new Mutex(true, $"Local\\{typeof(GPAHelper).Assembly.GetName().Name}.SingleInstance", out var createdNew);
            isCloseAnyProcess = !createdNew;
        }

        /// <summary>
        /// Ends the other processes of this program that are still running in this user's session,
        /// as far as the single-instance mutex reaches; other users' copies are left alone.
        /// </summary>
        public static void CloseAllProcess()
        {
            using var current = Process.GetCurrentProcess();
            foreach (var process in Process.GetProcessesByName(current.ProcessName).Where(p => p.Id != current.Id && p.SessionId == current.SessionId))
            {
                using (process)
                {
                    process.Kill();
                }
            }
        }

        public static bool IsInternetConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        #region Text and numbers

        /// <summary>
        /// The form in which settings files keep a bool; read back by StringToBool.
        /// </summary>
        public static string BoolToString(bool value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        /// Reads a bool kept by BoolToString; any other text gives defaultValue.
        /// </summary>
        public static bool StringToBool(string? value, bool defaultValue = false)
        {
            return bool.TryParse(value, out var result) ? result : defaultValue;
        }

        /// <summary>
        /// Parses an enum member by name (or number); an empty or unknown value gives defaultOption.
        /// </summary>
        public static T ToEnum<T>(this string? value, T defaultOption, bool ignoreCase = true) where T : struct, Enum
        {
            return !string.IsNullOrWhiteSpace(value) && Enum.TryParse(value.Trim(), ignoreCase, out T result) ? result : defaultOption;
        }

        /// <summary>
        /// Runs the action on the value, as in value?.Let(it => it.IsDropDownOpen = false).
        /// </summary>
        public static void Let<T>(this T value, Action<T> action)
        {
            action(value);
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

        /// <summary>
        /// How many signatures an amount buys at the price of one, rounded; 0 without a price.
        /// </summary>
        public static int CalculateSigRound(double amount, double pricePerSignature)
        {
            return pricePerSignature == 0 ? 0 : (int)Math.Round(amount / pricePerSignature, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Download progress as "received MB / total MB".
        /// </summary>
        public static string ToMBText(long bytesReceived, long totalBytes)
        {
            const double BytesPerMB = 1024 * 1024;
            return string.Format(CultureInfo.InvariantCulture, "{0:0.0} MB / {1:0.0} MB", bytesReceived / BytesPerMB, totalBytes / BytesPerMB);
        }

        public static bool ValidateEmail(string? email)
        {
            return !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// The text without Vietnamese accents, e.g. "Nguyễn Đức" becomes "Nguyen Duc".
        /// </summary>
        public static string RemoveDiacritics(string text)
        {
            var builder = new StringBuilder();
            foreach (var c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    builder.Append(c);
            }
            return builder.ToString().Normalize(NormalizationForm.FormC).Replace('đ', 'd').Replace('Đ', 'D');
        }

        /// <summary>
        /// Splits a Vietnamese full name, family name first: "Nguyen Van An" gives surname
        /// "Nguyen", middle name "Van" and given name "An".
        /// </summary>
        public static void HumanNameParse(string fullName, out string? givenName, out string? middleName, out string? surName)
        {
            var parts = fullName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            surName = parts.Length > 1 ? parts[0] : null;
            givenName = parts.Length > 0 ? parts[^1] : null;
            middleName = parts.Length > 2 ? string.Join(' ', parts[1..^1]) : null;
        }

        /// <summary>
        /// The gender of a code ("M"/"male"/"Nam"/"1" or "F"/"female"/"Nữ"/"2"), in the program's
        /// language when checkGenderTranslation is set, else in English; another code comes back as
        /// it is.
        /// </summary>
        public static string ParseGenderByCode(string? code, bool checkGenderTranslation)
        {
            var key = code?.Trim().ToLowerInvariant() switch
            {
                "m" or "male" or "nam" or "1" => "GenderMale",
                "f" or "female" or "nữ" or "nu" or "2" => "GenderFemale",
                _ => null
            };
            if (key == null)
                return code ?? string.Empty;
            return checkGenderTranslation ? GPALanguageService.Instance.GetValue(key) : key == "GenderMale" ? "Male" : "Female";
        }

        /// <summary>
        /// The domain of a web origin such as "https://portal.example.vn:8443"; with the scheme
        /// when includeScheme is set.
        /// </summary>
        public static string GetDomain(string origin, bool includeScheme)
        {
            if (!Uri.TryCreate(origin, UriKind.Absolute, out var uri))
                return origin;
            return includeScheme ? uri.GetLeftPart(UriPartial.Authority) : uri.Host;
        }

        /// <summary>
        /// The industry of a company from its primary business code (VSIC): 85xx is education,
        /// 86xx to 88xx health care.
        /// </summary>
        public static GPAHelperEnum.IndustryType GetIndustryEnterprise(string primaryIndustryCode)
        {
            var code = new string(primaryIndustryCode.Trim().TakeWhile(char.IsDigit).ToArray());
            return code.Length < 2 ? GPAHelperEnum.IndustryType.OTHER : code[..2] switch
            {
                "85" => GPAHelperEnum.IndustryType.EDUCATION,
                "86" or "87" or "88" => GPAHelperEnum.IndustryType.HEALTHCARE,
                _ => GPAHelperEnum.IndustryType.OTHER
            };
        }

        #endregion

        #region Generated lists

        /// <summary>
        /// The plan of a role level, with no dates or amounts yet.
        /// </summary>
        public static GPAPlanInfoModel PlanInfoGenerator(GPAAuthEnum.UserRoleLevel roleLevel)
        {
            return new GPAPlanInfoModel { PlanPackage = roleLevel };
        }

        /// <summary>
        /// Numbered rows for the member list, before the members are loaded.
        /// </summary>
        public static class MemberGenerator
        {
            public static ObservableCollection<GPASettingManageMemberInfoModel> GenerateMembers(int count)
            {
                return new(Enumerable.Range(1, count).Select(i => new GPASettingManageMemberInfoModel { NumericalOrder = i }));
            }
        }

        /// <summary>
        /// Numbered rows for the billing history, before the bills are loaded.
        /// </summary>
        public static class BillingGenerator
        {
            public static ObservableCollection<GPABillingInfoModel> GenerateBillings(int count)
            {
                return new(Enumerable.Range(1, count).Select(i => new GPABillingInfoModel { NumericalOrder = i }));
            }
        }

        /// <summary>
        /// Card details with a random document number, where no card reader gave any.
        /// </summary>
        public static class GPAReadCardInformationGenerator
        {
            public static GPAReadCardInformationModel CreateRandom()
            {
                return new GPAReadCardInformationModel { DocumentNumber = string.Concat(Enumerable.Range(0, 12).Select(_ => Random.Shared.Next(10))) };
            }
        }

        #endregion
    }
}
