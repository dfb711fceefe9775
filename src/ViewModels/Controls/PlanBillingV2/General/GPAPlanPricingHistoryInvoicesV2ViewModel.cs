/*
 * Shows a customer's trusted-billing invoices one page at a time, with paging, page-size choice,
 * filtering and a detail view. LoadPageAsync does the data work: it finds the customer id from the
 * signed-in account, asks the bills API for one page (with an optional filter), and turns each
 * invoice into a display row. The previous/next commands, page-size changes and incoming
 * FILTER_INVOICES messages all call LoadPageAsync. They pass CurrentFilter so paging stays inside
 * the filtered results, while Reload goes back to page 1 unfiltered. Page size and the last
 * selected invoice are read from a selection cache, and page size is written back to it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.Enums;
using static ValleVia.Enums.GPAPlanBillingV2Enum;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Dialogs.PlanBilling;
using ValleVia.Models.PlanBillingV2;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.PlanBillingV2;
using ValleVia.ViewModels.General;
using ValleVia.Views.Dialogs;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ValleVia.ViewModels.Controls.PlanBillingV2.General
{
    public partial class GPAPlanPricingHistoryInvoicesV2ViewModel: GPABaseViewModel, IRecipient<GPAMessageViewModelService>
    {
        /// <summary>
        /// When this is null, Filter and Details return without opening any dialog.
        /// </summary>
        private readonly GPANavigationService _navigationService;

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanPricingHistoryInvoicesV2ViewModel)));
        /// <summary>
        /// Makes Dispose run its work only once.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Starting page size, also used when the cache has no usable positive value.
        /// </summary>
        public const int DEFAULT_PAGE_SIZE = 5;

        [ObservableProperty]
        private GPABaseViewModel _parentViewModel;

        [ObservableProperty]
        private GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model;

        [ObservableProperty]
        private GPAAuthSharedDataModel _authSharedDataModel;

        /// <summary>
        /// Holds the "TrustedBillingInvoicesRowPerPage" and "TrustedBillingInvoicesSelectedInvoice"
        /// entries used by this view model.
        /// </summary>
        private GPAISelectionCacheService _cacheService;

        /// <summary>
        /// Set true at the start of every load, and false when the API call fails, returns no
        /// invoices, or the load throws.
        /// </summary>
        [ObservableProperty]
        private bool? _readyShowData = true;

        [ObservableProperty]
        private ObservableCollection<GPAPlanInvoicesV2Model>? _pagedBillings = new ObservableCollection<GPAPlanInvoicesV2Model>();

        /// <summary>
        /// Last filter received through Receive. Prev/next and page-size reloads pass it on, and
        /// Reload clears it.
        /// </summary>
        [ObservableProperty]
        private GPATrustedBillingBilllDataObj? _currentFilter;

        [ObservableProperty]
        private GPAPlanInvoicesV2Model? _selectedBilling;

        /// <summary>
        /// Only changed after the bills API returns success, so a failed load leaves the previous
        /// page number in place.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanPrev))]
        [NotifyPropertyChangedFor(nameof(CanNext))]
        [NotifyPropertyChangedFor(nameof(StartItem))]
        [NotifyPropertyChangedFor(nameof(EndItem))]
        private int _currentPage = 1;

        /// <summary>
        /// Ceiling of TotalItems / PageSize: 23 items at size 5 gives 5 pages. With 0 items it
        /// becomes 0, and CanNext (1 &lt; 0) is false.
        /// </summary>
        [ObservableProperty]
        private int _totalPages = 1;

        /// <summary>
        /// The generated setter runs OnPageSizeChanged only when the value actually changes, and
        /// that handler saves the size and reloads page 1.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanPrev))]
        [NotifyPropertyChangedFor(nameof(CanNext))]
        [NotifyPropertyChangedFor(nameof(StartItem))]
        [NotifyPropertyChangedFor(nameof(EndItem))]
        private int _pageSize = DEFAULT_PAGE_SIZE;

        [ObservableProperty]
        private int _totalItems = 0;

        public Action CloseAction { get; set; }

        /// <summary>
        /// Page sizes offered to the user. 5 matches DEFAULT_PAGE_SIZE.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<int> pageSizeOptions = new() { 5, 10, 20, 50, 100 };

        /// <summary>
        /// CanPrev and CanNext also act as the CanExecute checks for PrevPageCommand and
        /// NextPageCommand.
        /// </summary>
        public bool CanPrev => CurrentPage > 1;
        public bool CanNext => CurrentPage < TotalPages;

        /// <summary>
        /// With 23 items and size 5: page 3 shows items 11–15, and page 5 shows 21–23 because
        /// EndItem is capped at TotalItems.
        /// </summary>
        public int StartItem => TotalItems == 0 ? 0 : ((CurrentPage - 1) * PageSize) + 1;
        public int EndItem => TotalItems == 0 ? 0 : Math.Min(CurrentPage * PageSize, TotalItems);

        /// <summary>
        /// The cache service arrives by ref but is only copied into a field. No page is loaded here
        /// unless setting PageSize below changes its value.
        /// </summary>
        public GPAPlanPricingHistoryInvoicesV2ViewModel(GPANavigationService navigationService, GPAAuthSharedDataModel authSharedDataModel, GPAPlanBillingSharedDataV2Model planBillingSharedDataV2Model, ref GPAISelectionCacheService cacheService)
        {
            IsActive = true;
            _navigationService = navigationService;
            _cacheService = cacheService;

            AuthSharedDataModel = authSharedDataModel;
            PlanBillingSharedDataV2Model = planBillingSharedDataV2Model;

            // Null comes back only when there is no cache service. Null, zero or negative all fall
            // back to the default.
            int? pageSizeCache = _cacheService?.Get<int>("TrustedBillingInvoicesRowPerPage");
            if (pageSizeCache is null or <= 0)
            {
                PageSize = DEFAULT_PAGE_SIZE;
            }
            else
            {
                // A cached size other than 5 changes PageSize, so OnPageSizeChanged saves it again
                // and starts loading page 1 from the constructor without awaiting.
                PageSize = (int)pageSizeCache!;
            }

            // Runs OnLanguageChanged whenever the app language changes.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        [RelayCommand]
        private async Task<bool> Filter()
        {
            try
            {
                if (_navigationService == null || PlanBillingSharedDataV2Model == null)
                {
                    return false;
                }

                // Sets up the modal dialog shell, owned by the main window, before loading banks.
                // It is only shown once the bank list is ready.
                GPAMainDigalogViewModel mainDialogVM = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.HISTORY_INVOICES_FILTER);
                GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                {
                    DataContext = mainDialogVM,
                    Owner = Application.Current.MainWindow,
                };

                GPADialogPlanBillingSharedDataModel sharedContext = new GPADialogPlanBillingSharedDataModel();

                GPATrustedBillingGetBankAccountsDataResp? bankAccountsResp = await API.GPAAPIManagement.TrustedBillings.Instance.GetBankAccountsAysnc();
                if (bankAccountsResp == null)
                {
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadBankInfoFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                    return false;
                }

                // A failed response whose refresh token has expired is not rejected here and goes
                // on to the Data.Count check.
                if (!bankAccountsResp.IsSuccess)
                {
                    if (!bankAccountsResp.IsExpiredRefreshToken)
                    {
                        GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadBankInfoFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                        return false;
                    }
                }

                if (bankAccountsResp.Data.Count == 0)
                {
                    Logger.Error("BANK ACCOUNTS Data.Count == 0");
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadBankInfoFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                    return false;
                }

                sharedContext.BillingByBank?.Clear();

                // Index 0 of the bank list is a localized "All" choice, added before any real
                // bank.
                sharedContext.BillingByBank?.Add(new Models.Payment.GPAPaymentInformations { BankName = GPALanguagesHelper.Instance.Text["All"] });

                // A bank is skipped if its name is empty, it is disabled, or its state is
                // non-empty and not ACTIVE after upper-casing. An empty state is accepted.
                foreach (GPATrustedBillingsBankDataObj bank in bankAccountsResp.Data!)
                {
                    if (string.IsNullOrEmpty(bank.BankName))
                    {
                        Logger.Error(bank.BankId + "_BANK NAME IS NULL");
                        continue;
                    }

                    if (bank.Enabled == false)
                    {
                        Logger.Warn(bank.Id + "_" + bank.BankName + " ENABLED FALSE");
                        continue;
                    }


                    if (!string.IsNullOrEmpty(bank.BankAccState))
                    {
                        if (!bank.BankAccState.ToUpper().Equals(Constants.GPAAPIConstants.TrustedBillingsEndpoints.BankAccState.ACTIVE.GetDescription()))
                        {
                            Logger.Warn($"{bank.Id}_{bank.BankName} STATE {bank.BankAccState}");
                            continue;
                        }
                    }

                    // BankPrefixVA holds a JSON array of strings, and only its first element is
                    // kept. A missing list or an empty array gives an empty prefix.
                    List<string>? listPrefixVA = JsonConvert.DeserializeObject<List<string>>(bank.BankPrefixVA ?? string.Empty);
                    string resultPrefixVA = listPrefixVA?.FirstOrDefault() ?? string.Empty;

                    // Finds the localized bank entry whose BankCode matches the API BankName,
                    // ignoring case. It copies the account details onto that entry, and banks with
                    // no match are left out of the list.
                    Models.Payment.GPAPaymentInformations? paymentInformationsMapping = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(b => !string.IsNullOrEmpty(b.BankCode) && b.BankCode.ToUpper().Equals(bank.BankName!.ToUpper()));
                    if (paymentInformationsMapping != null)
                    {
                        paymentInformationsMapping.BankAccountNumber = bank.AccNumber;
                        paymentInformationsMapping.BankNameAPI = bank.BankName;
                        paymentInformationsMapping.BankBeneficiary = bank.AccHolder;
                        paymentInformationsMapping.BankAccountPrefixVAAPI = resultPrefixVA;
                        paymentInformationsMapping.BankAccountIdAPI = bank.Id;

                        sharedContext.BillingByBank?.Add(paymentInformationsMapping);
                    }
                }

                // Gives up when the list exists but holds no entries at all.
                if (sharedContext.BillingByBank?.Count == 0)
                {
                    Logger.Error("CAN NOT INITIALIZE LIST OF BANK INFO");
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadBankInfoFailed"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
                    return false;
                }

                // The filter view model receives the bank list, and CloseAction lets it close the
                // dialog it lives in.
                GPAPlanBillingInvoiceFilterV2ViewModel billingsFilterVM = new GPAPlanBillingInvoiceFilterV2ViewModel(_navigationService, sharedContext)
                {
                    CloseAction = new Action(() => generalDialog.Close()),
                };

                mainDialogVM.NavigateToDialog(billingsFilterVM);
                // ShowDialog blocks until the dialog closes, and the method then returns true
                // whatever the user did.
                generalDialog.ShowDialog();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        [RelayCommand]
        public void Details()
        {
            try
            {
                if (_navigationService == null || SelectedBilling == null)
                {
                    return;
                }

                if (AuthSharedDataModel != null && AuthSharedDataModel.CurrentAccount != null)
                {
                    GPAMainDigalogViewModel? mainDialogVM = null;
                    GPAGeneralDialog? generalDialog = null;

                    mainDialogVM = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.HISTORY_INVOICES_DETAIL);
                    generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                    {
                        DataContext = mainDialogVM,
                        Owner = Application.Current.MainWindow,
                    };

                    // The detail view model gets the selected row through a fresh shared context,
                    // not through this view model.
                    GPADialogPlanBillingSharedDataModel sharedContext = new GPADialogPlanBillingSharedDataModel
                    {
                        SelectedBilling = SelectedBilling
                    };

                    // Shows the title-bar close button on the detail dialog.
                    generalDialog.TitleBar.ShowClose = true;

                    GPAPlanBillingInvoiceDetailsV2ViewModel vm = new GPAPlanBillingInvoiceDetailsV2ViewModel(_navigationService, sharedContext)
                    {
                        CloseAction = new Action(() => generalDialog.Close()),
                    };
                    mainDialogVM.NavigateToDialog(vm);
                    generalDialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand(CanExecute = nameof(CanPrev))]
        private async Task PrevPageAsync()
        {
            int targetPage = CurrentPage - 1;
            if (CurrentFilter != null) await LoadPageAsync(targetPage, CurrentFilter);
            else await LoadPageAsync(targetPage);
        }

        [RelayCommand(CanExecute = nameof(CanNext))]
        private async Task NextPageAsync()
        {
            int targetPage = CurrentPage + 1;
            if (CurrentFilter != null) await LoadPageAsync(targetPage, CurrentFilter);
            else await LoadPageAsync(targetPage);
        }

        [RelayCommand(AllowConcurrentExecutions = true)]
        public async Task Reload(string param)
        {
            try
            {
                await LoadPageAsync(1);
                CurrentFilter = null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error, 5000);
            }
        }

        /// <summary>
        /// Called on language change; logs any error so the event raiser never sees an exception.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                InitializeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void InitializeText()
        {
            try
            {
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Loads one page into PagedBillings. Errors, including the ones it throws itself, are
        /// caught and logged, and they set ReadyShowData to false. The loading overlay shown at the
        /// start is always closed in finally.
        /// </summary>
        public async Task LoadPageAsync(int page, GPATrustedBillingBilllDataObj? filterData = null)
        {
            try
            {
                ReadyShowData = true;

                await GPALoadingViewModel.ShowOverlayAsync();

                // Page numbers below 1 are raised to 1. There is no upper limit.
                if (page < 1) page = 1;

                string taxIdToGetCustomer = string.Empty;
                string citizenIdToGetCustomer = string.Empty;

                // Enterprise accounts are looked up by tax code, all others by personal number.
                // The unused one is passed as an empty string. If the needed one is empty, the
                // method throws into the catch below.
                if (AuthSharedDataModel?.CurrentAccount?.IsEnterpriseRole == true)
                {
                    taxIdToGetCustomer = AuthSharedDataModel?.CurrentAccount?.TaxCode ?? string.Empty;
                    if (string.IsNullOrEmpty(taxIdToGetCustomer))
                    {
                        throw new Exception("CAN'T GET TB CUSTOMER ID CAUSE TAX ID NUMBER IS EMPTY");
                    }
                }
                else
                {
                    citizenIdToGetCustomer = AuthSharedDataModel?.CurrentAccount?.PersonalNumber ?? string.Empty;
                    if (string.IsNullOrEmpty(citizenIdToGetCustomer))
                    {
                        throw new Exception("CAN'T GET TB CUSTOMER ID CAUSE PERSONAL NUMBER IS EMPTY");
                    }
                }

                // The bill query needs the customer id, so every page load first makes this
                // customer lookup.
                GPATrustedBillingCustomerDataResp? getCustomerResp = await API.GPAAPIManagement.TrustedBillings.Instance.GetCustomerAysnc(taxIdToGetCustomer, citizenIdToGetCustomer);
                if (getCustomerResp == null || getCustomerResp.Data == null)
                {
                    throw new Exception("NOT FOUND TB CUSTOMER WITH TAX ID || PERSONAL NUMBER " + taxIdToGetCustomer);
                }

                string customerId = getCustomerResp.Data.CustomerId ?? string.Empty;

                // Page number and page size are sent as strings. filterData may be null, which
                // means unfiltered.
                GPATrustedBillingGetBillDataResp invoicesResp = await API.GPAAPIManagement.TrustedBillings.Instance.GetBillsAysnc(page.ToString(), PageSize.ToString() , customerId, filterData);
                // A disconnected network just returns quietly. Any other failure is thrown so it
                // gets logged. Either way, paging values and rows stay as they were.
                if (!invoicesResp.IsSuccess)
                {
                    ReadyShowData = false;
                    if (!invoicesResp.IsDisconnectedInternet)
                    {
                        throw new Exception("FAILED TO CALL PAGING API");
                    }
                    return;
                }

                // TotalRecords is cast to int, and the counters are set before the rows are
                // checked. So an empty result still updates TotalItems, TotalPages and
                // CurrentPage.
                TotalItems = (int)invoicesResp.TotalRecords;
                TotalPages = (int)Math.Ceiling((double)TotalItems / PageSize);
                CurrentPage = page;

                // The old rows are cleared before the emptiness check, so an empty result leaves
                // the grid empty.
                PagedBillings.Clear();
                // Row numbers continue across pages: page 3 at size 5 starts at 11.
                int startOrder = (page - 1) * PageSize + 1;

                // An empty page is treated as an error: the rows stay cleared and the catch logs
                // it.
                if (invoicesResp.Data == null || invoicesResp.Data.Count == 0)
                {
                    ReadyShowData = false;
                    throw new Exception("NOT FOUND INVOICES");
                }

                foreach (GPATrustedBillingBilllDataObj invoice in invoicesResp.Data)
                {
                    // CreatedAt and PaidDate are changed from ISO form to day/month/year with
                    // slashes. A value that fails to parse is shown as it came from the API.
                    string createdOn = invoice.CreatedAt;
                    if (!string.IsNullOrEmpty(createdOn))
                    {
                        DateTime? createdOnDt = GPADateTimeHelper.Parse(createdOn, GPAHelperEnum.DateTimePattern.IsoDateTime, GPAHelperEnum.DateTimeDelimiter.Slash);
                        if (createdOnDt.HasValue)
                        {
                            createdOn = GPADateTimeHelper.Format(createdOnDt.Value, GPAHelperEnum.DateTimePattern.DateMonthYearFull, GPAHelperEnum.DateTimeDelimiter.Slash);
                        }
                    }

                    string paidDate = invoice.PaidDate;
                    if (!string.IsNullOrEmpty(paidDate))
                    {
                        DateTime? paidDt = GPADateTimeHelper.Parse(paidDate, GPAHelperEnum.DateTimePattern.IsoDateTime, GPAHelperEnum.DateTimeDelimiter.Slash);
                        if (paidDt.HasValue)
                        {
                            paidDate = GPADateTimeHelper.Format(paidDt.Value, GPAHelperEnum.DateTimePattern.DateMonthYearFull, GPAHelperEnum.DateTimeDelimiter.Slash);
                        }
                    }

                    // The bank is matched by code, ignoring case, and stays null when the
                    // invoice's bank is unknown.
                    Models.Payment.GPAPaymentInformations? paymentInformationsMapping = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(b => !string.IsNullOrEmpty(b.BankCode) && b.BankCode.ToUpper().Equals(invoice.BankName?.ToUpper()));
                    PagedBillings!.Add(new GPAPlanInvoicesV2Model
                    {
                        NumericalOrder = startOrder++,
                        Id = invoice.Id,
                        InvoiceNumber = invoice.BillNo,
                        InvoiceName = invoice.Rermark,
                        DateCreated = createdOn ?? string.Empty,
                        PaidDate = paidDate ?? string.Empty,
                        Status = invoice.StatusConverted,
                        Amount = GPAHelper.FormatCommaNumbers(invoice.TotalDue ?? 0) ?? "",
                        BankInfo = paymentInformationsMapping
                    });
                }

                if (PagedBillings.Any())
                {
                    // Restores the cached selected invoice when its Id is on this page. Otherwise
                    // the first row is selected.
                    GPAPlanInvoicesV2Model? selectedInvoiceCache = _cacheService?.Get<GPAPlanInvoicesV2Model>("TrustedBillingInvoicesSelectedInvoice");
                    GPAPlanInvoicesV2Model? selectedInCurrentPage = null;
                    if (selectedInvoiceCache is not null)
                    {
                        selectedInCurrentPage = PagedBillings.FirstOrDefault(x => x.Id == selectedInvoiceCache.Id);
                    }
                    SelectedBilling = selectedInCurrentPage ?? PagedBillings.First();
                }
                else
                {
                    SelectedBilling = null;
                    ReadyShowData = false;
                }

                // PagedBillings is changed in place, and TotalItems and TotalPages do not notify
                // their dependents. So bindings and the prev/next CanExecute state are refreshed
                // by hand here.
                OnPropertyChanged(nameof(PagedBillings));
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
                ReadyShowData = false;
            }
            finally
            {
                // Also runs after the early return on a failed API call, so the overlay never
                // stays open.
                await GPAHelper.CloseLoadingAsync();
            }
        }

        /// <summary>
        /// Saves the new size to the cache, then reloads page 1 with the current filter. The load
        /// is not awaited.
        /// </summary>
        partial void OnPageSizeChanged(int value)
        {
            _cacheService?.Set<int>("TrustedBillingInvoicesRowPerPage", value);
            if (CurrentFilter == null) LoadPageAsync(1);
            else LoadPageAsync(1, CurrentFilter);
        }

        /// <summary>
        /// Only FILTER_INVOICES with a filter payload does anything: it stores the filter and
        /// reloads page 1. SWITCHED_ACCOUNT and all other types are ignored. Because the method is
        /// async void, the sender does not wait for the reload.
        /// </summary>
        public async void Receive(GPAMessageViewModelService messageViewModelService)
        {
            GPAMVVMEnum.MessageType? messageType = messageViewModelService.MessageType;
            switch (messageType)
            {
                case GPAMVVMEnum.MessageType.FILTER_INVOICES:
                    object? payload1 = messageViewModelService.Payload;

                    if (payload1 is GPATrustedBillingBilllDataObj filterData)
                    {
                        CurrentFilter = filterData;
                        await LoadPageAsync(1, filterData); //RELOAD
                    }
                    break;
                case GPAMVVMEnum.MessageType.SWITCHED_ACCOUNT:
                    break;
            }
        }

        /// <summary>
        /// Safe to call more than once. It removes this instance from every
        /// WeakReferenceMessenger.Default registration.
        /// </summary>
        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            WeakReferenceMessenger.Default.UnregisterAll(this);
            _isDisposed = true;
            GC.SuppressFinalize(this);
        }

    }
}
