/*
 * Switches the certificate area between the Trusted SIC screens: a web page for management or
 * authorization, then signing info, signing waiting and signing result. The TrustedSIC command
 * reads the flow's current state from the shared data model and either shows the web page itself
 * or hands off to one of the three signing commands. Each screen change sets CurrentScreenCert,
 * clears the full-screen view, highlights the Trusted SIC navigation item and writes the new state
 * back, so the next TrustedSIC call resumes at the same step. The info and waiting steps start the
 * timeout, and the result step stops it. Any exception is logged, shown as a tray balloon, and the
 * loading indicator is closed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API;
using ValleVia.API.Request.Normal.TrustedSIC;
using ValleVia.API.Response.Normal;
using ValleVia.API.Response.Normal.TrustedSIC;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Bases;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.TrustedSIC;
using Wpf.Ui.Controls;
using System;
using System.Threading.Tasks;

namespace ValleVia.ViewModels.Controls.Certificate
{
	public partial class GPAMainCertViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>, GPAITrustedSICGuardContext
	{
		#region Other
		/// <summary>
		/// Expects param to be an object array whose first item is the URL and, in authorize mode,
		/// whose second item is the re-authorize flag; any other argument fails the cast and ends
		/// in the catch.
		/// </summary>
		[RelayCommand]
		private async Task TrustedSIC(object param)
		{
			try
			{
				// These checks throw into the catch, so a missing service shows the error balloon
				// here, while the other commands just return.
				System.ArgumentNullException.ThrowIfNull(_navigationService, nameof(_navigationService));
				System.ArgumentNullException.ThrowIfNull(SharedDataModel, nameof(SharedDataModel));

				object[] parameters = (object[])param;
				var currentUrl = parameters[0]?.ToString() ?? string.Empty;

				// When the state is null or matches no case, no screen changes and only the guard
				// state is logged.
				var currentState = SharedDataModel?.TrustedSICShareDataModel?.TrustedSICCurrentState;

				switch (currentState)
				{
					case GPAGUIEnum.TrustedSICCurrentState.WEBVIEW_MANAGEMENT:
						await GPAHelper.ShowLoadingAsync();

						// 已有 URL 時直接使用，否則呼叫 API 建立管理 URL
						if (!string.IsNullOrEmpty(currentUrl))
						{
							TrustedSICUrl = currentUrl;
						}
						else
						{
							// On a null or failed result the URL is cleared, except after an
							// expired refresh token, where TrustedSICUrl keeps its earlier value
							// and that page is loaded again.
							var viewModel = await GPAAPIManagement.TrustedSIC.Instance.CreateManagementUrlAysnc(true);
							if (viewModel == null)
							{
								TrustedSICUrl = string.Empty;
							}
							else
							{
								if (!viewModel.IsSuccess)
								{
									if (!viewModel.IsExpiredRefreshToken)
										TrustedSICUrl = string.Empty;
								}
								else
								{
									TrustedSICUrl = viewModel.ViewUrl ?? string.Empty;
								}
							}
						}

						// An empty URL, for example after a null API result, throws here before
						// the screen switches, and the catch reports a system error.
						System.ArgumentException.ThrowIfNullOrEmpty(TrustedSICUrl, nameof(TrustedSICUrl));

						// The webview view model is created once a screen and reused; the shared
						// WebView, which may still hold an earlier screen's page, navigates to the
						// new URL on every visit.
						if (_trustedSICWebviewVM == null)
						{
							_trustedSICWebviewVM = new GPATrustedSICWebviewViewModel(_navigationService, SharedDataModel, TrustedSICUrl, this);
						}
						GPAWebView2Service.Instance.Navigate(GPAWebView2Service.Instance.WebViewTrustedSIC, TrustedSICUrl);

						CurrentScreenCert = _trustedSICWebviewVM;
						FullScreenViewModel = null;
						IsShowingFullScreen = false;

						SetActiveNavigationItem(GPAGUIEnum.NavigationViewAction.TRUSTED_SIC);

						if (SharedDataModel?.TrustedSICShareDataModel != null)
							SharedDataModel.TrustedSICShareDataModel.TrustedSICCurrentState = GPAGUIEnum.TrustedSICCurrentState.WEBVIEW_MANAGEMENT;
						break;
					// Convert.ToBoolean turns a null string into false, accepts "True" or "False"
					// in any case, and throws on other text, which ends in the catch.
					case GPAGUIEnum.TrustedSICCurrentState.WEBVIEW_AUTHORIZE:
						// 授權模式：使用傳入的 URL
						bool isReAuthorize = Convert.ToBoolean(parameters[1]?.ToString());
						await GPAHelper.ShowLoadingAsync();
						TrustedSICUrl = currentUrl;

						if (_trustedSICWebviewVM == null)
						{
							_trustedSICWebviewVM = new GPATrustedSICWebviewViewModel(_navigationService, SharedDataModel, TrustedSICUrl, this);
						}

						// The reused view model gets the new URL, but the WebView only navigates
						// when re-authorizing; otherwise it keeps the page it already shows.
						_trustedSICWebviewVM.WebUrl = currentUrl;
						CurrentScreenCert = _trustedSICWebviewVM;
						FullScreenViewModel = null;
						IsShowingFullScreen = false;

						if (isReAuthorize)
							GPAWebView2Service.Instance.Navigate(GPAWebView2Service.Instance.WebViewTrustedSIC, currentUrl);

						SetActiveNavigationItem(GPAGUIEnum.NavigationViewAction.TRUSTED_SIC);

						if (SharedDataModel?.TrustedSICShareDataModel != null)
							SharedDataModel.TrustedSICShareDataModel.TrustedSICCurrentState = GPAGUIEnum.TrustedSICCurrentState.WEBVIEW_AUTHORIZE;
						break;
					// Each signing state goes to its own command, which sets the screen and the
					// state itself.
					case GPAGUIEnum.TrustedSICCurrentState.SIGNING_INFO:
						TrustedSICSignInfoCommand.Execute(null);
						break;
					case GPAGUIEnum.TrustedSICCurrentState.SIGNING_WAITING:
						TrustedSICSignWaitingCommand.Execute(null);
						break;
					case GPAGUIEnum.TrustedSICCurrentState.SIGNING_RESULT:
						TrustedSICSignResultCommand.Execute(null);
						break;
				}

				LogTrustedSICGuardState("TrustedSIC");
			}
			catch (Exception ex)
			{
				Logger.Error(ex);

				GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
				await GPAHelper.CloseLoadingAsync();
			}
		}

		[RelayCommand]
		private async Task TrustedSICSignInfo()
		{
			try
			{
				if (_navigationService == null || SharedDataModel == null)
					return;

				// A new info view model is built on every visit, unlike the web page view model,
				// which is reused.
				_trustedSICSignInfoVM = new GPATrustedSICSignInfoViewModel(_navigationService, SharedDataModel, this);
				CurrentScreenCert = _trustedSICSignInfoVM;
				FullScreenViewModel = null;
				IsShowingFullScreen = false;

				SetActiveNavigationItem(GPAGUIEnum.NavigationViewAction.TRUSTED_SIC);

				if (SharedDataModel?.TrustedSICShareDataModel != null)
					SharedDataModel.TrustedSICShareDataModel.TrustedSICCurrentState = GPAGUIEnum.TrustedSICCurrentState.SIGNING_INFO;

				// The timeout already starts on the info screen, before the waiting step restarts
				// it.
				StartTrustedSICTimeout();
				LogTrustedSICGuardState("TrustedSICSignInfo");
			}
			catch (Exception ex)
			{
				Logger.Error(ex);

				GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
				await GPAHelper.CloseLoadingAsync();
			}
		}

		[RelayCommand]
		private async Task TrustedSICSignWaiting()
		{
			try
			{
				if (_navigationService == null || SharedDataModel == null)
					return;

				// Closes the loading indicator that an earlier step may have left open.
				await GPAHelper.CloseLoadingAsync();

				_trustedSICSignWaitingVM = new GPATrustedSICSignWaitingViewModel(_navigationService, SharedDataModel, this);
				CurrentScreenCert = _trustedSICSignWaitingVM;
				FullScreenViewModel = null;
				IsShowingFullScreen = false;

				SetActiveNavigationItem(GPAGUIEnum.NavigationViewAction.TRUSTED_SIC);

				if (SharedDataModel?.TrustedSICShareDataModel != null)
					SharedDataModel.TrustedSICShareDataModel.TrustedSICCurrentState = GPAGUIEnum.TrustedSICCurrentState.SIGNING_WAITING;

				// 進入等待狀態時啟動超時計時器
				var currentSession = SharedDataModel?.TrustedSICShareDataModel;
				// The timer, session ID and countdown are set only when the shared Trusted SIC
				// model exists; without it the waiting screen shows with no timeout running.
				if (currentSession != null)
				{
					// 重新啟動超時計時器
					StartTrustedSICTimeout();
					
					// 設置 Session ID 防止幽靈計時器
					currentSession.TrustedSICSessionId = Guid.NewGuid();
					currentSession.TrustedSICSessionStartedTime = DateTime.Now;
					
					// 初始化倒數計時（300 秒）
					currentSession.TrustedSICTimeoutSeconds = 300;
					currentSession.UpdateTrustedSICCountdown(currentSession.TrustedSICTimeoutSeconds);
				}

				LogTrustedSICGuardState("TrustedSICSignWaiting");
			}
			catch (Exception ex)
			{
				Logger.Error(ex);

				GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
				await GPAHelper.CloseLoadingAsync();
			}
		}

		/// <summary>
		/// Uses the given result view model when one is passed in, and otherwise builds a default
		/// one. The signing has ended here, so its session timer is stopped.
		/// </summary>
		[RelayCommand]
		private async Task TrustedSICSignResult(GPATrustedSICSignResultViewModel? signResultViewModel)
		{
			try
			{
				// Stopped before the null checks, so the timer halts even when the method returns
				// early.
				_trustedSICTimeoutService.Stop();

				if (_navigationService == null || SharedDataModel == null)
					return;

				// A passed-in view model is shown as it is; only when none is given is a default
				// one built from this screen's services.
				_trustedSICSignResultVM = signResultViewModel ?? new GPATrustedSICSignResultViewModel(_navigationService, SharedDataModel, this);

				CurrentScreenCert = _trustedSICSignResultVM;
				FullScreenViewModel = null;
				IsShowingFullScreen = false;

				SetActiveNavigationItem(GPAGUIEnum.NavigationViewAction.TRUSTED_SIC);

				if (SharedDataModel?.TrustedSICShareDataModel != null)
					SharedDataModel.TrustedSICShareDataModel.TrustedSICCurrentState = GPAGUIEnum.TrustedSICCurrentState.SIGNING_RESULT;

				LogTrustedSICGuardState("TrustedSICSignResult");
			}
			catch (Exception ex)
			{
				Logger.Error(ex);

				GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
				await GPAHelper.CloseLoadingAsync();
			}
		}
		#endregion
	}
}
