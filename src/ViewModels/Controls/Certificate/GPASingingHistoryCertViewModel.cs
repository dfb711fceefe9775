/*
 * Shows a paged list of signing history records and opens the filter and detail dialogs for it.
 * LoadPageAsync is the single path that fetches a page from the workflow API, with an optional
 * filter. It rebuilds PagedCertificates, recomputes the totals and refreshes the prev/next command
 * state. Changing PageSize stores the new size in the selection cache and reloads page 1. Receive
 * reloads page 1 when a filter or new-history message arrives and keeps the filter in
 * CurrentFilter so paging reuses it. Reload drops the filter and broadcasts a reload message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Certificates;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Certificate;
using ValleVia.ViewModels.General;
using ValleVia.Views.Dialogs;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.Windows;
using ValleVia.API;
using ValleVia.API.Object.Normal.Workflow;

namespace ValleVia.ViewModels.Controls.Certificate;

public partial class GPASingingHistoryCertViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
{
    private readonly ILog Logger = LogManager.GetLogger(Helpers.GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPASingingHistoryCertViewModel)));

    private readonly GPANavigationService _navigationService;

    /// <summary>
    /// Used when the cache holds no positive page size.
    /// </summary>
    public const int DEFAULT_PAGE_SIZE = 5;

    [ObservableProperty]
    private GPACertSharedDataModel _sharedDataModel;

    /// <summary>
    /// Set true when a load starts, and false when a load fails or returns an empty page; only true
    /// and false are assigned here.
    /// </summary>
    [ObservableProperty]
    private bool? _readyShowData = true;

    [ObservableProperty]
    private ObservableCollection<GPACertInfoModel> _pagedCertificates = new();

    [ObservableProperty]
    private GPAWorkflowHistoryDataObj? _currentFilter;

    [ObservableProperty]
    private GPACertInfoModel? _selectedCertificate;

    /// <summary>
    /// Changes to CurrentPage and PageSize re-notify the derived paging properties, but TotalItems
    /// and TotalPages do not, so LoadPageAsync raises those notifications itself at the end.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanPrev))]
    [NotifyPropertyChangedFor(nameof(CanNext))]
    [NotifyPropertyChangedFor(nameof(StartItem))]
    [NotifyPropertyChangedFor(nameof(EndItem))]
    private int _currentPage = 1;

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
    private ObservableCollection<int> pageSizeOptions = new() { 5, 10, 20, 50, 100 };

    /// <summary>
    /// Null when App.ServiceProvider is null, so every use goes through the null-conditional
    /// operator.
    /// </summary>
    private GPAISelectionCacheService? _cacheService;


    public bool CanPrev => CurrentPage > 1;
    public bool CanNext => CurrentPage < TotalPages;

    /// <summary>
    /// With 12 items and a page size of 5, page 3 gives StartItem (3-1)*5+1 = 11 and EndItem
    /// min(15, 12) = 12; with zero items both are 0.
    /// </summary>
    public int StartItem => TotalItems == 0 ? 0 : (CurrentPage - 1) * PageSize + 1;
    public int EndItem => TotalItems == 0 ? 0 : Math.Min(CurrentPage * PageSize, TotalItems);

    /// <summary>
    /// Leaves _navigationService null, so Filter and Detail return at once; IsActive is set only by
    /// the other constructor.
    /// </summary>
    public GPASingingHistoryCertViewModel()
    {
        _cacheService = App.ServiceProvider?.GetRequiredService<GPAISelectionCacheService>();
    }

    public GPASingingHistoryCertViewModel(GPANavigationService navigationService, GPACertSharedDataModel sharedDataModel)
    {
        _cacheService = App.ServiceProvider?.GetRequiredService<GPAISelectionCacheService>();

        _navigationService = navigationService;
        _sharedDataModel = sharedDataModel;
        IsActive = true;
        // The result is null when there is no cache service; a missing or non-positive value falls
        // back to the default.
        var cachedPageSize = _cacheService?.Get<int>("HistorySigningRowPerPage");
        // Assigning a size equal to the current value of 5 does not raise OnPageSizeChanged, so no
        // load starts from here; a cached 10 does start an unawaited load of page 1.
        if (cachedPageSize is null or <= 0)
        {
            PageSize = DEFAULT_PAGE_SIZE;
        }
        else
        {
            PageSize = cachedPageSize.Value;
        }
    }

    /// <summary>
    /// Returns to page 1 because the old page may not exist under the new size; LoadPageAsync is
    /// not awaited, and it catches its own errors.
    /// </summary>
    partial void OnPageSizeChanged(int value)
    {
        _cacheService?.Set<int>("HistorySigningRowPerPage", value);
        if (CurrentFilter is null) LoadPageAsync(1, null);
        else LoadPageAsync(1, CurrentFilter);
    }

    [RelayCommand]
    public async Task Filter(string filterNameInput)
    {
        try
        {
            if (_navigationService is null) return;

            // An empty input falls back to the description of the SIGNING history type as the
            // dialog's filter name.
            GPADialogActionCertSharedDataModel sharedContext = new()
            {
                DialogAction = GPAGUIEnum.DialogAction.HISTORY_SIGNING_FILTER,
                FilterName = string.IsNullOrEmpty(filterNameInput) ? GPAGUIEnum.CertificateHistoryType.SIGNING.GetDescription() : filterNameInput,
                CertSharedDataModel = SharedDataModel
            };

            var mainDialogVM = new GPAMainDigalogViewModel(sharedContext, _navigationService, GPAGUIEnum.DialogAction.HISTORY_SIGNING_FILTER);
            GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService())
            {
                DataContext = mainDialogVM,
                Owner = Application.Current.MainWindow
            };

            // The loading indicator covers only the signing-app fetch and is closed before the
            // result is checked.
            _ = await GPAHelper.ShowLoadingAsync();

            // Load signing app
            var signingAppsDataResp = await API.GPAAPIManagement.Workflow.Instance.GetSigningAppListAsync();
            await GPAHelper.CloseLoadingAsync();
            // A lost connection returns silently, and other failures show a tray hint and stop; an
            // expired refresh token instead falls through and the dialog still opens.
            if (!signingAppsDataResp.IsSuccess)
            {
                if (signingAppsDataResp.IsDisconnectedInternet) return;

                if (!signingAppsDataResp.IsExpiredRefreshToken)
                {
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadSigningAppName"], BalloonIcon.Error, 5000);
                    return;
                }
            }

            // The shared list is rebuilt with an "All" entry tagged ALL first, then one entry per
            // non-null app, using Remark as the display name and Key as the key.
            SharedDataModel.SigningAppNames?.Clear();
            SharedDataModel.SigningAppNames?.Add(new GPACertInfoModel
            {
                SigningAppName = GPALanguagesHelper.Instance.Text["All"],
                Tag = "ALL"
            });

            if (signingAppsDataResp.AppNames is not null && signingAppsDataResp.AppNames.Count > 0)
            {
                foreach (GPAWorkflowSigningAppDataObj? appName in signingAppsDataResp.AppNames)
                {
                    if (appName is not null)
                    {
                        SharedDataModel.SigningAppNames?.Add(new GPACertInfoModel { SigningAppName = appName.Remark ?? string.Empty, SigningAppNameKey = appName.Key ?? string.Empty });
                    }
                }
            }

            // Stores which filter dialog is open before the filter view model is built; without a
            // cache service, a new GPASelectionCacheService is passed in its place.
            _cacheService?.Set("HistoryFilterAction", GPAGUIEnum.DialogAction.HISTORY_SIGNING_FILTER);
            var addCertViewModel = new GPAFilterHistoryCertViewModel(_navigationService, sharedContext, _cacheService ?? new GPASelectionCacheService())
            {
                CloseAction = () => generalDialog.Close()
            };

            mainDialogVM.NavigateToDialog(addCertViewModel);

            // Blocks until the dialog closes, either through CloseAction or the window itself.
            generalDialog.ShowDialog();
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            // Closes the loading indicator in case the exception was thrown while it was showing.
            await GPAHelper.CloseLoadingAsync();
        }
    }

    [RelayCommand]
    public async Task Detail(string filterNameInput)
    {
        Exception? exception = null;
        try
        {
            if (_navigationService is null) return;

            Logger.Debug($"[Details] RECEIVED {filterNameInput}");
            GPADialogActionCertSharedDataModel sharedContext = new()
            {
                FilterName = string.IsNullOrEmpty(filterNameInput) ? GPAGUIEnum.CertificateHistoryType.SIGNING.GetDescription() : filterNameInput,
                CertSharedDataModel = SharedDataModel,
                ActionName = filterNameInput
            };

            // Copies the row currently selected in the list into the shared model, where the
            // detail dialog can read it.
            if (sharedContext.CertSharedDataModel is not null)
            {
                sharedContext.CertSharedDataModel.SelectedCertificate = SelectedCertificate;
            }

            var mainDialogVM = new GPAMainDigalogViewModel(sharedContext, _navigationService, GPAGUIEnum.DialogAction.HISTORY_SIGNING_DETAIL);

            GPAGeneralDialog generalDialog = new(GPAHelper.GetDialogStackService())
            {
                DataContext = mainDialogVM,
                Owner = Application.Current.MainWindow
            };
            generalDialog.TitleBar.ShowClose = true; // Always show X button

            var addCertViewModel = new GPADetailsHistoryCertViewModel(_navigationService, sharedContext)
            {
                CloseAction = () => generalDialog.Close()
            };

            mainDialogVM.NavigateToDialog(addCertViewModel);

            // Waits half a second after navigation before showing the dialog modally.
            await Task.Delay(500);
            generalDialog.ShowDialog();
        }
        catch (Exception ex)
        {
            exception = ex;
            Logger.Error(exception);
        }
    }

    /// <summary>
    /// Enabled by CanPrev; LoadPageAsync calls NotifyCanExecuteChanged after each page change so
    /// the button state follows.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanPrev))]
    private async Task PrevPageAsync()
    {
        var targetPage = CurrentPage - 1;
        if (CurrentFilter is not null)
            await LoadPageAsync(targetPage, CurrentFilter);
        else
            await LoadPageAsync(targetPage);
    }

    [RelayCommand(CanExecute = nameof(CanNext))]
    private async Task NextPageAsync()
    {
        var targetPage = CurrentPage + 1;
        if (CurrentFilter is not null)
            await LoadPageAsync(targetPage, CurrentFilter);
        else
            await LoadPageAsync(targetPage);
    }

    [RelayCommand]
    public async Task Reload()
    {
        try
        {
            // Page 1 is loaded without a filter before CurrentFilter is cleared; the broadcast
            // then carries an empty object as its payload.
            await LoadPageAsync(1);
            CurrentFilter = null;
            StrongReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.RELOAD_ALL_SIGNING_HISTORY, new object()));
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], BalloonIcon.Error, 5000);
        }
    }

    /// <summary>
    /// Any failure leaves CurrentPage and the list unchanged and sets ReadyShowData false; the
    /// finally block closes loading on every exit, including the early return.
    /// </summary>
    public async Task LoadPageAsync(int page, GPAWorkflowHistoryDataObj? filterData = null)
    {
        try
        {
            ReadyShowData = true;
            _ = await GPALoadingViewModel.ShowOverlayAsync();

            // Page 0 or a negative page is clamped to 1.
            if (page < 1) page = 1;

            // The API takes the page number and page size as strings.
            var historySignedDataResp = await API.GPAAPIManagement.Workflow.Instance.SPManualLoadLocationHistoryDataAsync(page.ToString(), PageSize.ToString(), filterData);

            if (!historySignedDataResp.IsSuccess)
            {
                ReadyShowData = false;
                if (historySignedDataResp.IsDisconnectedInternet) return;
                // Thrown so the catch block logs it and shows the failure hint.
                throw new Exception("FAILED TO CALL PAGING API");
            }

            TotalItems = (int)historySignedDataResp.TotalRecords;
            // For example, 12 records at a page size of 5 give ceil(2.4) = 3 pages; zero records
            // give 0 pages, so both CanPrev and CanNext are false on page 1.
            TotalPages = (int)Math.Ceiling(TotalItems / (double)PageSize);

            // Assigned only after a successful fetch, so a failed request keeps the previous page.
            CurrentPage = page;
            PagedCertificates.Clear();

            // Numbering continues across pages: page 3 at a size of 5 numbers its rows from 11.
            int startIndex = (page - 1) * PageSize + 1;
            foreach (var certificate in historySignedDataResp.SigningTransactions)
            {
                var createdDateTime = certificate.CreatedAt;
                // If the timestamp is empty or does not parse, the raw string is shown unchanged.
                if (!string.IsNullOrEmpty(createdDateTime))
                {
                    var dateTime = GPADateTimeHelper.Parse(createdDateTime, GPAHelperEnum.DateTimePattern.IsoDateTime, GPAHelperEnum.DateTimeDelimiter.Slash);
                    if (dateTime is not null)
                    {
                        createdDateTime = GPADateTimeHelper.Format(dateTime.Value, GPAHelperEnum.DateTimePattern.DateMonthYearFull, GPAHelperEnum.DateTimeDelimiter.Slash);
                    }
                }

                // Takes the first certificate and the subject and issuer CNs from the credential
                // information, with null when any part is missing.
                PagedCertificates.Add(new GPACertInfoModel
                {
                    CertData = certificate.CredentialInformation?.Certificates?.FirstOrDefault(),
                    IssuedTo = certificate.CredentialInformation?.Subject?.CN,
                    IssuerBy = certificate.CredentialInformation?.Issuer?.CN,
                    HistorySigningTime = createdDateTime,
                    HistorySigningStatus = certificate.Status?.Name ?? string.Empty,
                    Application = certificate.HistorySignedMetadata?.AppName,
                    SerialNumber = certificate.CredentialInformation?.CertSerialNumber,
                    NumericalOrder = startIndex++
                });
            }

            // Selects the first row so a detail request has a certificate; an empty page clears
            // the selection and hides the data.
            if (PagedCertificates.Any())
            {
                SelectedCertificate = PagedCertificates.First();
            }
            else
            {
                SelectedCertificate = null;
                ReadyShowData = false;
            }

            // Raised by hand because the TotalItems and TotalPages changes above do not notify
            // these properties.
            OnPropertyChanged(nameof(StartItem));
            OnPropertyChanged(nameof(EndItem));
            OnPropertyChanged(nameof(CanPrev));
            OnPropertyChanged(nameof(CanNext));
            PrevPageCommand.NotifyCanExecuteChanged();
            NextPageCommand.NotifyCanExecuteChanged();
        }
        catch (Exception ex)
        {
            Logger.Error("LOAD PAGE FAILED", ex);
            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadHisotrySignedCertFailed"], BalloonIcon.Error, 5000);
            ReadyShowData = false;
        }
        finally
        {
            await GPAHelper.CloseLoadingAsync();
        }
    }

    /// <summary>
    /// async void because it is a message handler; LoadPageAsync catches its own exceptions, so
    /// none escape from here.
    /// </summary>
    public async void Receive(GPAMessageViewModelService messageViewModelService)
    {
        switch (messageViewModelService.MessageType)
        {
            case GPAMVVMEnum.MessageType.FILTER_SIGNED_HISTORY:
                // A payload that is not a GPAWorkflowHistoryDataObj is ignored and leaves the
                // current filter as it is.
                if (messageViewModelService.Payload is GPAWorkflowHistoryDataObj filterData)
                {
                    CurrentFilter = filterData;
                    await LoadPageAsync(1, filterData);
                }
                break;
            // A new signing record reloads page 1 and keeps any active filter.
            case GPAMVVMEnum.MessageType.NEW_SIGNED_HISTORY:
                if (CurrentFilter is null)
                {
                    await LoadPageAsync(1);
                }
                else
                {
                    await LoadPageAsync(1, CurrentFilter);
                }
                break;
        }
    }
}
