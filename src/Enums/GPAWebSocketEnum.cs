/*
 * Holds enums for function identifiers and error codes. Their numbers are explicit and not
 * contiguous, so each member's value stays fixed regardless of its position.
 */
namespace ValleVia.Enums
{
    public class GPAWebSocketEnum
    {
        public enum GovFunctionId
        {
            UNKNOWN = -1,
            SIGN_XML = 1,
            SIGN_PDF = 2,
            SIGN_OFFICE = 3,
            SIGN_CMS = 4,
            SET_LICENSE = 6,
            CHECK_PLUGIN = 7,
            GET_LIST_CERTIFICATE = 37,
        }

        public enum GovErrorCode
        {
            /// <summary>
            /// SUCCESS is 0 while UNKNOWN is -1, so default(GovErrorCode) reads as SUCCESS.
            /// SUCCESS_WITHOUT_DATA is a separate value, so a test for SUCCESS alone does not match
            /// it.
            /// </summary>
            SUCCESS = 0,
            UNKNOWN = -1,
            SUCCESS_WITHOUT_DATA = 1,
            CAN_NOT_GET_CERT = 2,
            SIGN_FAILED = 3,
            CERT_NOT_FOUND_PRIVATE_KEY = 4,
            PAGE_NUMBER_TO_BE_SIGNED_NOT_FOUND = 6,
            SIGNATURE_PLACEMENT_PAGE_DOES_NOT_EXIST = 7,
            SIGN_XML_TAG_NOT_FOUND = 8,
            SIGNATURE_INVALID = 10,
            CANCELED_SIGN = 11,
            SIGN_DATA_EMPTY = 13,
        }
    }
}
