/*
 * Describes a certificate profile offer by adding nested profile, issuing-provider and price
 * objects, plus validity and currency fields, on top of GPAWorkflowCredentialsCerrtDataObj. The
 * nested objects start as fresh instances, so they are non-null when their keys are absent.
 * ValidityPeriodUnitDisplay is derived from the ValidityPeriodUnit text on every read and is never
 * stored.
 */
using ValleVia.Enums;
using Newtonsoft.Json;
using System;

namespace ValleVia.API.Object.Normal.Workflow
{
    public class GPAWorkflowCertProfileDataObj : GPAWorkflowCredentialsCerrtDataObj
    {
        public class CertProfileDataObj
        {
            [JsonProperty("name")]
            public string Name { get; set; } = string.Empty;
            [JsonProperty("remark")]
            public string Remark { get; set; } = string.Empty;
        }

        public class IssuingProviderDataObj
        {
            [JsonProperty("name")]
            public string Name { get; set; } = string.Empty;
            [JsonProperty("remark")]
            public string Remark { get; set; } = string.Empty;
            [JsonProperty("terms_of_service")]
            public string TermsOfService { get; set; } = string.Empty;
        }

        /// <summary>
        /// Month and year prices each carry their own enabled flag; nothing here ties a flag to its
        /// price, so a price can be non-zero while its flag is false.
        /// </summary>
        public class PriceDataObj
        {
            [JsonProperty("month")]
            public double Month { get; set; }
            [JsonProperty("month_enabled")]
            public bool MonthEnabled { get; set; }
            [JsonProperty("year")]
            public double Year { get; set; }
            [JsonProperty("year_enabled")]
            public bool YearEnabled { get; set; }
        }

        [JsonProperty("level_of_assurance")]
        public string LevelOfAssurance { get; set; } = string.Empty;

        /// <summary>
        /// default! on an int is simply 0, so a missing key reads as a zero-length period.
        /// </summary>
        [JsonProperty("validity_period")]
        public int ValidityPeriod { get; set; } = default!;

        [JsonProperty("certificate_profile")]
        public CertProfileDataObj CertificateProfile { get; set; } = new CertProfileDataObj();

        [JsonProperty("issuing_provider")]
        public IssuingProviderDataObj IssuingProvider { get; set; } = new IssuingProviderDataObj();

        [JsonProperty("price")]
        public PriceDataObj Price { get; set; } = new PriceDataObj();

        [JsonProperty("validity_period_unit")]
        public string ValidityPeriodUnit { get; set; } = string.Empty;

        /// <summary>
        /// Has no JsonIgnore and the class does not use opt-in serialization, so Newtonsoft writes
        /// this value under its C# name when serializing; having no setter, it is skipped when
        /// reading.
        /// </summary>
        public GPAAPIEnum.ValidityPeriodUnitTypeDisplay ValidityPeriodUnitDisplay
        {
            get
            {
                if (string.IsNullOrEmpty(ValidityPeriodUnit))
                {
                    return GPAAPIEnum.ValidityPeriodUnitTypeDisplay.Unknown;
                }
                else
                {
                    // Upper-casing with the current culture makes the match case-insensitive, so
                    // "month" and "Month" both give Month, while any other text, such as "DAY",
                    // gives Unknown.
                    return ValidityPeriodUnit.ToUpper() switch
                    {
                        "MONTH" => GPAAPIEnum.ValidityPeriodUnitTypeDisplay.Month,
                        "YEAR" => GPAAPIEnum.ValidityPeriodUnitTypeDisplay.Year,
                        _ => GPAAPIEnum.ValidityPeriodUnitTypeDisplay.Unknown,
                    };
                }

            }
        }
        [JsonProperty("currency")]
        public string Currency { get; set; } = string.Empty;
        /// <summary>
        /// Also starts at 0 and is stored apart from Price; no code here derives it from the month
        /// or year prices.
        /// </summary>
        [JsonProperty("total_price")]
        public double TotalPrice { get; set; } = default!;

    }
}
