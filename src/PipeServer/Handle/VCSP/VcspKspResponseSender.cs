/*
 * Builds a VCPSKspResponse from an error code, message and optional signature, serializes it with
 * Newtonsoft.Json and sends it through the shared App.SinglePipeServer to the pipe client named by
 * a Guid. SendSuccessAsync and SendErrorAsync supply the code and message, then delegate to
 * SendResponseAsync. SendResponseAsync drops the reply with a warning when the client id is empty
 * or the server is absent.
 */
using ValleVia.Constants;
using ValleVia.Helpers;
using ValleVia.PipeServer.Payload.Response.Vcsp;
using ValleVia.ViewModels.Controls.TrustedSIC;
using log4net;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ValleVia.PipeServer.Handle.VCSP
{
    public class VcspKspResponseSender
    {
        private static readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPATrustedSICSignResultViewModel)));
        
        /// <summary>
        /// Callers can await this without a try/catch because every exception, including one from
        /// the send, is logged and swallowed. A failed reply therefore shows only in the log.
        /// </summary>
        public static async Task SendResponseAsync(
            Guid pipeClientId,
            string requestId,
            VcspKspErrorCode errorCode,
            string msg,
            string? signature = null)
        {
            try
            {
                if (pipeClientId == Guid.Empty)
                {
                    Logger.Warn(
                        $"VCSP KSP INVALID PIPE CLIENT ID " +
                        $"REQUEST_ID=[{requestId}]");

                    return;
                }

                if (App.SinglePipeServer == null)
                {
                    Logger.Warn(
                        $"VCSP KSP PIPE SERVER IS NULL " +
                        $"REQUEST_ID=[{requestId}]");

                    return;
                }

                // A null requestId becomes an empty string. Only a null msg gets the localized
                // system-error text, so an empty msg is sent as empty. ErrorCode carries the
                // enum's numeric value cast to uint.
                var response = new VCPSKspResponse
                {
                    RequestId = requestId ?? string.Empty,

                    Success = GPAPipeConstants.VCSP.IsSuccess(errorCode),

                    ErrorCode = (uint)errorCode,

                    ErrorMessage =
                        msg
                        ?? GPALanguagesHelper.Instance.Text["MsgSystemError"],

                    Signature =
                        signature ?? string.Empty
                };

                // SendAsync logs and returns for an unregistered or disconnected client, so a
                // reply to a client that has gone away is dropped without an exception.
                await App.SinglePipeServer.SendAsync(
                    pipeClientId,
                    JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        public static Task SendSuccessAsync(
            Guid pipeClientId,
            string requestId,
            string? signature = null)
        {
            return SendResponseAsync(
                pipeClientId,
                requestId,
                VcspKspErrorCode.SUCCESS,
                GPALanguagesHelper.Instance.Text["MsgBoxSignSuccess"],
                signature);
        }
        public static Task SendErrorAsync(
            Guid pipeClientId,
            string requestId,
            VcspKspErrorCode errorCode,
            string msg = "")
        {

            // An error reply must not carry the success code, so SUCCESS passed here is turned
            // into INTERNAL_ERROR. The signature is sent as empty.
            if (errorCode  == VcspKspErrorCode.SUCCESS)
            {
                errorCode = VcspKspErrorCode.INTERNAL_ERROR;
            }

            return SendResponseAsync(
                pipeClientId,
                requestId,    
                errorCode,
                msg,
                null);
        }
    }
}
