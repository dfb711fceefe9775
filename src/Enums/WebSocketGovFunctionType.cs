namespace ValleVia.Enums
{
    /// <summary>
    /// What a web portal asks to sign, by the function id of its request (as
    /// GPAWebSocketEnum.GovFunctionId numbers them); only files on this computer are signed here.
    /// </summary>
    public enum WebSocketGovFunctionType
    {
        SIGN_XML = GPAWebSocketEnum.GovFunctionId.SIGN_XML,
        SIGN_FILES_ON_WINDOW = GPAWebSocketEnum.GovFunctionId.SIGN_PDF,
        SIGN_FILES_VGCA_USB = GPAWebSocketEnum.GovFunctionId.SIGN_OFFICE,
        SIGN_FILES_VNPT_CERTS_SOFT = GPAWebSocketEnum.GovFunctionId.SIGN_CMS,
        SIGN_URL = 5,
    }
}
