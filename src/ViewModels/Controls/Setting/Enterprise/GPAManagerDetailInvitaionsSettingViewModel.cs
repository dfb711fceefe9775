/*
 * Drives the enterprise invitation list: it loads one page at a time from the workflow API into
 * PagedInvitations, keeps paging counters and the selection in step with each load, and opens
 * modal dialogs for sending and deleting invitations. Paging, page-size changes, search and reload
 * all end in LoadPageAsync, and each passes on the active CurrentFilter, or a new one for a
 * search. The send and delete API calls run in Receive, when a ENTEPRISE_SEND_INVITATION or
 * ENTEPRISE_DELETE_INVITATION message arrives. The row per page and the last acted-on invitation
 * are kept in the selection cache, so a reload or a new instance restores them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Request.Normal.Workflow;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Controls.Setting;
using ValleVia.Models.Settings;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Setting.Enterprise;
using ValleVia.ViewModels.General;
using ValleVia.Views.Dialogs;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System.Collections.ObjectModel;
using System.Windows;
using static ValleVia.Enums.GPAMVVMEnum;
using static ValleVia.Enums.GPASettingsEnum;

namespace ValleVia.ViewModels.Controls.Setting.Enterprise
{
    public partial class GPAManagerDetailInvitaionsSettingViewModel : GPABaseViewModel, CommunityToolkit.Mvvm.Messaging.IRecipient<GPAMessageViewModelService>
    {
        /// <summary>
        /// Called by Cancel, and by DeleteInvitation before its dialog opens; when it is left null,
        /// both calls do nothing.
        /// </summary>
        public Action? CloseAction { get; set; }

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAManagerDetailInvitaionsSettingViewModel)));

        /// <summary>
        /// Display time in milliseconds for hints that show a server-supplied error message; the
        /// fixed localized hints use 5000.
        /// </summary>
        private readonly int TIMEOUT_SHOW_HINT = 10000;

        /// <summary>
        /// Passed to every dialog view model created here; SendInvitation and DeleteInvitation do
        /// nothing without it.
        /// </summary>
        private readonly GPANavigationService _navigationService;

        /// <summary>
        /// Shared with the dialog view models: SendInvitation fills its role list and selected
        /// role, and DeleteInvitation sets its SelectedInvitation before the dialog opens.
        /// </summary>
        [ObservableProperty]
        private GPASettingSharedDataModel _settingSharedDataModel;

        /// <summary>
        /// Reset to true at the start of each load, and set false when the API call fails, an
        /// exception is caught or the page comes back with no rows.
        /// </summary>
        [ObservableProperty]
        private bool? _readyShowData = true;

        /// <summary>
        /// Cleared only when an unfiltered load fails or returns nothing, so the search box stays
        /// visible after a search that finds no rows.
        /// </summary>
        [ObservableProperty]
        private bool? _isShowTxtSearch = true;

        /// <summary>
        /// Parameter values for Reload; Search builds a filter from SearchKeyword, and any other
        /// value loads without a filter.
        /// </summary>
        public const string COMMAND_PARAM_REFRESH = "Refresh";
        public const string COMMAND_PARAM_SEARCH = "Search";


        [ObservableProperty]
        private string? _searchKeyword;

        /// <summary>
        /// Rebuilt in place by LoadPageAsync (cleared and then refilled), so bindings keep the same
        /// collection instance.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GPASettingManageMemberInfoModel> _pagedInvitations = [];

        /// <summary>
        /// Has no NotifyPropertyChangedFor link, so OnSearchKeywordChanged raises its change
        /// notification by hand.
        /// </summary>
        public bool IsCanSearch => !string.IsNullOrEmpty(SearchKeyword);

        #region PAGINATION
        public const int DEFAULT_PAGE_SIZE = 5;

        /// <summary>
        /// The generated notifications keep the range text and paging buttons current when the page
        /// moves, but LoadPageAsync still raises them itself because TotalItems has no such links.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanPrev))]
        [NotifyPropertyChangedFor(nameof(CanNext))]
        [NotifyPropertyChangedFor(nameof(StartItem))]
        [NotifyPropertyChangedFor(nameof(EndItem))]
        private int _currentPage = 1;

        /// <summary>
        /// Ceiling of TotalItems / PageSize, so 0 when there are no items; CanNext is then false
        /// because CurrentPage stays at 1 or more.
        /// </summary>
        [ObservableProperty]
        private int _totalPages = 1;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanPrev))]
        [NotifyPropertyChangedFor(nameof(CanNext))]
        [NotifyPropertyChangedFor(nameof(StartItem))]
        [NotifyPropertyChangedFor(nameof(EndItem))]
        private int _pageSize = DEFAULT_PAGE_SIZE;

        [ObservableProperty]
        private int _totalItems = 0;

        [ObservableProperty]
        private ObservableCollection<int> pageSizeOptions = [5, 10, 20, 50, 100];

        /// <summary>
        /// The generated setter calls this only when the size really changes, so the constructor
        /// triggers a load only if the cached size differs from 5. The new size is saved to the
        /// cache and page 1 is loaded again with the current filter, because the old page number
        /// may no longer exist. The load runs without being awaited, and LoadPageAsync catches its
        /// own errors.
        /// </summary>
        partial void OnPageSizeChanged(int value)
        {
            _cacheService?.Set<int>("InvitationManagerRowPerPage", value);
            if(CurrentFilter == null) _ = LoadPageAsync(1);
            else _ = LoadPageAsync(1, CurrentFilter);
        }

        public bool CanPrev => CurrentPage > 1;
        public bool CanNext => CurrentPage < TotalPages;

        /// <summary>
        /// 1-based index of the first and last row shown: with 23 items, a page size of 5 and page
        /// 3, this gives 11 to 15; on page 5 it gives 21 to 23, since EndItem is capped at
        /// TotalItems.
        /// </summary>
        public int StartItem => TotalItems == 0 ? 0 : (CurrentPage - 1) * PageSize + 1;
        public int EndItem => TotalItems == 0 ? 0 : Math.Min(CurrentPage * PageSize, TotalItems);

        /// <summary>
        /// Clearing the keyword runs Reload with the Refresh parameter, which drops the filter and
        /// shows the full list from page 1 again without pressing search.
        /// </summary>
        partial void OnSearchKeywordChanged(string? value)
        {
            if(string.IsNullOrEmpty(value))
            {
                ReloadCommand.Execute(COMMAND_PARAM_REFRESH);
            }
            OnPropertyChanged(nameof(IsCanSearch));
        }

        /// <summary>
        /// Keeps the key "InvitationManagerRowPerPage" (row per page) and
        /// "InvitationManagerSelectedInvite" (last resent or deleted invitation) across loads.
        /// </summary>
        private GPAISelectionCacheService _cacheService;

        /// <summary>
        /// Null means the unfiltered list; paging and page-size changes pass it on, so a search
        /// stays active while the user moves between pages.
        /// </summary>
        [ObservableProperty]
        private GPAWorkflowGetEnterpriseInvitationDataObj? _currentFilter;
        #endregion


        [ObservableProperty]
        private GPASettingManageMemberInfoModel? _selectedInvitation;

        /// <summary>
        /// The cache service is assigned before PageSize is set, because setting PageSize can run
        /// OnPageSizeChanged, which writes to the cache and loads a page.
        /// </summary>
        public GPAManagerDetailInvitaionsSettingViewModel(
            GPANavigationService navigationService, GPASettingSharedDataModel sharedDataModel, ref GPAISelectionCacheService cacheService)
        {
            IsActive = true;
            _cacheService = cacheService;
            _navigationService = navigationService;
            SettingSharedDataModel = sharedDataModel;

            // cache
            int? currPerPage = _cacheService?.Get<int>("InvitationManagerRowPerPage");
            // Falls back to the default when there is no cache service (the null-conditional gives
            // null) or the cached size is zero or negative.
            if (currPerPage == null || currPerPage <= 0)
            {
                PageSize = DEFAULT_PAGE_SIZE;
            }
            else
            {
                PageSize = (int) currPerPage;
            }
        }

        /// <summary>
        /// Prepares and opens the modal send-invitation dialog; the invitation itself is sent later
        /// in Receive. If the navigation service or shared data is null, the method returns without
        /// showing the loading indicator.
        /// </summary>
        [RelayCommand]
        public async Task SendInvitation()
        {
            try
            {
                if(_navigationService != null && SettingSharedDataModel != null)
                {

                    await GPAHelper.ShowLoadingAsync();
                    // Roles are requested as page "1" with size "10", so at most that page of
                    // roles is offered in the dialog.
                    GPAWorkflowEnterpriseRolesDataResp enterpriseRolesResp = await GPAAPIManagement.Workflow.Instance.GetEnterpriseRolesAsync(false, "1", "10");

                    // A null response, null role list or empty role list is turned into an
                    // exception, so the catch block logs it, shows the failure hint and closes the
                    // loading indicator.
                    ArgumentNullException.ThrowIfNull(enterpriseRolesResp, nameof(enterpriseRolesResp));
                    ArgumentNullException.ThrowIfNull(enterpriseRolesResp.EnterpriseRoles, nameof(enterpriseRolesResp.EnterpriseRoles));

                    if(enterpriseRolesResp.EnterpriseRoles.Count == 0)
                    {
                        throw new Exception("LIST ENTERPRISE ROLES IS EMPTY");
                    }

                    SettingSharedDataModel.EnterpriseRoles?.Clear();
                    // The owner role is left out of the invitable roles, and the remaining roles
                    // are added in reverse order of the response.
                    foreach (GPAWorkflowGetEnterpriseRolesDataObj role in enterpriseRolesResp.EnterpriseRoles.Where(x => x.NameConverted != GPAAuthEnum.EnterpriseUserType.OWNER).Reverse())
                    {
                        SettingSharedDataModel.EnterpriseRoles?.Add(role);
                    }

                    // After the reverse, the default is the last non-owner role in the response;
                    // with no roles a new empty role object is used, so the property is never set
                    // to null here.
                    SettingSharedDataModel.SelectedEnterpriseRole = SettingSharedDataModel.EnterpriseRoles?.FirstOrDefault() ?? new();

                    GPAMainDigalogViewModel mainDialogVM = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.SEND_INVITATION);
                    GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                    {
                        DataContext = mainDialogVM,
                        Owner = Application.Current.MainWindow
                    };

                    // The dialog's CloseAction closes this dialog window, so the inner view model
                    // can close its host without a reference to it.
                    GPAManagerSendInvitationSettingViewModel sendEnterpriseMemberVM = new GPAManagerSendInvitationSettingViewModel(_navigationService, SettingSharedDataModel)
                    {
                        CloseAction = new Action(() => generalDialog.Close())
                    };

                    mainDialogVM.NavigateToDialog(sendEnterpriseMemberVM);

                    // The loading indicator covered only the roles call: a cancelled or closed
                    // dialog leaves nothing to wait for, and a sent invitation shows its own.
                    await GPAHelper.CloseLoadingAsync();
                    // ShowDialog blocks until the dialog closes, which is why the loading
                    // indicator is closed just before it.
                    generalDialog.ShowDialog();

                    return;
                }
            } catch (Exception err)
            {
                Logger.Error(err);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSendInvitaionFailed"], BalloonIcon.Error, 5000);
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Resends the selected invitation, and on success reloads the current page with the active
        /// filter. The finally block closes the loading indicator on every path, including the
        /// early return after a failed response.
        /// </summary>
        [RelayCommand]
        public async Task ResendInvitation()
        {
            await GPAHelper.ShowLoadingAsync();
            try
            {
                if(_navigationService == null || SelectedInvitation == null)
                {
                    throw new ArgumentNullException("NavigationService || SelectedInvitation IS NULL");
                }

                // Caching the selection before the call lets LoadPageAsync select the same row
                // again after the reload, if it is still on the page.
                _cacheService?.Set<GPASettingManageMemberInfoModel>("InvitationManagerSelectedInvite", SelectedInvitation);
                var resendInvitationResp = await GPAAPIManagement.Workflow.Instance.ResendEnterpriseInvitaion(SelectedInvitation.InvitationId);
                if(resendInvitationResp == null)
                {
                    throw new Exception("RESEND INVITAION API RESP IS NULL");
                }

                // An expired refresh token shows no hint at all. The three listed error codes show
                // the generic localized failure, any other code shows the server message (or the
                // generic text when the message is null), and a response with no code shows the
                // generic text.
                if(!resendInvitationResp.IsSuccess)
                {
                    if(!resendInvitationResp.IsExpiredRefreshToken)
                    {
                        string msgErr = resendInvitationResp.Message ?? GPALanguagesHelper.Instance.Text["MsgBoxSendInvitaionFailed"];
                        string? codeErr = resendInvitationResp.ErrorCode;
                        if(!string.IsNullOrEmpty(codeErr))
                        switch(codeErr)
                        {
                            case Constants.GPAAPIConstants.WorkflowEndpoints.ERROR_CODE_INVALID_SESSTION_ROLE:
                            case Constants.GPAAPIConstants.WorkflowEndpoints.ERROR_CODE_NOT_CONFIG_DATA_ERROR_CODE:
                            case Constants.GPAAPIConstants.WorkflowEndpoints.ERROR_CODE_NOT_CONFIG_DATA_ERROR_CODE_I:
                                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSendInvitaionFailed"], BalloonIcon.Error, 5000);
                                break;
                            default:
                                GPAHelper.ShowHintSystemtray(msgErr, BalloonIcon.Error, 5000);
                                break;
                        }
                        else
                        {
                            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSendInvitaionFailed"], BalloonIcon.Error, 5000);
                        }
                    }
                    return;
                }

                // The reload runs before the success hint, so a reload failure shows its own hint
                // and the success hint still follows.
                await LoadPageAsync(CurrentPage, CurrentFilter);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["ResendInvitation"], BalloonIcon.Info, 5000);
            } catch (Exception err)
            {
                Logger.Error(err);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxSendInvitaionFailed"], BalloonIcon.Error, 5000);
            }
            finally
            {
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Opens the delete confirmation dialog for SelectedInvitation; the API call happens in
        /// Receive. Missing prerequisites throw into the catch, which only logs, so the user sees
        /// no hint in that case.
        /// </summary>
        [RelayCommand]
        public void DeleteInvitation()
        {
            try
            {
                if(_navigationService != null && SelectedInvitation != null && SettingSharedDataModel != null)
                {
                    // Invokes this view's own close callback before the delete dialog is shown.
                    CloseAction?.Invoke();

                    GPAMainDigalogViewModel mainDialogVM = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.DELETE_INVITATION);
                    GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                    {
                        DataContext = mainDialogVM,
                        Owner = Application.Current.MainWindow
                    };

                    // Copied into the shared model because the delete view model receives only the
                    // navigation service and that model.
                    SettingSharedDataModel.SelectedInvitation = SelectedInvitation;

                    GPAManagerDeleteInvitationSettingViewModel deleteInvitationSettingVM = new(_navigationService, SettingSharedDataModel)
                    {
                        CloseAction = new Action(() => generalDialog.Close())
                    };

                    mainDialogVM.NavigateToDialog(deleteInvitationSettingVM);

                    generalDialog.ShowDialog();

                    return;
                }
                throw new ArgumentNullException("NavigationService || SelectedInvitation || SettingSharedDataModel IS NULL");
            } catch (Exception e)
            {
                Logger.Error(e);
            }
        }


        /// <summary>
        /// Enabled only while CanPrev is true; LoadPageAsync also clamps any page below 1 up to 1.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanPrev))]
        private async Task PrevPageAsync()
        {
            int targetPage = CurrentPage - 1;
            if(CurrentFilter != null) await LoadPageAsync(targetPage, CurrentFilter);
            else await LoadPageAsync(targetPage);
        }

        /// <summary>
        /// Enabled only while CanNext is true, that is, while CurrentPage is below TotalPages.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanNext))]
        private async Task NextPageAsync()
        {
            int targetPage = CurrentPage + 1;
            if (CurrentFilter != null) await LoadPageAsync(targetPage, CurrentFilter);
            else await LoadPageAsync(targetPage);
        }

        /// <summary>
        /// Concurrent execution is allowed so that OnSearchKeywordChanged can start a refresh while
        /// an earlier reload or search is still running. On success every path loads page 1, and a
        /// RELOAD_ALL_INVITATIONS message is then sent on the strong-reference messenger.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = true)]
        public async Task Reload(string? param)
        {
            try
            {
                if(!string.IsNullOrEmpty(param))
                {
                    switch(param)
                    {
                        // The filter is stored before the load, so later paging and page-size
                        // changes stay inside the search results.
                        case COMMAND_PARAM_SEARCH:
                            CurrentFilter = new()
                            {
                                SearchText= SearchKeyword
                            };
                            await LoadPageAsync(1, CurrentFilter);
                            break;
                        // Any parameter other than Search loads the full list, and the filter is
                        // cleared only after that load returns.
                        default:
                            await LoadPageAsync(1);
                            CurrentFilter = null;
                            break;
                    }
                }
                else
                {
                    await LoadPageAsync(1);
                    CurrentFilter = null;
                }
                StrongReferenceMessenger.Default.Send(new GPAMessageViewModelService(MessageType.RELOAD_ALL_INVITATIONS, new object()));
            }
            catch (Exception err)
            {
                Logger.Error(err);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], BalloonIcon.Error, 5000);
            }
        }

        [RelayCommand]
        public void Cancel()
        {
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Fetches one page with the current PageSize and rebuilds every page-related property from
        /// the response. Pages below 1 are changed to 1 before the request. TotalItems, TotalPages
        /// and CurrentPage are only changed on a successful response, so a failed load leaves the
        /// previous counters in place. The finally block closes the loading indicator on every
        /// path.
        /// </summary>
        public async Task LoadPageAsync(int page, GPAWorkflowGetEnterpriseInvitationDataObj? filterData = null)
        {
            try
            {
                ReadyShowData = true;
                IsShowTxtSearch = true;
                await GPALoadingViewModel.ShowOverlayAsync();

                if (page < 1) page = 1;

                var result = await GPAAPIManagement.Workflow.Instance.GetEnterpriseInvitationList(
                    page.ToString(),
                    PageSize.ToString(),
                    filterData);

                // On failure the data area is hidden, and the search box is hidden only when no
                // filter was used. A lost internet connection returns quietly with no error hint;
                // any other failure throws into the catch, which logs it and shows the load-failed
                // hint.
                if(!result.IsSuccess)
                {
                    ReadyShowData = false;
                    if(filterData == null)
                    {
                        IsShowTxtSearch = false;
                    }
                    if(result.IsDisconnectedInternet)
                    {
                        return;
                    }
                    throw new Exception("FAILED TO CALL PAGING API");
                }

                TotalItems = (int)result.TotalRecords;
                // For example, 23 records with a page size of 5 give ceiling(4.6) = 5 pages, and 0
                // records give 0 pages.
                TotalPages = (int)Math.Ceiling((double)TotalItems / PageSize);
                CurrentPage = page;

                PagedInvitations.Clear();
                // Row numbers go on from earlier pages: page 3 with a page size of 5 numbers its
                // rows 11, 12, 13 and so on.
                int startOrder = (page - 1) * PageSize + 1;
                foreach (var invite in result.EnterpriseInvitationData)
                {
                    string? createdAt = invite.CreatedAt;
                    if(!string.IsNullOrEmpty(createdAt))
                    {
                        // The ISO creation time is shown again as a day-month-year date with
                        // slashes; if parsing fails the raw string is kept, and a null or empty
                        // value becomes an empty string.
                        DateTime? createdAtDt = GPADateTimeHelper.Parse(createdAt, GPAHelperEnum.DateTimePattern.IsoDateTime, GPAHelperEnum.DateTimeDelimiter.Slash);
                        if (createdAtDt != null)
                        {
                            createdAt = GPADateTimeHelper.Format((DateTime)createdAtDt, GPAHelperEnum.DateTimePattern.DateMonthYearFull, GPAHelperEnum.DateTimeDelimiter.Slash);
                        }
                    }


                    // The alias is shown as the name when present, otherwise the username; only
                    // pending invitations get the delete action.
                    GPASettingManageMemberInfoModel settingManageMemberInfoModel = new()
                    {
                        NumericalOrder = startOrder++,
                        InvitationId = invite.Id,
                        CreatedDateTime = createdAt ?? string.Empty,
                        Email = invite.UserEmail ?? string.Empty,
                        FullName = invite.UsernameAlias ?? invite.Username,
                        InvitationsStatus = invite.StatusInvitationConverted,
                        IsShowDeleteInvite = invite.StatusInvitationConverted == InvitationsStatus.PENDING
                    };
                    PagedInvitations.Add(settingManageMemberInfoModel);
                }

                // The cached invitation is matched by InvitationId, so the row resent or deleted
                // last stays selected if it is on this page. Otherwise the first row is selected;
                // after a delete, the deleted id no longer matches, so the first row is taken.
                if (PagedInvitations.Any())
                {
                    // bind SelectedInvitation 
                    var selectedInvitationCache = _cacheService?.Get<GPASettingManageMemberInfoModel>("InvitationManagerSelectedInvite");
                    GPASettingManageMemberInfoModel? selectedInCurrentPage = null;
                    if (selectedInvitationCache != null)
                    {
                        selectedInCurrentPage = PagedInvitations.FirstOrDefault(x => x.InvitationId == selectedInvitationCache.InvitationId);
                    }

                    SelectedInvitation = selectedInCurrentPage ?? PagedInvitations.First();
                }
                else
                {
                    // reset selection
                    SelectedInvitation = null;
                    ReadyShowData = false;
                    if(filterData == null)
                    {
                        IsShowTxtSearch = false;
                    }
                }
                // TotalItems and TotalPages have no NotifyPropertyChangedFor links, so the derived
                // values are raised here. The paging commands are told to check CanPrev and
                // CanNext again, because those are their CanExecute conditions.
                OnPropertyChanged(nameof(SelectedInvitation));
                OnPropertyChanged(nameof(StartItem));
                OnPropertyChanged(nameof(EndItem));
                OnPropertyChanged(nameof(CanPrev));
                OnPropertyChanged(nameof(CanNext));
                PrevPageCommand.NotifyCanExecuteChanged();
                NextPageCommand.NotifyCanExecuteChanged();
            }
            catch (Exception err)
            {
                Logger.Error("LOAD PAGE FAILED", err);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadListInvitationFailed"], BalloonIcon.Error, 5000);
                ReadyShowData = false;
            }
            finally
            {
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Handles messages from the dialogs and from navigation. Each invitation case shows and
        /// closes its own loading indicator and catches its own errors; the outer catch only logs.
        /// Message types that are not listed are ignored.
        /// </summary>
        public async void Receive(GPAMessageViewModelService messageViewModelService)
        {
            try
            {
                switch (messageViewModelService.MessageType)
                {
                    case MessageType.ENTEPRISE_DELETE_INVITATION:
                        await GPAHelper.ShowLoadingAsync();
                        try
                        {
                            // Only a member-info payload is acted on, and any other payload falls
                            // through to the finally block. The payload is cached first so that
                            // the reload after deletion can match the selection by id.
                            if (messageViewModelService.Payload is GPASettingManageMemberInfoModel selectedInvitation)
                            {
                                _cacheService?.Set<GPASettingManageMemberInfoModel>("InvitationManagerSelectedInvite", selectedInvitation);

                                var respDeleteInvitation = await GPAAPIManagement.Workflow.Instance
                                    .DeleteEnterpriseInvitaion(selectedInvitation.InvitationId);

                                if (respDeleteInvitation == null)
                                {
                                    throw new Exception("RESP API DELETE INVITAION IS NULL");
                                }

                                // Failure handling matches ResendInvitation with the
                                // delete-specific localized text, but server messages stay on
                                // screen for TIMEOUT_SHOW_HINT instead of 5000 ms.
                                if(!respDeleteInvitation.IsSuccess)
                                {
                                    if(!respDeleteInvitation.IsExpiredRefreshToken)
                                    {
                                        string msgErr = respDeleteInvitation.Message ?? GPALanguagesHelper.Instance.Text["MsgBoxSendInvitaionFailed"];
                                        string? codeErr = respDeleteInvitation.ErrorCode;
                                        if(!string.IsNullOrEmpty(codeErr))
                                        switch(codeErr)
                                        {
                                            case Constants.GPAAPIConstants.WorkflowEndpoints.ERROR_CODE_INVALID_SESSTION_ROLE:
                                            case Constants.GPAAPIConstants.WorkflowEndpoints.ERROR_CODE_NOT_CONFIG_DATA_ERROR_CODE:
                                            case Constants.GPAAPIConstants.WorkflowEndpoints.ERROR_CODE_NOT_CONFIG_DATA_ERROR_CODE_I:
                                                GPAHelper.ShowHintSystemtray(
                                                    GPALanguagesHelper.Instance.Text["DeleteInvitationFailed"],
                                                    BalloonIcon.Error, 5000);
                                                break;
                                            default:
                                                GPAHelper.ShowHintSystemtray(
                                                    msgErr,
                                                    BalloonIcon.Error, TIMEOUT_SHOW_HINT);
                                                break;
                                        }
                                        else
                                        {
                                            GPAHelper.ShowHintSystemtray(
                                                    GPALanguagesHelper.Instance.Text["DeleteInvitationFailed"],
                                                    BalloonIcon.Error, 5000);
                                        }
                                    }
                                    return;
                                }

                                // Reloads the same page and filter after the delete, so the user
                                // stays where they were.
                                await LoadPageAsync(CurrentPage, CurrentFilter);

                                GPAHelper.ShowHintSystemtray(
                                    GPALanguagesHelper.Instance.Text["DeletedInvitation"],
                                    BalloonIcon.Info, 5000);
                            }
                        }
                        catch (Exception err)
                        {
                            Logger.Error(err);
                            GPAHelper.ShowHintSystemtray(
                                GPALanguagesHelper.Instance.Text["DeleteInvitationFailed"],
                                BalloonIcon.Error, 5000);
                        }
                        finally
                        {
                            await GPAHelper.CloseLoadingAsync();
                        }
                        break;

                    case MessageType.ENTEPRISE_SEND_INVITATION:
                        // The invitation request is built from the dialog view model's name and
                        // email and from the name of the role selected in its shared data.
                        if (messageViewModelService.Payload is GPAManagerSendInvitationSettingViewModel sendInvitationSettingVM)
                        {
                            await GPAHelper.ShowLoadingAsync();
                            try
                            {
                                if (sendInvitationSettingVM.SettingSharedDataModel != null)
                                {
                                    var agentInviteResp = await GPAAPIManagement.Workflow.Instance.EnterpriseAgentInvite(
                                        new GPAWorkflowEnterpriseInvitationDataReq
                                        {
                                            Username = sendInvitationSettingVM.FullName,
                                            UserEmail = sendInvitationSettingVM.Email,
                                            EnterpriseRole = sendInvitationSettingVM.SettingSharedDataModel?.SelectedEnterpriseRole?.Name
                                        }, false);

                                    // A null response is logged and shown as the generic send
                                    // failure, and the method returns without throwing.
                                    if (agentInviteResp == null)
                                    {
                                        Logger.Error("SEND AGENT INVITE RESP IS NULLL");
                                        GPAHelper.ShowHintSystemtray(
                                            GPALanguagesHelper.Instance.Text["MsgBoxSendInvitaionFailed"] ?? "",
                                            BalloonIcon.Error, 5000);
                                        return;
                                    }

                                    // The error code set differs from the resend and delete cases:
                                    // ERROR_CODE_NOT_CONFIG_DATA_ERROR takes the place of the
                                    // invalid-session-role code. An expired refresh token again
                                    // shows nothing.
                                    if (!agentInviteResp.IsSuccess)
                                    {
                                        if(!agentInviteResp.IsExpiredRefreshToken)
                                        {
                                            string msgErr = agentInviteResp.Message ?? GPALanguagesHelper.Instance.Text["MsgBoxSendInvitaionFailed"];
                                            string? codeErr = agentInviteResp.ErrorCode;
                                            if(!string.IsNullOrEmpty(codeErr))
                                            switch(codeErr)
                                            {
                                                case Constants.GPAAPIConstants.WorkflowEndpoints.ERROR_CODE_NOT_CONFIG_DATA_ERROR:
                                                case Constants.GPAAPIConstants.WorkflowEndpoints.ERROR_CODE_NOT_CONFIG_DATA_ERROR_CODE:
                                                case Constants.GPAAPIConstants.WorkflowEndpoints.ERROR_CODE_NOT_CONFIG_DATA_ERROR_CODE_I:
                                                    GPAHelper.ShowHintSystemtray(
                                                        GPALanguagesHelper.Instance.Text["MsgBoxSendInvitaionFailed"] ?? "",
                                                        BalloonIcon.Error, 5000);
                                                    break;
                                                default:
                                                    GPAHelper.ShowHintSystemtray(
                                                        msgErr,
                                                        BalloonIcon.Error, TIMEOUT_SHOW_HINT);
                                                    break;
                                            }
                                            else
                                            {
                                                GPAHelper.ShowHintSystemtray(
                                                        GPALanguagesHelper.Instance.Text["MsgBoxSendInvitaionFailed"] ?? "",
                                                        BalloonIcon.Error, 5000);
                                            }
                                        }
                                        return;
                                    }

                                    GPAHelper.ShowHintSystemtray(
                                        GPALanguagesHelper.Instance.Text["SendEnvitaionTo"] + " " + sendInvitationSettingVM.Email,
                                        BalloonIcon.Info, 5000);

                                    // After a successful send the list goes back to page 1 and
                                    // keeps the active filter.
                                    await LoadPageAsync(1, CurrentFilter);
                                }
                            }
                            catch (Exception err)
                            {
                                // Exceptions in this case are only logged, with no hint shown to
                                // the user.
                                Logger.Error(err);
                            }
                            finally
                            {
                                await GPAHelper.CloseLoadingAsync();
                            }
                        }
                        break;

                    // The BACK_TO_MAIN_CERT message disposes this view model.
                    case MessageType.BACK_TO_MAIN_CERT:
                        Dispose();
                        break;
                }
            }
            catch (Exception err)
            {
                Logger.Error(err);
            }
        }

        private bool _isDisposed = false;
        /// <summary>
        /// The flag makes repeated calls do nothing; the first call unregisters this instance from
        /// the weak-reference messenger and suppresses finalization.
        /// </summary>
        public override void Dispose()
        {
            if(_isDisposed) return;

            WeakReferenceMessenger.Default.UnregisterAll(this);

            _isDisposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
