/*
 * Answers JSON requests that arrive on the WebSocket server and hands signing work to view models.
 * The constructor subscribes OnMessageReceived to the server's MessageReceived event. Each message
 * is parsed into a GPAWebSocketGovBaseReq and stored on the current view model. Its callback name
 * is remembered in GovFuncCallBack. Then its FunctionId either gets an immediate reply sent to the
 * sender's id, or is broadcast as a GOV_SIGN message through WeakReferenceMessenger. Later,
 * SendErrorSignGov and SendCanceledSignGov reply using the remembered callback. Every reply has
 * the form "payload*callback".
 */
using System;
using ValleVia.ViewModels.Windows;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.WebSocket.Payload.Request.Gov;
using ValleVia.WebSocket.Payload.Response.Gov;
using ValleVia.WebSocket.Server;
using Newtonsoft.Json;
using log4net;
using CommunityToolkit.Mvvm.Messaging;

namespace ValleVia.WebSocket.Handle.Gov;

public class GPAWebSocketGovHandler
{
    #region Field(s)

    private GPAWebsocketServer _websocketServer;

    #endregion

    #region Shared Logger(s)

    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAWebSocketGovHandler)))!;

    #endregion

    #region Function CallBack

    /// <summary>
    /// Holds the callback of the most recently parsed message. Error and cancel replies therefore
    /// answer whichever request arrived last, and before any request arrives the suffix is just
    /// "*".
    /// </summary>
    public string GovFuncCallBack { get; private set; } = string.Empty;

    public GPAWebSocketGovHandler(GPAWebsocketServer websocketServer)
    {
        // The handler stays subscribed for the life of the server, because no unsubscribe appears
        // here.
        _websocketServer = websocketServer;

        // WebSocket message receive handler
        _websocketServer.MessageReceived += OnMessageReceived;

    }

    #endregion

    #region Method(s)

    private void OnMessageReceived(string id, string message)
    {
        try
        {
            if (_websocketServer is null)
            {
                throw new NullReferenceException("WEBSOCKET SERVER IS NULL");
            }

            if (!string.IsNullOrEmpty(message))
            {
                // Anything thrown inside this block is swallowed without logging, including a JSON
                // parse failure, a send failure or an exception from a messenger recipient. Only
                // the null-server check reaches Logger.Error.
                try
                {
                    // A message of literal "null" deserializes to null and is skipped silently.
                    var responseJson = JsonConvert.DeserializeObject<GPAWebSocketGovBaseReq>(message);
                    if (responseJson is not null)
                    {
                        // The request is stored on the shared view model before dispatch, so
                        // recipients of the GOV_SIGN message can read it from there.
                        var currentViewModel = GPAMainViewModel.SharedCurrentViewModel;
                        if (currentViewModel is not null)
                        {
                            currentViewModel.AppModelBase.WebSocketGovBaseReq = responseJson;
                        }
                        Logger.Debug($"<< RECEIVED FUNCTION ID {responseJson.FunctionId}");
                        // Overwritten on every parsed message, even for IDs that are answered
                        // immediately.
                        GovFuncCallBack = responseJson.FuncCallback;
                        switch (responseJson.FunctionId)
                        {
                            #region [2] - Gov Sign PDF

                            // Signing is not done here. The request is passed to the messenger's
                            // GOV_SIGN recipients, which later reply through SendErrorSignGov or
                            // SendCanceledSignGov.
                            case 2:
                            {
                                Logger.Debug("GOV SOCKET SENT SIGN PDF");

                                // Prepare data for sign
                                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.GOV_SIGN,responseJson));

                                break;
                            }


                            #endregion

                            #region [6] - Gov Send License
                            case 6:
                            {
                                // Example: with funcCallback "cb", the sender receives
                                // {"code":1,"error":"Set license success","data":""}*cb. Args and
                                // FuncCallback are null and therefore omitted, while the empty
                                // Data is still written.
                                var serverResponse = new GPAWebSocketGovBaseResp()
                                {
                                    Code = 1,
                                    Error = "Set license success",
                                    Data = string.Empty
                                };

                                _websocketServer.SendToClient(id, JsonConvert.SerializeObject(serverResponse) + $"*{responseJson.FuncCallback}");
                                break;
                            }

                            #endregion


                            #region [7] - Abort WebSocket

                            case 7:
                            {
                                // Replies with the plain text "1*" plus the callback, not JSON.
                                _websocketServer.SendToClient(id, $"{1}*{responseJson.FuncCallback}");
                                break;
                            }

                            #endregion


                            #region [37] Set option show list

                            case 37:
                            {
                                var serverResponse = new GPAWebSocketGovBaseResp()
                                {
                                    Code = 1,
                                    Error = "Set option show list successfully",
                                    Data = ""
                                };

                                _websocketServer.SendToClient(id, JsonConvert.SerializeObject(serverResponse) + $"*{responseJson.FuncCallback}");
                                break;
                            }

                            #endregion

                            // Any other ID is treated like 2. This includes -1, which is what the
                            // request model uses when functionID is absent.
                            default:
                            {
                                // FUNCTION ID tag isn't valid (Old style)
                                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.GOV_SIGN, responseJson));
                                break;
                            }
                        }
                    }

                }
                catch (Exception)
                {
                    // Skipped due to no JSON format or Un-implementation old WebSocket format - FormatException
                }

            }
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    public void SendToAll(string msg)
    {
        // Both send helpers go through the static GPAWebsocketServer.Instance, not the server
        // passed to the constructor.
        GPAWebsocketServer.Instance.SendToAll(msg);
    }

    public void SendToClient(string msg)
    {
        GPAWebsocketServer.Instance.SendToClient(msg);
    }

    /// <summary>
    /// Sends a failure reply with the given code, -1 by default, and the localized
    /// "MsgBoxSignError" text. Exceptions are logged and not rethrown.
    /// </summary>
    public void SendErrorSignGov(int errorCode = -1)
    {
        try
        {
            var serverResponse = new GPAWebSocketGovBaseResp()
            {
                Code = errorCode,
                Error = GPALanguagesHelper.Instance.Text["MsgBoxSignError"],
                Data = string.Empty
            };
            SendToClient(JsonConvert.SerializeObject(serverResponse) + $"*{GovFuncCallBack}");
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }

    }

    public void SendCanceledSignGov()
    {
        try
        {
            // Code 11 with empty error and data strings. Both are still serialized because they
            // are empty rather than null.
            var serverResponse = new GPAWebSocketGovBaseResp()
            {
                Code = 11,
                Error = String.Empty,
                Data = string.Empty
            };
            SendToClient(JsonConvert.SerializeObject(serverResponse) + $"*{GovFuncCallBack}");
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }

    }


    #endregion

}
