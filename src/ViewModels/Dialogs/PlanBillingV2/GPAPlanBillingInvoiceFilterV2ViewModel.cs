/*
 * Backs a dialog that filters invoice history by date range, invoice status and bank. The
 * constructor restores earlier choices from a keyed selection cache and falls back to the first
 * entry of each shared-data list. The generated change hooks write each later change to status,
 * bank or either date back to that cache. ApplyFilter turns the current selections into a
 * trusted-billing bill data object, sends it as a FILTER_INVOICES message through the default
 * weak-reference messenger, then runs the Cancel command to close the dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Dialogs.PlanBilling;
using ValleVia.Models.PlanBillingV2;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ValleVia.ViewModels.Dialogs.PlanBillingV2
{
    public partial class GPAPlanBillingInvoiceFilterV2ViewModel : GPABaseDialogViewModel
    {
        #region == Initilize ==

        /// <summary>
        /// Logger named after the class name without its namespace.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingInvoiceFilterV2ViewModel)));

        private readonly GPANavigationService _navigationService;
        /// <summary>
        /// Resolved in a field initializer, so it is ready before the constructor body runs. If
        /// App.ServiceProvider is null the field stays null, and every cache read and write below
        /// is skipped through the null-conditional calls.
        /// </summary>
        private GPAISelectionCacheService? _cacheService = App.ServiceProvider?.GetRequiredKeyedService<GPAISelectionCacheService>("HistoryInvoicesFilter");

        [ObservableProperty]
        private GPADialogPlanBillingSharedDataModel _dialogPlanBillingSharedDataModel;

        [ObservableProperty]
        private GPAPlanInvoicesV2Model _selectedInvoiceByStatus;

        [ObservableProperty]
        private Models.Payment.GPAPaymentInformations _selectedInvoiceByBank;

        [ObservableProperty]
        private string _langCalendar = "en-US";

        [ObservableProperty]
        private DateTime? _startDate;

        [ObservableProperty]
        private DateTime? _endDate;

        /// <summary>
        /// Set by whoever shows the dialog; Cancel calls it only when it is not null.
        /// </summary>
        public Action? CloseAction { get; set; }
        public GPAPlanBillingInvoiceFilterV2ViewModel(
            GPANavigationService navigationService,
            GPADialogPlanBillingSharedDataModel sharedDataModel)
        {
            try
            {
                _navigationService = navigationService;
                DialogPlanBillingSharedDataModel = sharedDataModel;
                // With no cache both reads yield null, so the dates stay empty. Restoring through
                // the properties fires the change hooks, which write the same values back to the
                // cache.
                var startDateCache = _cacheService?.Get<DateTime?>("HistoryInvoicesFilterStartDate");
                var endDateCache = _cacheService?.Get<DateTime?>("HistoryInvoicesFilterEndDate");
                if (startDateCache.HasValue)
                {
                    StartDate = startDateCache;
                }
                if (endDateCache.HasValue)
                {
                    EndDate = endDateCache;
                }
                var invoiceStatusCache = _cacheService?.Get<GPAPlanBillingV2Enum.InvoiceStatus?>("HistoryInvoicesFilterStatus");
                // Only the status enum is cached, so the matching list entry is looked up again.
                // If no entry has that status, the selection stays null.
                if (invoiceStatusCache != null)
                {
                    SelectedInvoiceByStatus = DialogPlanBillingSharedDataModel.BillingByStatus?.FirstOrDefault(s => s.Status == invoiceStatusCache);
                }
                else
                {
                    SelectedInvoiceByStatus = DialogPlanBillingSharedDataModel.BillingByStatus?.FirstOrDefault();
                }
                var paymentInformationsCache = _cacheService?.Get<Models.Payment.GPAPaymentInformations>("HistoryInvoicesFilterBank");
                if (paymentInformationsCache != null)
                {
                    // The cached bank object is matched by BankNamePrefix, not by reference.
                    // Entries with a null or empty prefix are skipped.
                    SelectedInvoiceByBank = DialogPlanBillingSharedDataModel.BillingByBank?.FirstOrDefault(s => !string.IsNullOrEmpty(s?.BankNamePrefix) && s.BankNamePrefix.Equals(paymentInformationsCache.BankNamePrefix));
                    if (SelectedInvoiceByBank == null)
                    {
                        // A cached bank that is no longer in the list falls back to the first
                        // entry, like the no-cache case.
                        SelectedInvoiceByBank = DialogPlanBillingSharedDataModel.BillingByBank?.FirstOrDefault();
                    }
                }
                else
                {
                    SelectedInvoiceByBank = DialogPlanBillingSharedDataModel.BillingByBank?.FirstOrDefault();
                }
                Initilize();
                // The language service is a singleton, so this subscription keeps the view model
                // reachable until Dispose removes it.
                GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the dialog may open with some selections not
                // restored.
                Logger.Error(ex);
            }
        }
        #endregion


        #region == Commands ==

        [RelayCommand]
        private void ApplyFilter()
        {
            try
            {
                string FromDateIso8601 = string.Empty;
                string ToDateIso8601 = string.Empty;
                // A date range is sent only when a start date is set. An end date on its own is
                // ignored, and both bounds stay empty strings.
                if (StartDate is DateTime _StartDate)
                {
                    DateTime startDate = _StartDate.Date;
                    // A missing end date means a single day, and the end is moved to the last tick
                    // of its day. Example: start at 14:30 on day D with no end gives from D
                    // 00:00:00 to D 23:59:59.9999999.
                    DateTime endDate = (EndDate ?? _StartDate).Date.AddDays(1).AddTicks(-1);
                    FromDateIso8601 = GPADateTimeHelper.ToIso8601(startDate);
                    ToDateIso8601 = GPADateTimeHelper.ToIso8601(endDate);
                    Logger.Debug($"FILTER INVOICES FROM {FromDateIso8601} - TO {ToDateIso8601}");
                }
                var filter = new GPATrustedBillingBilllDataObj()
                {
                    FromDateToSearch = FromDateIso8601,
                    ToDateToSearch = ToDateIso8601
                };
                // Localized text for "All", compared against display values below to detect the
                // catch-all entry in the current language.
                var FilterAllText = GPALanguagesHelper.Instance.Text["All"];
                if (SelectedInvoiceByStatus?.Status is not null)
                {
                    // The "All" status entry is recognized by its description text, not by an enum
                    // value, and maps to an empty status.
                    if (SelectedInvoiceByStatus.Status.GetDescription().Equals(FilterAllText))
                    {
                        filter.Status = string.Empty;
                    }
                    else
                    {
                        // Maps the UI status enum to the API bill-status descriptions. IN_PROCESS
                        // becomes the API's IN_PROGRESS, and any status not listed sends an empty
                        // status, the same as "All".
                        switch (SelectedInvoiceByStatus.Status)
                        {
                            case GPAPlanBillingV2Enum.InvoiceStatus.PAID:
                                filter.Status = GPAAPIConstants.TrustedBillingsEndpoints.BillStatus.PAID.GetDescription();
                                break;
                            case GPAPlanBillingV2Enum.InvoiceStatus.CLOSED:
                                filter.Status = GPAAPIConstants.TrustedBillingsEndpoints.BillStatus.CLOSED.GetDescription();
                                break;
                            case GPAPlanBillingV2Enum.InvoiceStatus.SCHEDULED:
                                filter.Status = GPAAPIConstants.TrustedBillingsEndpoints.BillStatus.SCHEDULED.GetDescription();
                                break;
                            case GPAPlanBillingV2Enum.InvoiceStatus.DRAFT:
                                filter.Status = GPAAPIConstants.TrustedBillingsEndpoints.BillStatus.DRAFT.GetDescription();
                                break;
                            case GPAPlanBillingV2Enum.InvoiceStatus.IN_PROCESS:
                                filter.Status = GPAAPIConstants.TrustedBillingsEndpoints.BillStatus.IN_PROGRESS.GetDescription();
                                break;
                            case GPAPlanBillingV2Enum.InvoiceStatus.POSTPAID:
                                filter.Status = GPAAPIConstants.TrustedBillingsEndpoints.BillStatus.POSTPAID.GetDescription();
                                break;
                            default:
                                filter.Status = string.Empty;
                                break;
                        }
                    }
                }
                else
                {
                    filter.Status = string.Empty;
                }
                if (SelectedInvoiceByBank != null && !string.IsNullOrEmpty(SelectedInvoiceByBank.BankName))
                {
                    // The display BankName decides whether this is the "All" entry, but the API
                    // receives BankNameAPI.
                    if (!SelectedInvoiceByBank.BankName.Equals(FilterAllText))
                    {
                        filter.BankName = SelectedInvoiceByBank.BankNameAPI;
                    }
                    else
                    {
                        filter.BankName = string.Empty;
                    }
                }
                else
                {
                    filter.BankName = string.Empty;
                }
                // Receivers registered for this message type do the actual filtering; the dialog
                // only publishes the filter.
                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.FILTER_INVOICES, filter));
                // Goes through the generated command so closing follows the same path as a user
                // cancel.
                CancelCommand.Execute(null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        [RelayCommand]
        public async Task Cancel()
        {
            CloseAction?.Invoke();
            // Closes any loading indicator after the dialog's close action has run.
            await GPAHelper.CloseLoadingAsync();
        }
        #endregion


        #region == Utilities ==

        public override void Dispose()
        {
            try
            {
                GPALanguageService.Instance.LanguageChanged -= OnLanguageChanged;
            }
            catch (Exception ex)
            {
                Logger.Error("DISPOSE FAILED CAUSE", ex);
            }
            finally
            {
                // Runs in finally so the base cleanup happens even if unsubscribing throws.
                base.Dispose();
            }
        }
        private void Initilize()
        {
            try
            {

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                // Reruns setup whenever the application language changes.
                Initilize();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        partial void OnSelectedInvoiceByStatusChanged(GPAPlanInvoicesV2Model value)
        {
            // Stores only the Status; a null selection stores null, so the constructor falls back
            // to the first status entry.
            _cacheService?.Set("HistoryInvoicesFilterStatus", value?.Status);
        }

        partial void OnSelectedInvoiceByBankChanged(Models.Payment.GPAPaymentInformations value)
        {
            // Caches the whole payment-information object; the constructor later matches it by
            // BankNamePrefix.
            _cacheService?.Set("HistoryInvoicesFilterBank", value is null ? null : value);
        }

        partial void OnStartDateChanging(DateTime? value)
        {
            try
            {
                // Runs before the new value is stored. When a set start date is being cleared,
                // validity is announced early as well as after the change.
                if (!value.HasValue && StartDate.HasValue)
                {
                    OnPropertyChanged(nameof(IsDateRangeValid));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        partial void OnStartDateChanged(DateTime? value)
        {
            try
            {
                // Both branches announce IsDateRangeValid, so the binding is refreshed after every
                // start-date change.
                if (!value.HasValue)
                {
                    OnPropertyChanged(nameof(IsDateRangeValid));
                }
                else
                {
                    OnPropertyChanged(nameof(IsDateRangeValid));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        partial void OnStartDateChanged(DateTime? oldValue, DateTime? newValue)
        {
            // This generated overload runs alongside the single-argument hook and keeps the cache
            // in step with the start date.
            _cacheService?.Set("HistoryInvoicesFilterStartDate", newValue);
        }

        partial void OnEndDateChanging(DateTime? value)
        {
            try
            {
                // Mirrors the start-date hook: clearing a set end date announces validity before
                // the change.
                if (!value.HasValue && EndDate.HasValue)
                {
                    OnPropertyChanged(nameof(IsDateRangeValid));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        partial void OnEndDateChanged(DateTime? value)
        {
            try
            {
                // Both branches announce IsDateRangeValid after every end-date change.
                if (!value.HasValue || !StartDate.HasValue)
                {
                    OnPropertyChanged(nameof(IsDateRangeValid));
                }
                else
                {
                    OnPropertyChanged(nameof(IsDateRangeValid));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        partial void OnEndDateChanged(DateTime? oldValue, DateTime? newValue)
        {
            // Keeps the cached end date in step, including null when it is cleared.
            _cacheService?.Set("HistoryInvoicesFilterEndDate", newValue);
        }
        /// <summary>
        /// True only when both dates are set or both are empty. Example: a start date with no end
        /// date gives false. ApplyFilter does not consult this property.
        /// </summary>
        public bool IsDateRangeValid => (!StartDate.HasValue && !EndDate.HasValue) || (StartDate.HasValue && EndDate.HasValue);

        #endregion
    }
}
