/*
 * Deserializes a Keycloak user-profile JSON object into flat string properties plus nested
 * identity and address objects. It adds read-only getters that turn the raw dash-separated date
 * strings into slash-separated display text. The getters are marked JsonIgnore, so they are
 * computed on every read and never written back. Most members default to empty strings or a fresh
 * object, so absent keys leave them non-null. gp_address and its nested types have no default and
 * stay null when missing.
 */
using ValleVia.Enums;
using ValleVia.Helpers;
using Newtonsoft.Json;

namespace ValleVia.API.Object.Normal.Keycloak
{
    public class GPAKeycloakUserInfoObj : GPAKeycloakBaseObj
    {
        #region Properties

        /// <summary>
        /// Subject identifier from the OpenID Connect sub claim, kept as text.
        /// </summary>
        [JsonProperty("sub")]
        public string Sub { get; set; } = string.Empty;

        /// <summary>
        /// Keeps "2" when the payload has no accountLevel key; it is read separately from
        /// Identity.AccountLevel, and nothing here keeps the two in step.
        /// </summary>
        [JsonProperty("accountLevel")]
        public string AccountLevel { get; set; } = "2";

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("fullName")]
        public string FullName { get; set; } = string.Empty;
        
        [JsonProperty("preferred_username")]
        public string PreferredUsername { get; set; } = string.Empty;
        
        [JsonProperty("genderCode")]
        public string GenderCode { get; set; } = string.Empty;
        
        [JsonProperty("gender")]
        public string Gender { get; set; } = string.Empty;
        
        [JsonProperty("given_name")]
        public string GivenName { get; set; } = string.Empty;
        
        [JsonProperty("family_name")]
        public string FamilyName { get; set; } = string.Empty;
        
        [JsonProperty("email")]
        public string Email { get; set; } = string.Empty;
        
        [JsonProperty("email_verified")]
        public bool EmailVerified { get; set; } = false;

        /// <summary>
        /// Initialized so Identity is non-null when the identity key is absent.
        /// </summary>
        [JsonProperty("identity")]
        public GPAKeycloakIdentity Identity { get; set; } = new GPAKeycloakIdentity();

        [JsonProperty("permanentCityText")]
        public string PermanentCityText { get; set; } = string.Empty;
        
        [JsonProperty("livingPlaceVillageCode")]
        public string LivingPlaceVillageCode { get; set; } = string.Empty;
        
        [JsonProperty("permanentVillageCode")]
        public string PermanentVillageCode { get; set; } = string.Empty;
       
        [JsonProperty("permanentCityCode")]
        public string PermanentCityCode { get; set; } = string.Empty;
        
        /// <summary>
        /// Top-level issue date string, distinct from Identity.IssueDate; only the latter has a
        /// formatted getter.
        /// </summary>
        [JsonProperty("dateOfIssue")]
        public string DateOfIssue { get; set; } = string.Empty;
        
        [JsonProperty("birthDate")]
        public string BirthDate { get; set; } = string.Empty;

        /// <summary>
        /// Display form of BirthDate, derived on each read and excluded from JSON in both
        /// directions.
        /// </summary>
        [JsonIgnore]
        public string BirthDateFormated
        {
            get
            {
                try
                {
                    #region Check BirthDate is VALID String

                    // Null or empty input short-circuits to an empty string, and every other path
                    // returns text, so this getter never yields null.
                    if (string.IsNullOrEmpty(BirthDate))
                    {
                        return string.Empty;
                    }

                    #endregion

                    #region Convert ("1989-05-01" -> dd/MM/yyyy)

                    // Parses with the date-only pattern and dash delimiter, the shape the raw
                    // profile value arrives in.
                    DateTime? _birthDate = GPADateTimeHelper.Parse
                    (
                        BirthDate,
                        GPAHelperEnum.DateTimePattern.DateOnly,
                        GPAHelperEnum.DateTimeDelimiter.Dash
                    );

                    // When parsing yields null, the raw string is shown unchanged instead of an
                    // empty value.
                    if (_birthDate == null)
                    {
                        return (BirthDate);
                    }
                    
                    // Re-emits the parsed date as day, month and year joined by slashes.
                    string? _birthDateFormated = GPADateTimeHelper.Format
                    (
                        _birthDate.Value,
                        GPAHelperEnum.DateTimePattern.DateMonthYear,
                        GPAHelperEnum.DateTimeDelimiter.Slash
                    );

                    return _birthDateFormated ?? BirthDate;

                    #endregion
                }
                catch
                {
                    // Any exception from the helpers also yields the raw text, so an input such as
                    // "abc" comes back as "abc" whether Parse returns null or throws.
                    return (BirthDate) ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// Kept raw; unlike Identity.ExpiryDate it has no formatted counterpart.
        /// </summary>
        [JsonProperty("idCardExpireDate")]
        public string IdCardExpireDate { get; set; } = string.Empty;
        
        [JsonProperty("livingPlaceAddress")]
        public string LivingPlaceAddress { get; set; } = string.Empty;

        /// <summary>
        /// No initializer: when gp_address is absent this stays null, so read
        /// GPAddress?.Permanent?.Formatted rather than dereferencing directly.
        /// </summary>
        [JsonProperty("gp_address")]
        public GPAKeycloakAddress GPAddress { get; set; }
        
        [JsonProperty("livingPlaceCityCode")]
        public string LivingPlaceCityCode { get; set; } = string.Empty;
       
        [JsonProperty("livingPlaceVillageText")]
        public string LivingPlaceVillageText { get; set; } = string.Empty;
        
        [JsonProperty("permanentVillageText")]
        public string PermanentVillageText { get; set; } = string.Empty;
        
        [JsonProperty("permanentAddress")]
        public string PermanentAddress { get; set; } = string.Empty;
        
        /// <summary>
        /// A public field, not a property; JsonIgnore keeps it out of JSON, so it starts false and
        /// holds only what code assigns.
        /// </summary>
        [JsonIgnore]
        public bool IsSharedVNeID = false;
        
        [JsonProperty("livingPlaceCityText")]
        public string LivingPlaceCityText { get; set; } = string.Empty;

        #endregion

        #region Inner Class

        /// <summary>
        /// Maps the nested identity object, whose keys use snake_case.
        /// </summary>
        public class GPAKeycloakIdentity
        {
            #region Properties

            /// <summary>
            /// Both AccountLevel and AccountType keep "2" when their keys are absent.
            /// </summary>
            [JsonProperty("account_level")]
            public string AccountLevel { get; set; } = "2";

            [JsonProperty("account_type")]
            public string AccountType { get; set; } = "2";

            [JsonProperty("issue_date")]
            public string IssueDate { get; set; } = string.Empty;

            /// <summary>
            /// Same steps as BirthDateFormated, applied to IssueDate. Empty gives empty; a failed
            /// parse, a null format or an exception gives IssueDate unchanged; otherwise the
            /// slash-separated form is returned.
            /// </summary>
            [JsonIgnore]
            public string IssueDateFormated
            {
                get
                {
                    try
                    {
                        #region Check IssueDate is VALID String

                        if (string.IsNullOrEmpty(IssueDate))
                        {
                            return string.Empty;
                        }

                        #endregion

                        #region Convert ("1989-05-01" -> dd/MM/yyyy)

                        DateTime? _issueDate = GPADateTimeHelper.Parse
                        (
                            IssueDate,
                            GPAHelperEnum.DateTimePattern.DateOnly,
                            GPAHelperEnum.DateTimeDelimiter.Dash
                        );

                        if (_issueDate == null)
                        {
                            return (IssueDate);
                        }

                        string? _issueDateFormated = GPADateTimeHelper.Format
                        (
                            _issueDate.Value,
                            GPAHelperEnum.DateTimePattern.DateMonthYear,
                            GPAHelperEnum.DateTimeDelimiter.Slash
                        );

                        return _issueDateFormated ?? IssueDate;

                        #endregion
                    }
                    catch
                    {
                        return (IssueDate) ?? string.Empty;
                    }
                }
            }

            [JsonProperty("expiry_date")]
            public string ExpiryDate { get; set; } = string.Empty;

            /// <summary>
            /// Mirrors IssueDateFormated for ExpiryDate; a change to the date patterns belongs in
            /// all three getters to keep display formats consistent.
            /// </summary>
            [JsonIgnore]
            public string ExpiryDateFormated
            {
                get
                {
                    try
                    {
                        #region Check ExpiryDate is VALID String

                        if (string.IsNullOrEmpty(ExpiryDate))
                        {
                            return string.Empty;
                        }

                        #endregion

                        #region Convert ("1989-05-01" -> dd/MM/yyyy)

                        DateTime? _expiryDate = GPADateTimeHelper.Parse
                        (
                            ExpiryDate,
                            GPAHelperEnum.DateTimePattern.DateOnly,
                            GPAHelperEnum.DateTimeDelimiter.Dash
                        );

                        if (_expiryDate == null)
                        {
                            return (ExpiryDate);
                        }

                        string? _expiryDateFormated = GPADateTimeHelper.Format
                        (
                            _expiryDate.Value,
                            GPAHelperEnum.DateTimePattern.DateMonthYear,
                            GPAHelperEnum.DateTimeDelimiter.Slash
                        );

                        return _expiryDateFormated ?? ExpiryDate;

                        #endregion
                    }
                    catch
                    {
                        return (ExpiryDate) ?? string.Empty;
                    }
                }
            }

            [JsonProperty("citizen_pid")]
            public string CitizenPid { get; set; } = string.Empty;

            #endregion
        }

        /// <summary>
        /// Wraps the permanent and living entries of gp_address; neither has a default, so each is
        /// null unless present in the JSON.
        /// </summary>
        public class GPAKeycloakAddress
        {
            [JsonProperty("permanent")]
            public GPAKeyloakPermanentAddress Permanent { get; set; }
            
            [JsonProperty("living")]
            public GPAKeyloakLivingAddress Living { get; set; }
        }
            
        /// <summary>
        /// Only the formatted text of an address is mapped; it is null, not empty, when the key is
        /// missing.
        /// </summary>
        public class GPAKeyloakPermanentAddress
        {
            [JsonProperty("formatted")]
            public string Formatted { get; set; }
        }

        /// <summary>
        /// Same shape as the permanent address, bound to the living entry.
        /// </summary>
        public class GPAKeyloakLivingAddress
        {
            [JsonProperty("formatted")]
            public string Formatted { get; set; }
        }
        #endregion
        
    }
}
