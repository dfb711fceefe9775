/*
 * Shows the enterprise's members one page at a time in the settings screen, and lets the user
 * search, page, edit or delete them. LoadPageAsync is the single path for data: it asks the
 * workflow API for one page, maps each record into a GPASettingManageMemberInfoModel, restores a
 * cached selection and updates the paging values. Reload, the page commands and page-size changes
 * all go through it. A search filter is kept in CurrentFilter so paging stays inside the search
 * results. The edit and delete commands pass the selected member through the shared settings model
 * to a modal dialog. Messenger messages about edited or deleted members update the shared member
 * lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Enums;
using ValleVia.Extensions;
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
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static ValleVia.Enums.GPASettingsEnum;

namespace ValleVia.ViewModels.Controls.Setting.Enterprise;

public partial class GPAManagerDetailMemberSettingViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
{
    /// <summary>
    /// The logger is named after the bare class name, without its namespace.
    /// </summary>
    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAManagerDetailMemberSettingViewModel)));

    private readonly GPANavigationService _navigationService;

    /// <summary>
    /// Reload treats only "Search" specially; any other non-empty parameter, including this one,
    /// loads page 1 without a filter.
    /// </summary>
    public const string COMMAND_PARAM_REFRESH = "Refresh";
    public const string COMMAND_PARAM_SEARCH = "Search";
    /// <summary>
    /// Used as the starting page size and whenever the cache holds no positive row count.
    /// </summary>
    public const int DEFAULT_PAGE_SIZE = 5;

    #region PARAMETER

    [ObservableProperty]
    private GPASettingSharedDataModel _settingSharedDataModel;

    /// <summary>
    /// Set to true at the start of each load, and to false when a load fails, throws or returns an
    /// empty page.
    /// </summary>
    [ObservableProperty]
    private bool? _readyShowData = true;

    /// <summary>
    /// Hidden only when an unfiltered load fails or comes back empty. A filtered load keeps the
    /// search box visible so the keyword can still be changed.
    /// </summary>
    [ObservableProperty]
    private bool? _isShowTxtSearch = true;

    [ObservableProperty]
    private string _searchKeyword;

    /// <summary>
    /// This is computed, so OnSearchKeywordChanged raises its change notification by hand.
    /// </summary>
    public bool IsCanSearch => !string.IsNullOrEmpty(SearchKeyword);

    /// <summary>
    /// Stores the rows-per-page value under "MemberManagerRowPerPage"; this class only reads
    /// "MemberManagerSelectedMember".
    /// </summary>
    private GPAISelectionCacheService? _cacheService;

    /// <summary>
    /// Non-null only after a search. Page moves and page-size changes reuse it, and Reload clears
    /// it for any non-search reload.
    /// </summary>
    [ObservableProperty]
    private GPAWorkflowGetEnterpriseInvitationDataObj? _currentFilter = null;

    [ObservableProperty]
    private GPASettingManageMemberInfoModel? _selectedMember = null;

    [ObservableProperty]
    private ObservableCollection<GPASettingManageMemberInfoModel> _pagedMembers = new ObservableCollection<GPASettingManageMemberInfoModel>();

    // Normal Paging
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanPrev), nameof(CanNext), nameof(StartItem), nameof(EndItem))]
    private int _currentPage = 1;

    /// <summary>
    /// Calculated in LoadPageAsync; it becomes 0 when there are no items, which leaves CanNext
    /// false on page 1.
    /// </summary>
    [ObservableProperty]
    private int _totalPages = 1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanPrev), nameof(CanNext), nameof(StartItem), nameof(EndItem))]
    private int _pageSize = DEFAULT_PAGE_SIZE;


    [ObservableProperty]
    private int _totalItems = 0;

    [ObservableProperty]
    private ObservableCollection<int> pageSizeOptions = new ObservableCollection<int> { 5, 10, 20, 50, 100 };

    public Action? CloseAction { get; set; }
    #endregion

    #region PAGING
    public bool CanPrev => CurrentPage > 1;
    public bool CanNext => CurrentPage < TotalPages;
    /// <summary>
    /// Example: page 3 with size 5 and 12 items gives StartItem 11 and EndItem min(15, 12) = 12.
    /// </summary>
    public int StartItem => TotalItems == 0 ? 0 : (CurrentPage - 1) * PageSize + 1;
    public int EndItem => TotalItems == 0 ? 0 : Math.Min(CurrentPage * PageSize, TotalItems);

    /// <summary>
    /// Clearing the keyword runs a refresh, which reloads page 1 and drops the search filter. The
    /// command is started without waiting for it.
    /// </summary>
    partial void OnSearchKeywordChanged(string value)
    {
        if (string.IsNullOrEmpty(value))
            ReloadCommand.Execute(COMMAND_PARAM_REFRESH);

        OnPropertyChanged(nameof(IsCanSearch));
    }

    /// <summary>
    /// Saves the new size, then reloads from page 1, because the current page number may not exist
    /// at the new size. The active search filter is kept.
    /// </summary>
    partial void OnPageSizeChanged(int value)
    {
        _cacheService?.Set("MemberManagerRowPerPage", value);
        if (CurrentFilter == null)
            _ = LoadPageAsync(1);
        else
            _ = LoadPageAsync(1, CurrentFilter);
    }

    public GPAManagerDetailMemberSettingViewModel(GPANavigationService navigationService, GPASettingSharedDataModel sharedDataModel, ref GPAISelectionCacheService cacheService)
    {
        IsActive = true;

        _cacheService = cacheService;

        _navigationService = navigationService;
        SettingSharedDataModel = sharedDataModel;

        // Ensure sensible defaults if cache is missing or invalid
        var cached = _cacheService?.Get<int>("MemberManagerRowPerPage");
        // cached is null when there is no cache service; zero or negative values are treated as
        // missing too.
        if (cached == null || cached <= 0)
        {
            // This equals the field's starting value, so no change callback fires and nothing is
            // loaded. A different cached value in the else branch does fire OnPageSizeChanged,
            // which writes the size back and loads page 1.
            PageSize = DEFAULT_PAGE_SIZE;
        }
        else
        {
            PageSize = cached.Value;
        }
    }

    #endregion

    #region COMMAND
    /// <summary>
    /// Closes the hosting view first, then opens a modal dialog owned by the main window that hosts
    /// the edit view model. Errors are only logged.
    /// </summary>
    [RelayCommand]
    public void EditMember()
    {
        try
        {
            if (_navigationService == null) return;

            CloseAction?.Invoke();

            GPAMainDigalogViewModel homeDialog = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.EDIT_MEMBER);
            GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
            {
                DataContext = homeDialog,
                Owner = Application.Current.MainWindow
            };

            // The edit dialog reads the member from the shared model, as the invitations screen
            // hands over its selection.
            SettingSharedDataModel!.SelectedManageMember = SelectedMember;

            GPAManagerEditMemberSettingViewModel viewModel = new GPAManagerEditMemberSettingViewModel(_navigationService, SettingSharedDataModel!);

            // The closure closes this particular dialog, so the edit view model can end the modal
            // loop.
            viewModel.CloseAction = () => generalDialog!.Close();

            homeDialog.NavigateToDialog(viewModel);

            // Blocks until the dialog is closed.
            generalDialog.ShowDialog();
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Follows the same flow as EditMember, but hosts the delete view model in the dialog.
    /// </summary>
    [RelayCommand]
    public void DeleteMember()
    {
        try
        {
            if (_navigationService == null) return;

            CloseAction?.Invoke();

            GPAMainDigalogViewModel homeDialog = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.DELETE_MEMBER);
            GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
            {
                DataContext = homeDialog,
                Owner = Application.Current.MainWindow
            };

            // The delete view model reads the member from the shared model, in the same way the
            // edit dialog does.
            SettingSharedDataModel!.SelectedManageMember = SelectedMember;

            GPAManagerDeleteMemberSettingViewModel viewModel = new GPAManagerDeleteMemberSettingViewModel(_navigationService, SettingSharedDataModel!);

            viewModel.CloseAction = () => generalDialog!.Close();

            homeDialog.NavigateToDialog(viewModel);

            generalDialog.ShowDialog();
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    [RelayCommand]
    public void Cancel()
    {
        CloseAction?.Invoke();
    }

    // ---- Commands ----
    [RelayCommand(CanExecute = nameof(CanPrev))]
    private async Task PrevPageAsync()
    {
        // The CanExecute check is refreshed only by the NotifyCanExecuteChanged calls at the end
        // of LoadPageAsync; the property notifications alone do not re-enable this command.
        int targetPage = CurrentPage - 1;
        if (CurrentFilter != null)
            await LoadPageAsync(targetPage, CurrentFilter);
        else
            await LoadPageAsync(targetPage);
    }


    [RelayCommand(CanExecute = nameof(CanNext))]
    private async Task NextPageAsync()
    {
        int targetPage = CurrentPage + 1;
        if (CurrentFilter != null)
            await LoadPageAsync(targetPage, CurrentFilter);
        else
            await LoadPageAsync(targetPage);
    }

    /// <summary>
    /// Concurrent runs are allowed, so a refresh started by clearing the keyword does not get
    /// blocked by a reload already in progress. Errors inside the page load are caught in
    /// LoadPageAsync, so the RELOAD_ALL_MEMBERS message is sent even when that load failed.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    public async Task Reload(string param)
    {
        try
        {
            if (!string.IsNullOrEmpty(param))
            {
                switch (param)
                {
                    case COMMAND_PARAM_SEARCH:
                        // The filter is set before loading, so later page moves keep searching
                        // with this keyword.
                        CurrentFilter = new GPAWorkflowGetEnterpriseInvitationDataObj
                        {
                            SearchText = SearchKeyword
                        };
                        await LoadPageAsync(1, CurrentFilter);
                        break;
                    default:
                        await LoadPageAsync(1);
                        // The filter is cleared only after the unfiltered load completes.
                        CurrentFilter = null;
                        break;
                }
            }
            else
            {
                await LoadPageAsync(1);
                CurrentFilter = null;
            }

            StrongReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.RELOAD_ALL_MEMBERS, new object()));
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], BalloonIcon.Error, 5000);
        }
    }
    #endregion

    #region METHOD
    /// <summary>
    /// Pages below 1 are raised to 1; there is no upper bound. On a failed API result it throws
    /// only when the internet is not disconnected. That way an offline failure returns quietly,
    /// while other failures reach the catch and show a tray message. The loading overlay is closed
    /// in the finally block on every path.
    /// </summary>
    public async Task LoadPageAsync(int page, GPAWorkflowGetEnterpriseInvitationDataObj? filterData = null)
    {
        try
        {
            ReadyShowData = true;
            IsShowTxtSearch = true; // always show text box when load new page

            await GPALoadingViewModel.ShowOverlayAsync();

            if (page < 1) page = 1;

            GPAWorkflowGetEnterpriseInvitationDataResp result = await ValleVia.API.GPAAPIManagement.Workflow.Instance.GetEnterpriseMemmberList(page.ToString(), PageSize.ToString(), filterData);

            if (!result.IsSuccess)
            {
                ReadyShowData = false;
                if (filterData == null)
                {
                    IsShowTxtSearch = false; // when load new page but failed --> not show text box whatever
                }

                if (!result.IsDisconnectedInternet)
                {
                    throw new Exception("FAILED TO CALL PAGING API");
                }

                return;
            }

            // ✅ Update pagination info
            TotalItems = (int)result.TotalRecords;
            // Example: 12 items at size 5 gives ceiling(2.4) = 3 pages.
            TotalPages = (int)Math.Ceiling((double)TotalItems / PageSize);
            // Set after the totals, so the CanPrev and CanNext notifications it raises read the
            // new TotalPages.
            CurrentPage = page;

            // ✅ Clear old list and load new page data
            PagedMembers.Clear();

            // Row numbers run on across pages; for example, page 2 at size 10 starts at 11.
            int startOrder = (page - 1) * PageSize + 1;

            foreach (var member in result.EnterpriseInvitationData)
            {
                string createdOn = member.CreatedOn;
                // If the ISO date cannot be parsed, the original string is shown unchanged.
                if (!string.IsNullOrEmpty(createdOn))
                {
                    var createdOnDt = GPADateTimeHelper.Parse(createdOn, GPAHelperEnum.DateTimePattern.IsoDateTime);
                    if (createdOnDt != null)
                        createdOn = GPADateTimeHelper.Format(createdOnDt.Value, GPAHelperEnum.DateTimePattern.DateMonthYearFull);
                }

                PagedMembers.Add(new GPASettingManageMemberInfoModel
                {
                    NumericalOrder = startOrder++,
                    MemberId = member.Id,
                    IdCardNum = member.CitizenID?.Trim() ?? string.Empty,
                    CreatedDateTime = createdOn?.Trim() ?? string.Empty,
                    Email = member.UserEmail?.Trim() ?? string.Empty,
                    FullName = member.UsernameAlias?.Trim() ?? member.Username, // if no alias show username
                    MemberStatus = member.StatusMemberConverted,
                });
            }

            // A cached selection is restored only when its MemberId is on this page; otherwise the
            // first row is selected.
            if (PagedMembers.Any())
            {
                // ✅ Select saved member if exists in current page
                var selectedMemberCache = _cacheService?.Get<GPASettingManageMemberInfoModel>("MemberManagerSelectedMember");
                GPASettingManageMemberInfoModel? selectedInCurrentPage = null;
                if (selectedMemberCache != null)
                {
                    selectedInCurrentPage = PagedMembers.FirstOrDefault(x => x.MemberId == selectedMemberCache.MemberId);
                }
                SelectedMember = selectedInCurrentPage ?? PagedMembers.First();
            }
            else
            {
                SelectedMember = null;

                ReadyShowData = false;
                if (filterData == null)
                {
                    IsShowTxtSearch = false; // when load new page but empty --> not show text box 
                }
            }

            // ✅ Refresh command CanExecute and UI paging info
            OnPropertyChanged(nameof(PagedMembers));
            // Changes to TotalItems alone do not raise these, so they are raised here after every
            // successful load.
            OnPropertyChanged(nameof(StartItem));
            OnPropertyChanged(nameof(EndItem));
            OnPropertyChanged(nameof(CanPrev));
            OnPropertyChanged(nameof(CanNext));
            // The commands read CanPrev and CanNext only when told to re-check.
            PrevPageCommand.NotifyCanExecuteChanged();
            NextPageCommand.NotifyCanExecuteChanged();

        }
        catch (Exception ex)
        {
            Logger.Error("LOAD PAGE FAILED", ex);
            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadListMemberFailed"], BalloonIcon.Error, 5000);
            ReadyShowData = false;
        }
        finally
        {
            await GPAHelper.CloseLoadingAsync();
        }
    }




    #endregion

    #region WEAKREFMESSENGER
    /// <summary>
    /// The delete branch removes the payload from the shared list and from the current page by
    /// collection equality. Paging totals and row numbers stay as they are until the next load.
    /// </summary>
    public void Receive(GPAMessageViewModelService messageViewModelService)
    {
        switch (messageViewModelService.MessageType)
        {
            case GPAMVVMEnum.MessageType.ENTEPRISE_DELETE_MEMBER:
                if (messageViewModelService.Payload is GPASettingManageMemberInfoModel deleteMemberInfo)
                {
                    // ✅ Remove from global lists and from the page shown
                    SettingSharedDataModel?.ManageMembers.Remove(deleteMemberInfo);
                    PagedMembers.Remove(deleteMemberInfo);
                    // The filtered list is reset to every remaining member, and then narrowed
                    // again by ApplyFilterMember.
                    SettingSharedDataModel?.FilteredManageMembers.ResetWith(SettingSharedDataModel.ManageMembers);

                    // ✅ Safe re-apply filter check
                    SettingSharedDataModel?.ApplyFilterMember();
                }
                break;

            case GPAMVVMEnum.MessageType.ENTEPRISE_EDIT_MEMBER:
                object payloadMsg = messageViewModelService.Payload;
                if (payloadMsg is GPASettingManageMemberInfoModel editedMember)
                {
                    // Use FirstOrDefault with projection
                    var memberIndex = SettingSharedDataModel?.ManageMembers
                        .Select((item, i) => new { item, i })
                        .FirstOrDefault(x => x.item.IdCardNum == editedMember.IdCardNum)?.i ?? -1;

                    if (SettingSharedDataModel != null && memberIndex >= 0)
                    {
                        // The item is replaced in place, so its position in the list is kept;
                        // PagedMembers is not touched here.
                        SettingSharedDataModel.ManageMembers[memberIndex] = editedMember;
                        SettingSharedDataModel!.ApplyFilterMember();
                    }
                }
                break;
        }
    }

    #endregion
}
