/*
 * Holds the reply fields sent back for a KSP request. A new instance starts with Success false,
 * ErrorCode 0, empty RequestId and Signature, and ErrorMessage "Success", and
 * VcspKspResponseSender overwrites all of these.
 */
using Newtonsoft.Json;

namespace ValleVia.PipeServer.Payload.Response.Vcsp
{
    public class VCPSKspResponse
    {
        public VCPSKspResponse()
        {
            RequestId = string.Empty;
            Success = false;
            Signature = string.Empty;
            ErrorCode = 0;
            ErrorMessage = "Success";
        }
        public string RequestId { get; set; } = string.Empty;
        public bool Success {  get; set; }
        public string Signature {  get; set; }
        public uint ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

    }
}
