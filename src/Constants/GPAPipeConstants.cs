using ValleVia.PipeServer.Handle.VCSP;

namespace ValleVia.Constants
{
    public class GPAPipeConstants
    {
        /// <summary>
        /// Pipe name, defaults and result messages for the VCSP signing pipe.
        /// </summary>
        public class VCSP
        {
            /** VCSP pipe name */
            public const string VCSP_PIPE_NAME = "telvalio_valrozo_v1_mgr";
            /** Default sign operation (SIGN) */
            public const string DEFAULT_OPERATION = "SIGN";
            /** default hash algorithm (SHA256) */
            public const string DEFAULT_HASH_ALG = "SHA256";
            /** Default application name (VCSP) */
            public const string DEFAULT_APP_NAME = "VCSP";
            /** Response message: Success */
            public const string ERR_MSG_SUCCESS = "Success";
            /** Response message: Sign failed */
            public const string ERR_MSG_SIGN_FAIL = "Fail";
            /** Response message: Internal system error */
            public const string ERR_MSG_INTERNAL_ERROR = "Internal error";
            /** Response message: Signing timed out */
            public const string ERR_MSG_SIGN_TIMEOUT = "Timeout";
            /** Response message: Signing rejected */
            public const string ERR_MSG_SIGN_REJECTED = "Rejected";
            
            /// <summary>
            /// Only SUCCESS counts as success. Every other code is a failure.
            /// </summary>
            public static bool IsSuccess(VcspKspErrorCode errorCode)
            {
                return errorCode == VcspKspErrorCode.SUCCESS;
            }

            /// <summary>
            /// Maps each code to its response message. Any unlisted code gets the internal-error
            /// message.
            /// </summary>
            public static string GetErrorMessage(VcspKspErrorCode errorCode)
            {
                return errorCode switch
                {
                    VcspKspErrorCode.SUCCESS => ERR_MSG_SUCCESS,
                    VcspKspErrorCode.SIGN_FAIL => ERR_MSG_SIGN_FAIL,
                    VcspKspErrorCode.INTERNAL_ERROR => ERR_MSG_INTERNAL_ERROR,
                    VcspKspErrorCode.SIGN_TIMEOUT => ERR_MSG_SIGN_TIMEOUT,
                    VcspKspErrorCode.SIGN_REJECTED => ERR_MSG_SIGN_REJECTED,
                    _ => ERR_MSG_INTERNAL_ERROR
                };
            }
        }
    }       
}
