/*
 * Decides whether an app-level action such as logout, exit or hide-to-tray may go ahead while a
 * TrustedSIC signing interaction is on screen. A login screen registers a context object, held
 * only by weak reference. CanExecuteAsync and the PrepareApplicationExit methods read that
 * context's HasActiveTrustedSICSigning and ApplicationGuardState, then allow the action, block it,
 * or ask the user in a modal dialog before cancelling the signing. All three entry points share
 * one single-permit semaphore taken with zero wait, so a second concurrent request is refused
 * rather than queued. A separate completion-source handshake lets one caller begin a wait, another
 * report that the exit deep link arrived, and a third await it for up to ten seconds.
 */
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.General;
using ValleVia.Views.Dialogs;
using log4net;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.Services
{
    /// <summary>
    /// 應用程式全域動作防護服務。
    /// <para>
    /// 此服務負責集中判斷目前應用程式是否可執行特定 ApplicationAction，
    /// 並將 ApplicationGuardState 與 GPAGUIEnum.ApplicationAction 組合後，
    /// 顯示對應的提示或確認畫面。
    /// </para>
    /// 
    /// <para>
    /// 為解決舊版 UI 狀態（如 AnimationStatePage）存在多個獨立狀態旗標、
    /// 結束流程與導頁邏輯容易互相牽動的問題，本服務將全域狀態收斂為 ApplicationGuardState：
    /// <para>- NONE</para>
    /// <para>- TRUSTED_SIC_CANCELABLE</para>
    /// <para>- TRUSTED_SIC_NON_CANCELABLE</para>
    /// </para>
    /// 
    /// <para>
    /// 目前採取高優先級 Guard 設計，集中處理「是否允許執行結束程式」與「如何提示使用者」，
    /// 未來若要將 if/else 防護集中處理，可延伸此服務，將
    /// Logout / QuitApplication / HideToTray 等流程改為先統一呼叫 Guard。
    /// </para>
    /// </summary>
    public sealed class GPAApplicationActionGuardService : GPAIApplicationActionGuard
    {
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAApplicationActionGuardService)));

        /// <summary>
        /// 應用程式動作防護服務單例。
        /// 使用 ApplicationActionGuardService.Instance 取得同一份防護服務實例。
        /// </summary>
        public static GPAApplicationActionGuardService Instance { get; }
            = new GPAApplicationActionGuardService();

        /// <summary>
        /// Guards every read and write of _trustedSICContext, so registration, unregistration and
        /// lookups from different threads see one consistent reference.
        /// </summary>
        private readonly object _contextLock = new();

        /// <summary>
        /// One permit, always taken with a zero timeout in CanExecuteAsync and in both
        /// PrepareApplicationExit methods; a call that arrives while another holds it gets BLOCKED
        /// or false at once instead of waiting, for example while a guard dialog is still open.
        /// </summary>
        private readonly SemaphoreSlim _guardLock = new(1, 1);

        /// <summary>
        /// Weak so the registered screen can still be collected; once it is collected, lookups
        /// return null and every guard treats that as no active signing.
        /// </summary>
        private WeakReference<GPAITrustedSICGuardContext> _trustedSICContext;

        /// <summary>
        /// Reads through GetTrustedSICContext; comparing with true turns a missing or collected
        /// context into false rather than null.
        /// </summary>
        public bool HasActiveTrustedSICSigning
        {
            get
            {
                GPAITrustedSICGuardContext context = GetTrustedSICContext();
                return  context?.HasActiveTrustedSICSigning == true;
            }
        }

        /// <summary>
        /// Guards _trustedSICExitDeepLinkTcs; a non-null value means a wait has begun and has not
        /// yet been consumed or cleared.
        /// </summary>
        private readonly object _trustedSICExitLock = new();

        private TaskCompletionSource<bool> _trustedSICExitDeepLinkTcs;

        /// <summary>
        /// True from BeginWaitTrustedSICExitDeepLink until WaitTrustedSICExitDeepLinkAsync finishes
        /// by receipt or timeout, or until the pending source is dropped.
        /// </summary>
        public bool IsWaitingTrustedSICExitDeepLink
        {
            get
            {
                lock (_trustedSICExitLock)
                {
                    return _trustedSICExitDeepLinkTcs != null;
                }
            }
        }

        /// <summary>
        /// Private so Instance stays the only instance and all callers share the same locks and
        /// registered context.
        /// </summary>
        private GPAApplicationActionGuardService()
        {
        }

        /// <summary>
        /// 註冊目前可供防護服務查詢狀態的 TrustedSIC 上下文。
        /// <para>
        /// 預期由登入畫面（AnimationStatePage）在進入可顯示登入互動元件時註冊，
        /// 並於登入互動元件卸載或登出完成時取消註冊。
        /// </para>
        /// <para>
        /// ApplicationActionGuardService 只保存 WeakReference，不延長登入畫面的生命週期。
        /// </para>
        /// </summary>
        /// <param name="context">目前可供防護服務查詢狀態的 TrustedSIC 上下文</param>
        public void RegisterTrustedSICContext(GPAITrustedSICGuardContext context)
        {
            ArgumentNullException.ThrowIfNull(context);
            lock (_contextLock)
            {
                // A new registration replaces any earlier one; only one context is tracked at a
                // time.
                _trustedSICContext = new WeakReference<GPAITrustedSICGuardContext>(context);
            }
            Logger.Debug($"REGISTER TRUSTED SIC GUARD CONTEXT TYPE=[{context.GetType().Name}]");
        }

        /// <summary>
        /// 取消註冊 TrustedSIC 上下文。
        /// <para>
        /// 應由登入畫面在收回登入互動元件時呼叫。
        /// 若目前註冊的上下文不是同一個實例，則不進行任何變更（避免誤刪關鍵來源）。
        /// </para>
        /// <para>
        /// ApplicationActionGuard 採 WeakReference 設計，此方法用於「主動清理」來源註冊，
        /// 避免過期來源造成查詢誤判。
        /// </para>
        /// </summary>
        /// <param name="context">要取消註冊的 TrustedSIC 上下文。</param>
        public void UnregisterTrustedSICContext(GPAITrustedSICGuardContext context)
        {
            ArgumentNullException.ThrowIfNull(context);

            lock (_contextLock)
            {
                if (_trustedSICContext == null)
                {
                    return;
                }

                // If the target has been collected, the stale reference is dropped no matter which
                // context was passed in.
                if (!_trustedSICContext.TryGetTarget(out GPAITrustedSICGuardContext currentContext))
                {
                    _trustedSICContext = null;
                    return;
                }

                // Identity comparison: a screen that unregisters late cannot remove a newer
                // context registered after it.
                if (ReferenceEquals(currentContext, context))
                {
                    _trustedSICContext = null;
                    Logger.Debug($"UNREGISTER TRUSTED SIC GUARD CONTEXT");
                }
            }
        }

        /// <summary>
        /// 取得目前登入畫面與 TrustedSIC 登入狀態的快照。
        /// <para>
        /// ApplicationActionGuardService 透過此方法查詢 ApplicationGuardState，
        /// 不直接依賴登入畫面元件。
        /// </para>
        /// </summary>
        /// <returns></returns>
        private GPAITrustedSICGuardContext GetTrustedSICContext()
        {
            lock (_contextLock)
            {
                if (_trustedSICContext == null)
                {
                    return null;
                }

                // The strong reference returned here keeps the context alive while the caller uses
                // it, so it cannot be collected midway through a check.
                if (_trustedSICContext.TryGetTarget(out GPAITrustedSICGuardContext context))
                {
                    return context;
                }

                return null;
            }
        }

        /// <summary>
        /// 檢查指定的應用程式動作是否允許執行，並根據目前狀態顯示提示或確認畫面。
        /// 使用 NavigationService 將提示或確認畫面顯示在目前主畫面上。
        /// </summary>
        /// <param name="action">目前要查詢的應用程式動作</param>
        /// <param name="navigationService">主導覽服務，用於將提示或確認畫面顯示在目前主畫面上</param>
        /// <returns>回傳 ApplicationGuardResult，告知呼叫端此次動作是否允許繼續執行</returns>
        public async Task<ApplicationGuardResult> CanExecuteAsync(ApplicationAction action, GPANavigationService navigationService)
        {
            // A zero-timeout WaitAsync returns false at once when the permit is held, so
            // overlapping actions get BLOCKED rather than stacking dialogs.
            if (!await _guardLock.WaitAsync(millisecondsTimeout: 0))
            {
                Logger.Debug($"APPLICATION ACTION GUARD BUSY " +$"ACTION=[{action}]");
                return ApplicationGuardResult.BLOCKED;
            }

            try
            {
                GPAITrustedSICGuardContext context = GetTrustedSICContext();

                // 若 context 為 null 表示：
                //   - 目前沒有 TrustedSIC 登入互動元件
                //   - AnimationStatePage 已卸載
                //   - 或沒有處於可顯示 TrustedSIC 簽署狀態
                if (context == null)
                {
                    return ApplicationGuardResult.ALLOWED;
                }

                // A registered but idle screen has nothing to guard, so the action goes through
                // without a dialog.
                if (!context.HasActiveTrustedSICSigning)
                {
                    return ApplicationGuardResult.ALLOWED;
                }

                Logger.Debug($"APPLICATION ACTION GUARD " +
                    $"ACTION=[{action}] " +
                    $"STATE=[{context.ApplicationGuardState}]");

                // Worked cases: CANCELABLE with the user confirming and the cancel succeeding
                // gives ALLOWED_AFTER_CANCEL_TRUSTED_SIC. A declined dialog or a failed cancel
                // gives BLOCKED. NON_CANCELABLE shows the block dialog and gives BLOCKED. NONE or
                // any unlisted state gives ALLOWED.
                switch (context.ApplicationGuardState)
                {
                    case ApplicationGuardState.TRUSTED_SIC_CANCELABLE:
                        // Runs a modal dialog on the UI thread while the semaphore is still held;
                        // any result other than CONFIRM, including NONE from a dialog closed
                        // without a choice or one that failed, counts as a refusal.
                        DialogResultType? resultGuard = ShowGuardDialog(
                            navigationService,
                            GetCancelableDialogAction(action)
                        );
                        if (resultGuard != DialogResultType.CONFIRM)
                        {
                            return ApplicationGuardResult.BLOCKED;
                        }

                        // 等待 SIC DeepLink Received
                        bool waitTrustedSICExitCallback = action == ApplicationAction.EXIT_APPLICATION;

                        // Only EXIT_APPLICATION starts the deep-link wait. It starts before the
                        // cancel is requested, and the failed-cancel path below undoes it under
                        // the same condition.
                        if (waitTrustedSICExitCallback)
                        {
                            GPADeepLinkService.BeginWaitTrustedSICExitCallback();
                        }

                        // The context performs the cancel itself; its boolean result alone chooses
                        // between the allowed branch and the blocked branch.
                        bool isCanceled = await context.CancelTrustedSICSigningAsync(
                            TrustedSICCancelReason.USER_CANCEL
                        );

                        if (isCanceled)
                        {
                            // HideToTray 因需返回 TrustedSIC 登入管理介面，
                            // 不可將 HasTrustedSIC 直接改為 false，
                            // 否則會導致畫面直接前往 LicenseEntryPage，無法再匯入憑證。
                            if (NeedRestoreTrustedSICManagement(action))
                            {
                                // 使用者已確認取消 TrustedSIC 簽署的情況下，回到 App 管理中心
                                await context.ReturnTrustedSICToManagementAsync();
                            }
                            // Reached for every action whose cancel succeeded. HIDE_TO_TRAY and
                            // CHECK_FOR_UPDATE have first been returned to TrustedSIC management;
                            // LOGOUT and EXIT_APPLICATION have not.
                            return ApplicationGuardResult.ALLOWED_AFTER_CANCEL_TRUSTED_SIC;
                        }
                        else
                        {
                            // 等待 SIC DeepLink Received 取消
                            if (waitTrustedSICExitCallback)
                            {
                                // Paired with the BeginWaitTrustedSICExitCallback call above, and
                                // guarded by the same EXIT_APPLICATION condition.
                                GPADeepLinkService.CancelWaitTrustedSICExitCallback();
                            }

                            // 如果取消失敗，還是可能是筆觸碰 TSIC 應關閉動畫但沒按中間 X 的狀況
                            // 此時需要嘗試進行後續是否還有 HasTrustedSIC 的動作，有的話就強行關閉動畫，然後進入一般登入畫面
                            if (context.ApplicationGuardState == ApplicationGuardState.TRUSTED_SIC_NON_CANCELABLE)
                            {
                                // Animation is still Non-cancel 
                                ShowGuardDialog(
                                    navigationService,
                                    GPAGUIEnum.DialogAction.BLOCK_APP_ACTION_WHILE_SIGNING_TRUSTED_SIC
                                );
                            }
                            // A failed cancel blocks the action whether or not the second dialog
                            // was shown; the state is read again after the await because the
                            // cancel attempt may have changed it.
                            return ApplicationGuardResult.BLOCKED;

                        }

                    // A non-cancelable signing is not interrupted here; the user gets a dialog
                    // whose result is ignored.
                    case ApplicationGuardState.TRUSTED_SIC_NON_CANCELABLE:
                        // 簽署非 cancelable 時禁止結束應用程式
                        ShowGuardDialog(
                            navigationService,
                            GPAGUIEnum.DialogAction.BLOCK_APP_ACTION_WHILE_SIGNING_TRUSTED_SIC
                        );
                        return ApplicationGuardResult.BLOCKED;

                    case ApplicationGuardState.NONE:
                    // NONE and any state not listed fall through to ALLOWED here, whereas
                    // PrepareApplicationExitAsync returns false for unlisted states.
                    default:
                        return ApplicationGuardResult.ALLOWED;
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from the dialog, the cancel or the return to management,
                // blocks the action instead of letting it proceed.
                Logger.Error(ex);
                return ApplicationGuardResult.BLOCKED;
            }
            finally
            {
                // Released in finally, so an exception or early return never leaves the guard
                // permanently busy.
                _guardLock.Release();
            }
        }

        /// <summary>
        /// 判斷取消 TrustedSIC 簽署後，是否需要返回 TrustedSIC 登入管理介面。
        /// </summary>
        /// <param name="action">目前要執行的應用程式動作</param>
        /// <returns></returns>
        private static bool NeedRestoreTrustedSICManagement(GPAGUIEnum.ApplicationAction action)
        {
            // True only for HIDE_TO_TRAY and CHECK_FOR_UPDATE; for LOGOUT, EXIT_APPLICATION and
            // every other action the context is not asked to return to management.
            return action switch
            {
                GPAGUIEnum.ApplicationAction.HIDE_TO_TRAY => true,
                GPAGUIEnum.ApplicationAction.CHECK_FOR_UPDATE => true,
                _ => false
            };
        }

        /// <summary>
        /// Makes the same decision as PrepareApplicationExitAsync but logs at debug level and
        /// includes the state. It returns true when nothing is signing or the state is NONE, the
        /// cancel result when cancelable, and false when non-cancelable, busy or failing. It shows
        /// no dialog.
        /// </summary>
        public async Task<bool> PrepareApplicationExitAsyncBak()
        {
            if (!await _guardLock.WaitAsync(millisecondsTimeout: 0))
            {

                Logger.Debug($"PREPARE APPLICATION EXIT BLOCKED GUARD BUSY");
                return false;
            }
            try
            {
                GPAITrustedSICGuardContext context = GetTrustedSICContext();
                if (context == null || !context.HasActiveTrustedSICSigning)
                {
                    return true;
                }

                Logger.Debug($"PREPARE APPLICATION EXIT WITH TRUSTED SIC " +
                             $"STATE=[{context.ApplicationGuardState}]");

                switch (context.ApplicationGuardState)
                {
                    case GPAGUIEnum.ApplicationGuardState.NONE:
                        return true;

                    case GPAGUIEnum.ApplicationGuardState.TRUSTED_SIC_CANCELABLE:
                        return await context.CancelTrustedSICSigningAsync(GPAGUIEnum.TrustedSICCancelReason.USER_CANCEL);


                    case GPAGUIEnum.ApplicationGuardState.TRUSTED_SIC_NON_CANCELABLE:
                        Logger.Debug($"APPLICATION EXIT BLOCKED TRUSTED SIC SIGNING WAITING");
                        return false;

                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
            finally
            {
                _guardLock.Release();
            }
        }

        /// <summary>
        /// 結束程式前的 Prepare 流程。
        /// 
        /// <para>
        /// 關閉登入 TrustedSIC 的時機共有兩個：
        /// </para>
        /// <para>● 在這個 PrepareApplicationExit 函式中判斷</para>
        /// <para>● 在 CanExecuteAsync 函式時的對話框步驟，決定是否停止 TrustedSIC 簽署</para>
        /// 
        /// <para>
        /// 本方法嘗試停止 TrustedSIC 簽署，以避免程式結束時仍有登入簽署互動仍在運行。
        /// 若無法停止，則返回 false 以阻止結束程式作業。
        /// </para>
        /// <para>
        /// 新版主視窗關閉流程中，在使用者選 QUIT 按下後進入 AnimationStatePage，
        /// Guard 的判斷已先在按 QUIT 時發生。
        /// 此檢查是作為防呆保留，應於結束程式前仍需判斷是否需要關閉 TrustedSIC 登入簽章執行中的 UI。
        /// </para>
        /// </summary>
        /// <returns></returns>
        public async Task<bool> PrepareApplicationExitAsync()
        {
            // When the guard is busy this returns false with a warning, so an exit attempted while
            // a guard dialog is open is refused.
            if (!await _guardLock.WaitAsync(millisecondsTimeout: 0))
            {

                Logger.Warn($"PREPARE APPLICATION EXIT BLOCKED GUARD BUSY");
                return false;
            }
            try
            {
                GPAITrustedSICGuardContext context = GetTrustedSICContext();
                // No context, a collected context or no active signing means there is nothing to
                // stop, so the exit may proceed.
                if (context == null || !context.HasActiveTrustedSICSigning)
                {
                    return true;
                }

                // Unlike CanExecuteAsync, this asks for no confirmation: a cancelable signing is
                // cancelled directly, and the exit proceeds only if that cancel reports success.
                switch (context.ApplicationGuardState)
                {
                    case ApplicationGuardState.TRUSTED_SIC_CANCELABLE:
                        // TrustedSIC 可取消簽署時，可以進行 cancel TrustedSIC 繼續進行 application exit
                        bool canceled = await context.CancelTrustedSICSigningAsync(
                            TrustedSICCancelReason.USER_CANCEL);
                        return canceled;

                    case ApplicationGuardState.TRUSTED_SIC_NON_CANCELABLE:
                        // TrustedSIC 無法取消簽署時禁止進行 application exit
                        return false;

                    case ApplicationGuardState.NONE:
                        return true;

                    default:
                        // Unlisted states refuse the exit.
                        return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Any exception refuses the exit.
                return false;
            }
            finally
            {
                _guardLock.Release();
            }
        }

        /// <summary>
        /// 為響應 ApplicationGuardState 顯示對應的提示或確認畫面。
        /// 例如當 TrustedSIC 可取消簽署時，可根據目前的 ApplicationAction 顯示相應的提示或確認畫面。<br />
        /// 使用 NavigationService 將提示或確認畫面顯示在目前主畫面上。
        /// </summary>
        /// <param name="navigationService">主導覽服務，用於將提示或確認畫面顯示在目前主畫面上。</param>
        /// <param name="dialogAction">要顯示的對話框動作，根據目前的 ApplicationAction 與 ApplicationGuardState 决定。</param>
        /// <returns></returns>
        private DialogResultType? ShowGuardDialog(GPANavigationService navigationService, GPAGUIEnum.DialogAction dialogAction)
        {
            // Dialog windows need the UI thread. From any other thread the call is marshalled with
            // Dispatcher.Invoke, which blocks the caller until the dialog closes and hands back
            // its result.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                return Application.Current.Dispatcher.Invoke(() => ShowGuardDialogCore(navigationService, dialogAction));
            }
            else
                return ShowGuardDialogCore(navigationService, dialogAction);
        }

        private DialogResultType? ShowGuardDialogCore(GPANavigationService navigationService, GPAGUIEnum.DialogAction dialogAction)
        {
            try
            {
                // The dialog is a main dialog view model hosting a confirm view model; the title
                // set here is copied to the window title below.
                GPADialogActionCertSharedDataModel dataModel = new()
                {
                    DialogTitle = "GoPaperless Agent"
                };

                GPAMainDigalogViewModel mainDialogVM = new(
                    dataModel,
                    navigationService,
                    DialogAction.NONE
                );
                mainDialogVM.DialogModelBase.WindowTitle = dataModel.DialogTitle;

                // Owned by the main window and topmost so it stays in front; ShowDialog below
                // blocks until the window closes.
                GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService())
                {
                    DataContext = mainDialogVM,
                    Owner = Application.Current.MainWindow,
                    Topmost = true
                };

                // Starts as NONE and stays NONE if the window closes without the confirm view
                // model reporting a result, which the caller treats as a refusal.
                DialogResultType? dialogResultType = DialogResultType.NONE;

                // The confirm view model closes the window through CloseAction and reports the
                // chosen button through OnCloseResult, which writes into the captured local that
                // is read after ShowDialog returns.
                GPAConfirmViewModel confirmVM = new(navigationService, dialogAction)
                {
                    CloseAction = () => generalDialog.Close(),

                    OnCloseResult = (DialogResultType r) =>
                    {
                        dialogResultType = r;
                    }
                };

                mainDialogVM.NavigateToDialog(confirmVM);
                generalDialog.ShowDialog();
                return dialogResultType;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // If the dialog cannot be built or shown, NONE is returned, which CanExecuteAsync
                // treats as not confirmed.
                return DialogResultType.NONE;
            }
        }

        /// <summary>
        /// 根據目前的應用程式動作選擇要顯示的確認對話框動作，以支持 TrustedSIC 可取消簽署的情境。
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        private GPAGUIEnum.DialogAction GetCancelableDialogAction(GPAGUIEnum.ApplicationAction action)
        {
            // Picks the confirmation wording for each action; CHECK_FOR_UPDATE and any other
            // unlisted action share the generic app-action confirmation.
            return action switch
            {
                GPAGUIEnum.ApplicationAction.LOGOUT => GPAGUIEnum.DialogAction.CONFIRM_CANCEL_SIGN_TRUSTED_SIC_LOGOUT,
                GPAGUIEnum.ApplicationAction.EXIT_APPLICATION => GPAGUIEnum.DialogAction.CONFIRM_CANCEL_SIGN_TRUSTED_SIC_QUIT,
                // HideToTray 通常較 Logout / Quit 更常發生，使用獨立文案可讓使用者理解：
                // 取消 TrustedSIC 簽署後才能將 App 縮小到系統列。
                GPAGUIEnum.ApplicationAction.HIDE_TO_TRAY => GPAGUIEnum.DialogAction.CANCEL_TRUSTED_SIC_AND_HIDE_TO_TRAY,
                _ => GPAGUIEnum.DialogAction.CONFIRM_CANCEL_SIGN_TRUSTED_SIC_APP_ACTION
            };
        }

        // =========================================================
        // For UI.State Animation State Moving
        // =========================================================

        /// <summary>
        /// 開始等待 TrustedSIC Logout Callback 返回 SIC App
        /// <para>為實作重複確認機制而加的防呆機制</para>
        /// </summary>
        public void BeginWaitTrustedSICExitDeepLink()
        {
            lock (_trustedSICExitLock)
            {
                // Replaces any earlier source. RunContinuationsAsynchronously keeps awaiting code
                // from running inline inside Notify while Notify holds the lock.
                _trustedSICExitDeepLinkTcs = new TaskCompletionSource<bool>(
                    TaskCreationOptions.RunContinuationsAsynchronously);
            }
            Logger.Debug($"TRUSTED SIC EXIT DEEPLINK WAIT STARTED");
        }

        /// <summary>
        /// 成功接受 TrustedSIC Logout Callback 返回 SIC App
        /// </summary>
        public void NotifyTrustedSICExitDeepLinkReceived()
        {
            lock (_trustedSICExitLock)
            {
                // If no wait has started, a received deep link is ignored.
                if (_trustedSICExitDeepLinkTcs == null)
                    return;

                Logger.Debug($"TRUSTED SIC EXIT DEEPLINK RECEIVED");

                // 避免重複設置 TCS done 的防呆機制
                _trustedSICExitDeepLinkTcs.TrySetResult(true);
            }
        }

        /// <summary>
        /// 非同步等待 TrustedSIC Logout Callback Deeplink 確認是否返回 App 狀態
        /// </summary>
        /// <returns></returns>
        public async Task<bool> WaitTrustedSICExitDeepLinkAsync()
        {
            Task<bool> waitTask;

            lock (_trustedSICExitLock)
            {
                // The task is captured under the lock and awaited outside it, so Notify can take
                // the lock and complete the task.
                waitTask = _trustedSICExitDeepLinkTcs?.Task;
            }

            // With no wait in progress, this returns false at once.
            if (waitTask == null)
                return false;

            try
            {
                // Completes as soon as Notify sets the result, or throws TimeoutException after
                // ten seconds; the boolean carried by the task is not read, only its completion.
                await waitTask.WaitAsync(TimeSpan.FromSeconds(10d));
                return true;
            }
            catch (TimeoutException)
            {
                Logger.Warn($"TRUSTED SIC EXIT DEEPLINK WAIT TIMEOUT");
                return false;
            }
            finally
            {
                lock (_trustedSICExitLock)
                {
                    // Cleared on success and on timeout alike, so each Begin allows one wait and
                    // IsWaitingTrustedSICExitDeepLink turns false afterwards.
                    _trustedSICExitDeepLinkTcs = null;
                }
            }
        }

        /// <summary>
        /// 取消等待 TrustedSIC 退出確認消息
        /// </summary>
        private void CancelWaitTrustedSICExitDeepLink()
        {
            lock (_trustedSICExitLock)
            {
                // Drops the pending source without completing it; a wait already awaiting its task
                // still runs until its ten-second timeout.
                _trustedSICExitDeepLinkTcs = null;
            }
        }
    }

}
