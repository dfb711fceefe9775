namespace ValleVia.Enums
{
    public class GPAGetwayEnum
    {
        /// <summary>
        /// The error codes a web portal gets when its document cannot be signed through the
        /// gateway, as GPAWebSocketEnum.GovErrorCode numbers them.
        /// </summary>
        public enum ErrorSignGov
        {
            ERROR_INVALID_DOCUMENT_PROPERTIES = GPAWebSocketEnum.GovErrorCode.SIGN_FAILED,
        }
    }
}
