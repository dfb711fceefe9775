/*
 * Loads certificate transaction history from the workflow API one page at a time into
 * PagedCertificates, keeping CurrentPage, TotalPages and TotalItems and the derived pager values
 * in step with each successful response. An optional CurrentFilter is reused by every later page
 * load until Reload clears it. The page size is kept in the selection cache under
 * "HistoryCertRowPerPage", and changing it reloads from page 1. Filter opens a modal dialog after
 * filling the shared model with certificate providers, and the chosen filter comes back as a
 * FILTER_CERTIFICATE_HISTORY message to Receive, not as a return value. Detail passes
 * SelectedCertificate through the shared model to a details dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Response.Normal.Workflow;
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
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using static ValleVia.Enums.GPAMVVMEnum;

namespace ValleVia.ViewModels.Controls.Certificate
{
    public partial class GPACertificateHistoryCertViewModel : GPABaseViewModel , IRecipient<GPAMessageViewModelService>
    {
        /// <summary>
        /// Hides the base class Logger with `new`, so every log call in this class goes to a logger
        /// named after this type.
        /// </summary>
        private new readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPACertificateHistoryCertViewModel)));

        private readonly GPANavigationService _navigationService;

        /// <summary>
        /// Set to true at the start of each load and to false when a load fails or returns no rows.
        /// </summary>
        [ObservableProperty]
        private bool? _readyShowData = true;

        /// <summary>
        /// Shared with the dialogs this class opens: Filter refills its CertificatesByHUBCA list
        /// and Detail copies SelectedCertificate into it.
        /// </summary>
        [ObservableProperty]
        private GPACertSharedDataModel _sharedDataModel;

        /// <summary>
        /// Cleared and refilled only after a successful response, so a failed load leaves the
        /// previous page's rows on screen.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GPACertInfoModel> _pagedCertificates = new ObservableCollection<GPACertInfoModel>();

        /// <summary>
        /// Assigned only after a successful response, so a failed load keeps the previous page
        /// number.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanPrev))]
        [NotifyPropertyChangedFor(nameof(CanNext))]
        [NotifyPropertyChangedFor(nameof(StartItem))]
        [NotifyPropertyChangedFor(nameof(EndItem))]
        private int _currentPage = 1;

        /// <summary>
        /// Ceiling of TotalItems / PageSize, for example 23 items at 5 per page gives 5 pages, and
        /// 0 items gives 0 pages.
        /// </summary>
        [ObservableProperty]
        private int _totalPages = 1;

        /// <summary>
        /// Setting this to a new value runs OnPageSizeChanged, which saves it to the cache and
        /// reloads page 1.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanPrev))]
        [NotifyPropertyChangedFor(nameof(CanNext))]
        [NotifyPropertyChangedFor(nameof(StartItem))]
        [NotifyPropertyChangedFor(nameof(EndItem))]
        private int _pageSize = DEFAULT_PAGE_SIZE;

        /// <summary>
        /// Set to the first row after each successful load, or to null when the page is empty.
        /// </summary>
        [ObservableProperty]
        private GPACertInfoModel _selectedCertificate;

        /// <summary>
        /// Null means unfiltered; Receive sets it, Reload clears it, and paging and page-size
        /// changes pass it back to LoadPageAsync.
        /// </summary>
        [ObservableProperty]
        private GPAWorkflowHistoryDataObj _currentFilter;

        [ObservableProperty]
        private int _totalItems = 0;

        /// <summary>
        /// Only choices offered to the UI; the constructor takes any positive cached value even if
        /// it is not in this list.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<int> pageSizeOptions = new() { 5, 10, 20, 50, 100 };

        // Xác định xem có được phép chuyển trang hay không
        public bool CanPrev => CurrentPage > 1;
        /// <summary>
        /// False once TotalPages is 0, because CurrentPage is never below 1.
        /// </summary>
        public bool CanNext => CurrentPage < TotalPages;

        /// <summary>
        /// First row number shown, for example page 3 at 5 per page gives (3 - 1) * 5 + 1 = 11.
        /// </summary>
        public int StartItem => TotalItems == 0
                                ? 0
                                : (CurrentPage - 1) * PageSize + 1;

        /// <summary>
        /// Last row number shown, capped at the total, for example page 3 at 5 per page with 12
        /// items gives Math.Min(15, 12) = 12.
        /// </summary>
        public int EndItem => TotalItems == 0
                              ? 0
                              : Math.Min(CurrentPage * PageSize, TotalItems);

        // Hợp lệ RowPerPage API
        public const int DEFAULT_PAGE_SIZE = 5;

        /// <summary>
        /// With no navigation service, Filter and Detail do nothing, while paging still works.
        /// </summary>
        public GPACertificateHistoryCertViewModel() { }

        public GPACertificateHistoryCertViewModel(GPANavigationService navigationService, GPACertSharedDataModel sharedDataModel)
        {
            _navigationService = navigationService;

            _sharedDataModel = sharedDataModel;

            IsActive = true;

            // A missing or unresolvable cache value comes back null through the null-conditional
            // chain and falls back to the default below.
            int? rowPerPage = App.ServiceProvider?.GetRequiredService<GPAISelectionCacheService>()?.Get<int>("HistoryCertRowPerPage");

            if (rowPerPage is null or <= 0)
            {
                // The generated setter only raises its change hook when the value differs, so when
                // the default 5 is kept, the constructor does not trigger a load.
                PageSize = DEFAULT_PAGE_SIZE;
            }
            else
            {
                // A cached value other than 5 does run OnPageSizeChanged, which writes the value
                // back to the cache and starts loading page 1.
                PageSize = rowPerPage.Value;
            }
        }

        /// <summary>
        /// Resets to page 1 because the old page index may not exist at the new size, for example
        /// page 10 at 5 per page holds items 46–50 and there is no page 10 when 50 items are split
        /// 50 per page.
        /// </summary>
        partial void OnPageSizeChanged(int value)
        {
            App.ServiceProvider?
               .GetRequiredService<GPAISelectionCacheService>()?
               .Set("HistoryCertRowPerPage", value);

            // The load is started without awaiting; LoadPageAsync catches its own exceptions, so
            // none surface here.
            if(CurrentFilter is null)
                LoadPageAsync(1);
            else
                LoadPageAsync(1, CurrentFilter);
        }

        /// <summary>
        /// An empty filter name falls back to the SIGNING history type description.
        /// </summary>
        [RelayCommand]
        public async Task Filter(string filterNameInput)
        {
            try
            {
                if (_navigationService != null)
                {
                    GPADialogActionCertSharedDataModel sharedContext = new GPADialogActionCertSharedDataModel()
                    {
                        FilterName = string.IsNullOrEmpty(filterNameInput) ? GPAGUIEnum.CertificateHistoryType.SIGNING.GetDescription() : filterNameInput,
                        CertSharedDataModel = SharedDataModel,
                        DialogAction = GPAGUIEnum.DialogAction.HISTORY_CERT_FILTER
                    };

                    // init main dialog viewmodel
                    GPAMainDigalogViewModel mainDialogVM = new GPAMainDigalogViewModel(sharedContext, _navigationService, GPAGUIEnum.DialogAction.HISTORY_CERT_FILTER);

                    // Load and Show Dialog
                    GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                    {
                        DataContext = mainDialogVM,
                        Owner = System.Windows.Application.Current.MainWindow
                    };

                    // The finally block closes this loading indicator on every exit, including the
                    // early returns below.
                    await GPAHelper.ShowLoadingAsync();

                    // Get CertProfiles
                    GPAWorkflowCertificateProfileDataResp certificateProfileDataResp = await GPAAPIManagement.Workflow.Instance.GetCertificateProfileListAsync();

                    // A disconnected response returns silently, and other failures show a tray
                    // hint and return, unless the refresh token has expired, in which case the
                    // dialog is still opened.
                    if (!certificateProfileDataResp.IsSuccess)
                    {
                        if (certificateProfileDataResp.IsDisconnectedInternet)
                        {
                            return;
                        }

                        // Token Expired handled by API
                        if (!certificateProfileDataResp.IsExpiredRefreshToken)
                        {
                            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadCertProfilesFailed"]);
                            return;
                        }
                    }

                    // Add Cert Packages to CertSharedDataModel to share
                    SharedDataModel.CertificatesByHUBCA?.Clear();

                    // The first provider entry is always the "All" choice tagged "ALL", followed
                    // by one entry per non-null profile.
                    SharedDataModel.CertificatesByHUBCA?.Add(new GPACertInfoModel()
                    {
                        CertProvider = GPALanguagesHelper.Instance.Text["All"],
                        Tag = "ALL"
                    });

                    if (certificateProfileDataResp.CertProfiles != null && certificateProfileDataResp.CertProfiles.Count > 0)
                    {
                        foreach (GPAWorkflowCertProfileDataObj certProfile in certificateProfileDataResp.CertProfiles)
                        {
                            if (certProfile is not null)
                            {
                                SharedDataModel.CertificatesByHUBCA?.Add(new GPACertInfoModel()
                                {
                                    CertProvider = certProfile.IssuingProvider?.Name ?? string.Empty
                                });
                            }
                        }
                    }


                    // Save DialogAction to Cache Service
                    GPAISelectionCacheService cacheService = App.ServiceProvider?.GetRequiredService<GPAISelectionCacheService>();
                    // Records which dialog action opened the filter dialog, for readers of the
                    // shared selection cache.
                    cacheService?.Set("HistoryFilterAction", GPAGUIEnum.DialogAction.HISTORY_CERT_FILTER);

                    // init filter history viewmodel
                    GPAFilterHistoryCertViewModel addCertViewModel = new GPAFilterHistoryCertViewModel(_navigationService, sharedContext, cacheService ?? new GPASelectionCacheService());

                    // Hook CloseAction cho ViewModel → cho phép đóng chính nó
                    addCertViewModel.CloseAction = () => generalDialog.Close();

                    // ShowDialog below blocks until the dialog closes, and the chosen filter is
                    // delivered separately as a message to Receive.
                    mainDialogVM.NavigateToDialog(addCertViewModel);

                    generalDialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                await GPAHelper.CloseLoadingAsync();
            }
        }

        [RelayCommand]
        public async Task Detail(string filterNameInput)
        {
            try
            {
                if (_navigationService != null)
                {
                    Logger.Debug($"[Details] RECEIVED {filterNameInput}");

                    GPADialogActionCertSharedDataModel sharedContext = new GPADialogActionCertSharedDataModel()
                    {
                        FilterName = string.IsNullOrEmpty(filterNameInput) ? GPAGUIEnum.CertificateHistoryType.SIGNING.GetDescription() : filterNameInput,
                        CertSharedDataModel = SharedDataModel
                    };

                    // Copied into the shared model before the details view model is built, so the
                    // dialog shows the row selected when the command ran.
                    SharedDataModel.SelectedCertificate = this.SelectedCertificate;

                    // init main dialog viewmodel
                    GPAMainDigalogViewModel mainDialogVM = new GPAMainDigalogViewModel(sharedContext, _navigationService, GPAGUIEnum.DialogAction.HISTORY_CERT_DETAIL);


                    // Load and Show Dialog
                    GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                    {
                        DataContext = mainDialogVM,
                        Owner = System.Windows.Application.Current.MainWindow
                    };

                    // Set ShowClose to true for this dialog
                    generalDialog.TitleBar.ShowClose = true;

                    // init details history viewmodel
                    GPADetailsHistoryCertViewModel addCertViewModel = new GPADetailsHistoryCertViewModel(_navigationService, sharedContext)
                    {
                        // Hook CloseAction cho ViewModel → cho phép đóng chính nó
                        CloseAction = () => generalDialog.Close()
                    };

                    // Unlike Filter, this command opens no loading indicator, and errors are only
                    // logged, with no tray hint.
                    mainDialogVM.NavigateToDialog(addCertViewModel);

                    await Task.Delay(500);

                    generalDialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// CanExecute is checked again only when LoadPageAsync calls NotifyCanExecuteChanged after
        /// a successful load.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanPrev))]
        private async Task PrevPageAsync()
        {
            // Keeps the active filter so moving between pages does not drop it.
            int targetPage = CurrentPage - 1;
            if (CurrentFilter != null)
                await LoadPageAsync(targetPage, CurrentFilter);
            else
                await LoadPageAsync(targetPage);
        }

        [RelayCommand(CanExecute = nameof(CanNext))]
        private async Task NextPageAsync()
        {
            // Same as PrevPageAsync but one page forward, still guarded by CanNext.
            int targetPage = CurrentPage + 1;
            if (CurrentFilter != null)
                await LoadPageAsync(targetPage, CurrentFilter);
            else
                await LoadPageAsync(targetPage);
        }

        [RelayCommand]
        public async Task Reload()
        {
            // LoadPageAsync handles its own errors, so this catch covers mainly the message send.
            try
            {
                // Load Certificate History
                await LoadPageAsync(1);
                // The load above already runs without a filter; clearing CurrentFilter afterwards
                // makes later paging and page-size changes unfiltered too.
                CurrentFilter = null;

                // Broadcasts to other recipients with an empty payload; Receive in this class does
                // not handle this message type.
                StrongReferenceMessenger.Default.Send(new GPAMessageViewModelService(MessageType.RELOAD_ALL_CERT_HISTORY, new object()));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"]);
            }
        }

        /// <summary>
        /// Sends the 1-based page and PageSize to the API as strings, then rebuilds the rows and
        /// pager state from the response.
        /// </summary>
        public async Task LoadPageAsync(int page,
                                        GPAWorkflowHistoryDataObj? filterData = null)
        {
            try
            {
                ReadyShowData = true;

                // Mở overlay loading
                await GPALoadingViewModel.ShowOverlayAsync();

                // Only the lower bound is clamped; a page above TotalPages is passed to the API as
                // is.
                if (page < 1) page = 1;

                // API call, trả về response có Results + TotalItems
                GPAWorkflowHistoryCertificateDataResp response =
                    await GPAAPIManagement.Workflow.GetCertificateTransactionsAsync((page).ToString(), PageSize.ToString(), filterData);

                if (response.IsSuccess)
                {
                    // TotalRecords is cast to int before TotalPages is computed from it.
                    TotalItems = (int)response.TotalRecords;
                    TotalPages = (int)Math.Ceiling((double)TotalItems / PageSize);
                    // CurrentPage is set after TotalItems and TotalPages, so its dependent
                    // properties are recomputed with the new totals.
                    CurrentPage = page;

                    // Clear the collection
                    PagedCertificates.Clear();

                    // Running row number matching StartItem, for example page 3 at 5 per page
                    // numbers the rows 11 to 15.
                    int index = (page - 1) * PageSize + 1;

                    foreach (GPAWorkflowHistoryDataObj entity in response.CertificateEnrollments)
                    {
                        // A CreatedAt value that is empty or cannot be parsed is shown unchanged.
                        string timeString = entity.CreatedAt;

                        if (!string.IsNullOrEmpty(timeString))
                        {
                            var timeNullable = GPADateTimeHelper.Parse(timeString);
                            if (timeNullable != null)
                            {
                                timeString = GPADateTimeHelper.Format(timeNullable.Value,
                                            GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                                            delimiter: GPAHelperEnum.DateTimeDelimiter.Slash
                                        );
                            }
                        }

                        // Fee and Duration join two profile values with a space, so a missing
                        // profile yields a single space.
                        PagedCertificates.Add(new GPACertInfoModel
                        {
                            CertData = entity.CredentialInformation?.Certificates?.FirstOrDefault(),
                            IssuedTo = entity.CredentialInformation?.Subject?.CN ?? string.Empty,
                            IssuerBy = entity.CredentialInformation?.Issuer?.CN ?? string.Empty,
                            Package = entity.CertificateProfile?.CertProfileName,
                            HistoryCertTime = timeString,
                            HistoryCertStatus = entity.Status?.Name ?? string.Empty,
                            CertProvider = entity.CertificateAuthorityName,
                            RequestType = entity.RequestType,
                            SerialNumber = entity.CredentialInformation?.CertSerialNumber?.ToUpper() ?? string.Empty,
                            Fee = $"{entity.CertificateProfile?.TotalPrice} {entity.CertificateProfile?.Currency}",
                            Duration = $"{entity.CertificateProfile?.ValidityPeriod} {entity.CertificateProfile?.ValidityPeriodUnit}",

                            NumericalOrder = index++
                        });
                    }

                    // Selecting the first row keeps Detail pointed at a row of the current page.
                    SelectedCertificate = PagedCertificates.Any() ? PagedCertificates.First() : null;
                    if (SelectedCertificate == null)
                        ReadyShowData = false;

                    // Raised explicitly because TotalItems and TotalPages do not notify these, and
                    // CurrentPage raises nothing when the page number did not change.
                    OnPropertyChanged(nameof(StartItem));
                    OnPropertyChanged(nameof(EndItem));
                    OnPropertyChanged(nameof(CanPrev));
                    OnPropertyChanged(nameof(CanNext));
                    PrevPageCommand.NotifyCanExecuteChanged();
                    NextPageCommand.NotifyCanExecuteChanged();
                }
                else
                {
                    // A disconnected response fails quietly, while any other failure is thrown
                    // into the catch below for logging and a tray hint.
                    ReadyShowData = false;
                    if (!response.IsDisconnectedInternet)
                    {
                        throw new Exception("FAILED TO CALL PAGING API");
                    }
                }
            }
            catch (Exception ex)
            {
                // The previous rows and page number stay as they were, and only the ready flag is
                // cleared.
                Logger.Error("LOAD PAGE FAILED", ex);

                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadHisotryCertFailed"]);
                ReadyShowData = false;
            }
            finally
            {
                // Đóng loading luôn (kể cả ex)
                await GPAHelper.CloseLoadingAsync();
            }
        }

        // Thuần MVVM - Nhận phản hồi từ Filter dialog truyền về
        public async void Receive(GPAMessageViewModelService messageViewModelService)
        {
            // Runs as async void, so LoadPageAsync catching its own exceptions is what keeps
            // errors from escaping here.
            switch (messageViewModelService.MessageType)
            {
                case MessageType.FILTER_CERTIFICATE_HISTORY:

                    // A payload of any other type is ignored, and the current filter and page stay
                    // unchanged.
                    if (messageViewModelService.Payload is GPAWorkflowHistoryDataObj filterData)
                    {
                        // Stored before loading so that later paging and page-size changes keep
                        // this filter.
                        CurrentFilter = filterData;
                        await LoadPageAsync(1, filterData);
                    }
                    break;
            }
        }
    }
}
