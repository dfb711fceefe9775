/*
 * Groups nested enums for API calls and signing-related values: plan lookup outcomes, HTTP verbs,
 * request body content types, URL parameter placement, and identifiers for the identity connector,
 * document types, assurance level and file extensions. Most members carry a Description or
 * GPALangDescriptionAttributeHelper attribute that pairs them with a string.
 */
using ValleVia.Helpers;
using System.ComponentModel;

namespace ValleVia.Enums {
    public class GPAAPIEnum {
        /// <summary>
        /// UNKNOWN is member 0, so it is also the value of an unassigned GetPlanResult.
        /// </summary>
        public enum GetPlanResult {
            UNKNOWN,
            PLAN_NOT_FOUND,
            PLAN_FOUND,
            ISSUE_FOUND
        }

        #region Http Methods

        /// <summary>
        /// The explicit values fix each verb's number, so reordering the members leaves stored or
        /// cast integers unchanged.
        /// </summary>
        public enum HttpMethod {
            GET = 0,
            POST = 1,
            PUT = 2,
            PATCH = 3,
            DELETE = 4
        }

        /// <summary>
        /// The Description strings are standard MIME media types for request bodies.
        /// </summary>
        public enum ContentType {
            [Description("application/json")]
            JSON,
            [Description("application/x-www-form-urlencoded")]
            FORM_URL_ENCODED,
            [Description("multipart/form-data")]
            MULTIPART_FORM_DATA
        }

        /// <summary>
        /// SLASH and QUERY select how URL parameters are attached to a request; every mode but
        /// SLASH appends the parameters that fill no placeholder as a query.
        /// </summary>
        public enum UrlParamMode {
            SLASH,
            QUERY,
            NONE,
            Mode_0
        }

        #endregion

        #region Smart Id Connector

        public enum WorkflowConnector {
            [Description("SMART_ID_RSS_VNeID")]
            CONNECTOR_VNEID
        }

        public enum ValidityPeriodUnitTypeDisplay {
            [GPALangDescriptionAttributeHelper("Unknown")]
            Unknown,
            [GPALangDescriptionAttributeHelper("Month")]
            Month,
            [GPALangDescriptionAttributeHelper("Yearly")]
            Year,
        }

        public enum DocumentType {
            [Description("CITIZEN-IDENTITY-CARD")]
            CITIZEN_ID_CARD,
            [Description("CITIZEN_CARD")]
            CITIZEN_CARD,
        }

        public enum LevelOfAssurance {
            [Description("ADVANCED_ELECTRONIC")]
            ADVANCED_ELECTRONIC = 0
        }

        #endregion

        #region Extensions

        public enum MimeType {
            [Description("pdf")]
            PDF,
            [Description("png")]
            PNG
        }

        #endregion
    }
}
