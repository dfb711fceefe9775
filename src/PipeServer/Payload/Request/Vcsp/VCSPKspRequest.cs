/*
 * Carries the fields of a KSP signing request. The constructor body runs after the property
 * initializers, so a new instance starts with Operation "SIGN", HashAlgorithm "SHA256" and AppName
 * "VCSP".
 */
using Newtonsoft.Json;

namespace ValleVia.PipeServer.Payload.Request.Vcsp
{
    public class VCSPKspRequest
    {

        public VCSPKspRequest()
        {
            RequestId = string.Empty;
            Operation = "SIGN";
            HashAlgorithm = "SHA256";
        }
        public string RequestId { get; set; } = string.Empty;
        public string Operation { get; set; } = string.Empty;
        public string Container { get; set; } = string.Empty;
        public string Algorithm { get; set; } = string.Empty;
        public string HashValue { get; set; } = string.Empty;
        public string? HashAlgorithm { get; set; }
        public string AppName { get; set; } = "VCSP";
    }
}
