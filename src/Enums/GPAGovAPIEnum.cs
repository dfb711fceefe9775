namespace ValleVia.Enums
{
    public class GPAGovAPIEnum
    {
        /// <summary>
        /// The function ids of a web portal's sign request, as GPAWebSocketEnum.GovFunctionId
        /// numbers them: XML packages, one PDF file, office files and CMS data.
        /// </summary>
        public enum GovFunctionIdResp
        {
            DOCUMENT_PACKAGE = GPAWebSocketEnum.GovFunctionId.SIGN_XML,
            ONE_FILE = GPAWebSocketEnum.GovFunctionId.SIGN_PDF,
            OFFICE = GPAWebSocketEnum.GovFunctionId.SIGN_OFFICE,
            CMS = GPAWebSocketEnum.GovFunctionId.SIGN_CMS,
            DRAFTING_PACKAGE = 5,
        }
    }
}
