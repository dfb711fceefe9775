/*
 * Handles one signing request that arrives over the pipe from a client, identified by its client
 * id, while a loading indicator is shown. The request JSON is parsed into a VCSPKspRequest. If the
 * cert page is not the active view, only an INTERNAL_ERROR reply carrying the request's id goes
 * back to that client. Otherwise, the request's container name is mapped to a credential id
 * through the stored VCSP config, and the request details are copied into the shared TrustedSIC
 * model. TrustedSICSignInfoCommand is then run, and the main window is raised. Exceptions are
 * logged, and the loading indicator is always closed at the end.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using ValleVia.API.Request.Normal.Getway;
using ValleVia.API.Response.Normal.Getway;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using ValleVia.Models.Certificates;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Controls.TrustedSIC;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Windows;
using ValleVia.WebSocket.Payload.Request.Gov;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using ValleVia.Interfaces;
using ValleVia.PipeServer.Handle.VCSP;
using ValleVia.PipeServer.Payload.Request.Vcsp;
using static ValleVia.VCSP.VcspUtils;

namespace ValleVia.ViewModels.Controls.Certificate;

public partial class GPAMainCertViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>, GPAITrustedSICGuardContext
{
public async Task OnPipeMessageReceived(Guid clientId, string? request)
        {
            try
            {
                // The client id is stored before the page check, so it is recorded even when the
                // request is then rejected.
                if (SharedDataModel?.TrustedSICShareDataModel != null)
                    SharedDataModel.TrustedSICShareDataModel.PipeClientId = clientId;

                await GPAHelper.ShowLoadingAsync();
                await Task.Delay(100);

                // 1. Kiểm tra xem có đang ở trang CERT hay không (Kiểm tra VM hiện tại)
                if (GPAMainViewModel.SharedCurrentViewModel is not GPAMainCertViewModel)
                {
                    // NẾU KHÔNG Ở TRANG CERT:
                    // Gửi phản hồi lỗi 'INTERNAL_ERROR' về Bridge
                    if (!string.IsNullOrEmpty(request))
                    {
                        // The error reply needs the request's RequestId, so the payload is parsed
                        // even on the rejection path; an empty or null request gets no reply at
                        // all.
                        var requestObj = JsonConvert.DeserializeObject<VCSPKspRequest>(request);
                        if (requestObj != null)
                        {
                            await VcspKspResponseSender.SendErrorAsync(
                                clientId,
                                requestObj.RequestId,
                                VcspKspErrorCode.INTERNAL_ERROR,
                                "");
                        }
                    }

                    // Returning here still runs the finally block, so the loading indicator is
                    // closed on this path too.
                    return;
                }

                // Nếu vẫn ở trang cert signing, thực thi logic xử lý VCSP Request như cũ
                if (!string.IsNullOrEmpty(request))
                {
                    var requestObj = JsonConvert.DeserializeObject<VCSPKspRequest>(request);
                    if (requestObj != null)
                    {
                        if (SharedDataModel?.TrustedSICShareDataModel != null)
                            SharedDataModel.TrustedSICShareDataModel.SourceAppName = requestObj.AppName;

                        // Mapping dữ liệu request với vcsp container
                        var config = GPAVCSPHelper.Instance.LoadConfig();

                        var credentialId = string.Empty;
                        // If the config or its certStorage is missing or empty, credentialId stays
                        // empty and no certificate title is set.
                        if (config != null && config.certStorage != null)
                        {
                            if (config.certStorage.Count > 0)
                            {
                                foreach (var certInfo in config.certStorage)
                                {
                                    if (!string.IsNullOrEmpty(requestObj.Container) && !string.IsNullOrEmpty(certInfo.container))
                                    {
                                        // The comparison ignores case by upper-casing both sides,
                                        // so a request container "MyKey" matches a stored "MYKEY".
                                        // The break keeps the first matching entry in certStorage.
                                        if (requestObj.Container.ToUpper().Equals(certInfo.container.ToUpper()))
                                        {
                                            credentialId = certInfo.credentialId;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // When no container matched, SelectedCertTitle is left unchanged and keeps
                        // whatever value it held before.
                        var selectedModel = SharedDataModel?.Certificates?.FirstOrDefault(x => x.CredentialId == credentialId);
                        if (selectedModel != null)
                        {
                            if (SharedDataModel?.TrustedSICShareDataModel != null)
                                SharedDataModel.TrustedSICShareDataModel.SelectedCertTitle = selectedModel.IssuedTo + " - " + selectedModel.IssuerBy;
                        }

                        // These fields are what TrustedSICSignInfoCommand works from, so they are
                        // all filled in before the command is executed. TransactionCode reuses the
                        // same RequestId.
                        if (SharedDataModel?.TrustedSICShareDataModel != null)
                            SharedDataModel.TrustedSICShareDataModel.RequestId = requestObj.RequestId;
                        if (SharedDataModel?.TrustedSICShareDataModel != null)
                            SharedDataModel.TrustedSICShareDataModel.CredentialId = credentialId;
                        if (SharedDataModel?.TrustedSICShareDataModel != null)
                            SharedDataModel.TrustedSICShareDataModel.HashDataToBeSign = requestObj.HashValue;
                        if (SharedDataModel?.TrustedSICShareDataModel != null)
                            SharedDataModel.TrustedSICShareDataModel.Alorithm = requestObj.Algorithm;
                        if (SharedDataModel?.TrustedSICShareDataModel != null)
                            SharedDataModel.TrustedSICShareDataModel.HashAlorithm = requestObj.HashAlgorithm;
                        if (SharedDataModel?.TrustedSICShareDataModel != null)
                            SharedDataModel.TrustedSICShareDataModel.TransactionCode = requestObj.RequestId;

                        var dataModel = SharedDataModel;
                        if (dataModel != null)
                        {
                            var trustedModel = dataModel.TrustedSICShareDataModel;
                            if (trustedModel != null)
                            {
                                // RequestTime comes from the server clock, formatted with the
                                // DateMonthYearFull pattern and slash delimiters, and is awaited
                                // before the command runs.
                                trustedModel.RequestTime = await GPAHelper.GetServerTimeAndParseGMT7(GPAHelperEnum.DateTimePattern.DateMonthYearFull, GPAHelperEnum.DateTimeDelimiter.Slash);
                            }
                        }

                        // chạy command sign
                        this.TrustedSICSignInfoCommand.Execute(null);

                        // Đưa focus cho app MAIN
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // The window calls are wrapped in Dispatcher.Invoke because WPF
                            // windows may only be touched on the UI thread. After the awaits, this
                            // handler may be running on a different thread.
                            Application.Current.MainWindow!.Show();
                            Application.Current.MainWindow!.Activate();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a JSON payload that fails to parse, is only logged, and
                // no error reply is sent to the client in that case.
                Logger.Error(ex);
            }
            finally
            {
                // Runs on every exit path, whether success, early return or exception, so the
                // loading indicator opened at the start never stays open.
                await GPAHelper.CloseLoadingAsync();
            }
        }
}
