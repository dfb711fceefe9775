/*
 * Pages through consume history records fetched from the workflow API and turns each record into a
 * display row for a bound view. The page size is read from a selection cache and written back to
 * it, and changing it reloads page one. Paging commands, filter messages, Reload and language
 * changes all lead into LoadPageAsync, which shows the loading overlay, recomputes the totals and
 * rebuilds PagedConsumes. CurrentFilter is the shared state: once set, page moves and new-record
 * reloads reuse it until Reload clears it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using static ValleVia.API.GPAAPIManagement;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Certificates;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.General;
using System.Collections.ObjectModel;
using ValleVia.ViewModels.Windows;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using ValleVia.API;

namespace ValleVia.ViewModels.Controls.Certificate
{
    public partial class GPAConsumeHistoryViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
    {
        //SERVICE
        private readonly ILog Logger;
        /// <summary>
        /// Rows per page used when the cache gives no positive value.
        /// </summary>
        public const int DEFAULT_PAGE_SIZE = 5;

        [ObservableProperty] private GPACertSharedDataModel _sharedDataModel = null!;
        /// <summary>
        /// Set true at the start of each load and false on a failed call, an exception or an empty
        /// page.
        /// </summary>
        [ObservableProperty] private bool? _readyShowData = true;

        [ObservableProperty] private ObservableCollection<GPAConsumeInfoModel> _pagedConsumes = [];
        /// <summary>
        /// Last filter received in a FILTER_CONSUME_HISTORY message; null means the list is
        /// unfiltered.
        /// </summary>
        [ObservableProperty] private GPAWorkflowConsumeHistoryDataObj? _currentFilter = null;
        [ObservableProperty] private GPAConsumeInfoModel? _selectedConsumes;

        //PAGING
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanPrev))]
        [NotifyPropertyChangedFor(nameof(CanNext))]
        [NotifyPropertyChangedFor(nameof(StartItem))]
        [NotifyPropertyChangedFor(nameof(EndItem))]
        private int _currentPage = 1;

        /// <summary>
        /// Recomputed after each successful load; CanNext depends on it, but it does not raise
        /// CanNext itself.
        /// </summary>
        [ObservableProperty] private int _totalPages = 1;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanPrev))]
        [NotifyPropertyChangedFor(nameof(CanNext))]
        [NotifyPropertyChangedFor(nameof(StartItem))]
        [NotifyPropertyChangedFor(nameof(EndItem))]
        private int _pageSize = DEFAULT_PAGE_SIZE;

        [ObservableProperty] private int _totalItems = 0;
        [ObservableProperty] private ObservableCollection<int> pageSizeOptions = new ObservableCollection<int> { 5, 10, 20, 50, 100 };

        public bool CanPrev => CurrentPage > 1;
        public bool CanNext => CurrentPage < TotalPages;

        private readonly GPANavigationService _navigationService;
        private readonly GPAISelectionCacheService? _cacheService;

        /// <summary>
        /// Example: page 3, size 10, 25 items gives StartItem 21 and EndItem Math.Min(30, 25) = 25.
        /// </summary>
        public int StartItem => TotalItems == 0 ? 0 : (CurrentPage - 1) * PageSize + 1;
        public int EndItem => TotalItems == 0 ? 0 : Math.Min(CurrentPage * PageSize, TotalItems);

        public GPAConsumeHistoryViewModel(GPANavigationService navigationService, GPACertSharedDataModel sharedDataModel)
        {
            Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAConsumeHistoryViewModel)));
            // When App.ServiceProvider is null the cache is null, so the page size is neither
            // restored nor saved.
            _cacheService = App.ServiceProvider?.GetRequiredService<GPAISelectionCacheService>();

            _navigationService = navigationService;
            _sharedDataModel = sharedDataModel;
            IsActive = true;

            // Because of the ?. operator, this is an int? that is null when there is no cache
            // service.
            var rowPerPage = _cacheService?.Get<int>("HistoryConsumeRowPerPage");
            if (rowPerPage == null || rowPerPage <= 0)
            {
                this.PageSize = DEFAULT_PAGE_SIZE;
            }
            else
            {
                // A cached value that differs from the current 5 runs OnPageSizeChanged, which
                // saves it again and starts loading page one from the constructor.
                this.PageSize = rowPerPage.Value;
            }

            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Its enabled state follows CanPrev and is refreshed by NotifyCanExecuteChanged at the end
        /// of LoadPageAsync.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanPrev))]
        private async Task PrevPageAsync()
        {
            var targetPage = CurrentPage - 1;
            // Passing the stored filter keeps navigation inside the filtered result set.
            if (CurrentFilter != null)
                await LoadPageAsync(targetPage, CurrentFilter);
            else
                await LoadPageAsync(targetPage);
        }

        [RelayCommand(CanExecute = nameof(CanNext))]
        private async Task NextPageAsync()
        {
            var targetPage = CurrentPage + 1;
            if (CurrentFilter != null)
                await LoadPageAsync(targetPage, CurrentFilter);
            else
                await LoadPageAsync(targetPage);
        }

        [RelayCommand]
        public async Task Reload()
        {
            try
            {
                // Loads page one explicitly unfiltered, clears the filter, then tells other
                // recipients to reload all consume history. LoadPageAsync catches its own errors,
                // so this catch covers whatever escapes it and the send.
                await LoadPageAsync(1);
                CurrentFilter = null;
                StrongReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.RELOAD_ALL_CONSUME_HISTORY, new object()));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"]);
            }
        }

        public async Task LoadPageAsync(int page, GPAWorkflowConsumeHistoryDataObj? filterData = null)
        {
            try
            {
                ReadyShowData = true;
                await GPALoadingViewModel.ShowOverlayAsync();
                // Pages below 1 are clamped, so a request for page 0 loads page 1.
                if (page < 1) page = 1;

                // The API takes page and size as strings; a null filter is passed through as is.
                var result = await GPAAPIManagement.Workflow.Instance.GetConsumeHistoryAsync((page).ToString(), PageSize.ToString(), filterData!);

                if (!result.IsSuccess)
                {
                    ReadyShowData = false;
                    // When the internet is disconnected the method returns without a hint. Any
                    // other failure throws into the catch, which shows the load-failed hint. In
                    // both cases the previous rows and counters stay as they were.
                    if (!result.IsDisconnectedInternet)
                    {
                        throw new Exception("FAILED TO CALL PAGING API");
                    }
                    return;
                }

                TotalItems = (int)result.TotalRecords;
                // Example: 23 records at size 5 gives ceil(4.6) = 5 pages. Zero records gives 0
                // pages, so CanNext is false.
                TotalPages = (int)Math.Ceiling((double)TotalItems / PageSize);
                CurrentPage = page;

                PagedConsumes.Clear();
                // Row numbers continue across pages: page 3 at size 5 starts at 11.
                int startOrder = ((page - 1) * PageSize) + 1;
                foreach (var item in result.ConsumeHistoryList)
                {
                    string createdAt = item.CreatedAt;
                    // An empty or unparseable timestamp is shown in its raw form.
                    if (!string.IsNullOrEmpty(createdAt))
                    {
                        var createdAtDt = GPADateTimeHelper.Parse(createdAt, GPAHelperEnum.DateTimePattern.IsoDateTime);
                        if (createdAtDt.HasValue)
                        {
                            createdAt = GPADateTimeHelper.Format(createdAtDt.Value, GPAHelperEnum.DateTimePattern.DateMonthYearFull);
                        }
                    }
                    PagedConsumes.Add(new GPAConsumeInfoModel()
                    {
                        NumericalOrder = startOrder++,
                        CreatedAt = createdAt,
                        AddedBalance = item.AddedBalance,
                        Quantity = item.Quantity,
                        UsedBalance = item.UsedBalance,
                        ParticipantIdentifier = item.ParticipantIdentifier,
                        RemainingBalance = item.RemainingBalance,
                        SourceSystemTypeRemark = item.SourceSystemTypeRemark,
                        WorkflowName = item.WorkflowName ?? "-",
                        TypeRemark = item.TypeRemark
                    });
                }

                // Selecting the first row keeps a current item whenever the page has data.
                if (PagedConsumes.Any())
                {
                    SelectedConsumes = PagedConsumes.First();
                }
                else
                {
                    SelectedConsumes = null;
                    ReadyShowData = false;
                }

                // CurrentPage and PageSize raise these properties themselves, but TotalItems and
                // TotalPages do not, so they are raised here after the totals change. The commands
                // are then told to re-query CanPrev and CanNext.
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
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadHisotryConsumeFailed"]);
                ReadyShowData = false;
            }
            finally
            {
                // The overlay is closed on every path, including the early return on
                // disconnection.
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Message types other than the two below are ignored. A filter payload of another type is
        /// ignored as well.
        /// </summary>
        public async void Receive(GPAMessageViewModelService messageViewModelService)
        {
            switch (messageViewModelService.MessageType)
            {
                case GPAMVVMEnum.MessageType.FILTER_CONSUME_HISTORY:
                    if (messageViewModelService.Payload is GPAWorkflowConsumeHistoryDataObj filterData)
                    {
                        // A new filter replaces the stored one and restarts at page one.
                        CurrentFilter = filterData;
                        await LoadPageAsync(1, filterData);
                    }
                    break;
                case GPAMVVMEnum.MessageType.NEW_HISTORY_CONSUME:
                    // Reloads page one with the current filter so that a newly added record is
                    // shown.
                    await LoadPageAsync(1, CurrentFilter);
                    break;
            }
        }

        partial void OnPageSizeChanged(int value)
        {
            // The new size is saved, then page one is loaded, since the old page number may exceed
            // the new page count. The loads are not awaited; LoadPageAsync catches its own
            // exceptions.
            _cacheService?.Set<int>("HistoryConsumeRowPerPage", value);
            if (CurrentFilter == null)
                LoadPageAsync(1);
            else
                LoadPageAsync(1, CurrentFilter);
        }

        public async void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                // Reloads only when the main view is the certificate screen showing history with a
                // screen of this type. The check is on the type, not on this instance.
                if (GPAMainViewModel.SharedCurrentViewModel is GPAMainCertViewModel certVM &&
                    certVM.CurrentScreenCert is GPAMainHistoryCertViewModel historyCertVM)
                {
                    if (historyCertVM.CurrentScreenCert is GPAConsumeHistoryViewModel)
                    {
                        // Keeps the current page and filter while rebuilding the rows.
                        await LoadPageAsync(CurrentPage, CurrentFilter);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
