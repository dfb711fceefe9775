/*
 * Holds the state that plan and billing views share as observable properties: plan, usage, payment
 * and invoice data, billing lists, payment method and bank choices, and a client-side pager over
 * the filtered billings. UpdatePagingBillings turns FilteredBillings, the current page and the
 * page size into PagedBillings. The page commands, the page-size command and the page-size change
 * hook all end by calling it. The range and can-move properties have no backing fields, so
 * explicit change notifications refresh them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Models.Payment;
using ValleVia.Models.PlanBilling;
using log4net;
using System.Collections.ObjectModel;
using System.Linq;

namespace ValleVia.Models.Controls.PlanBilling
{
    public partial class GPAPlanBillingSharedDataModel : ObservableObject
    {
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingSharedDataModel)));

        public GPAPlanBillingSharedDataModel()
        {
            // Errors are logged rather than thrown, so the model is still created if setup fails.
            try
            {
                // FilteredBillings is still empty here, so this only sets zero pages, page 1 and
                // an empty PagedBillings.
                UpdatePagingBillings();

                // Both lists start empty, so these selections resolve to null at construction.
                SelectedPaymentMethod = PaymentMethods.FirstOrDefault();
                SelectedBank = BankInfos.FirstOrDefault();
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #region Common collection and properties

        [ObservableProperty]
        private GPAInvoicePaidInfoModel _invoicePaidInfoModel = new();

        [ObservableProperty]
        private GPAPlanInfoModel _planInfo = new();

        [ObservableProperty]
        private GPAPaymentInfoModel _paymentInfoModel = new();

        [ObservableProperty] 
        private GPAPlanUsageInfoModel _planUsage = new();

        [ObservableProperty]
        private ObservableCollection<GPABillingInfoModel> _billings = [];

        /// <summary>
        /// The pager reads only this list, not Billings. After this list is replaced or changed,
        /// UpdatePagingBillings has to run again for PagedBillings to follow.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GPABillingInfoModel> _filteredBillings = [];

        [ObservableProperty]
        private ObservableCollection<GPAPaymentInformations> _bankInfos = [];

        [ObservableProperty]
        private GPABillingInfoModel _selectedBilling;

        [ObservableProperty]
        private GPAPaymentInformations _selectedPaymentMethod;

        [ObservableProperty]
        private GPAPaymentInformations _selectedBank;

        [ObservableProperty]
        private ObservableCollection<GPAPaymentInformations> _paymentMethods = [];

        #endregion

        #region Billings

        /// <summary>
        /// UpdatePagingBillings refills this in place, so a view bound to it keeps the same
        /// collection instance.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GPABillingInfoModel> _pagedBillings = [];

        [ObservableProperty, NotifyPropertyChangedFor(
            nameof(CanPrevBillings), nameof(CanNextBillings),
            nameof(StartItemBillings), nameof(EndItemBillings))]
        private int _currentPageBillings = 1;

        [ObservableProperty]
        private int _totalPagesBillings = 1;

        [ObservableProperty, NotifyPropertyChangedFor(
            nameof(StartItemBillings), nameof(EndItemBillings),
            nameof(CanPrevBillings), nameof(CanNextBillings))]
        private int _pageSizeBillings = 5;

        public bool CanPrevBillings => CurrentPageBillings > 1;
        public bool CanNextBillings => CurrentPageBillings < TotalPagesBillings;

        public int TotalItemsBillings => FilteredBillings.Count;

        /// <summary>
        /// Gives the first shown item, counting from 1. Page 2 at size 5 gives 6, and with 7 items
        /// EndItemBillings gives min(10, 7) = 7.
        /// </summary>
        public int StartItemBillings =>
            TotalItemsBillings == 0 ? 0 : (CurrentPageBillings - 1) * PageSizeBillings + 1;

        public int EndItemBillings =>
            TotalItemsBillings == 0 ? 0 : System.Math.Min(CurrentPageBillings * PageSizeBillings, TotalItemsBillings);

        [ObservableProperty]
        ObservableCollection<int> pageSizeOptionsBillings = [5, 10, 20, 50, 100];

        /// <summary>
        /// Runs after the new size is stored and keeps the first item of the old page in view. Page
        /// 3 at size 5 starts at index 10, and at size 20 that index lands on page 10 / 20 + 1 = 1.
        /// </summary>
        partial void OnPageSizeBillingsChanged(int oldValue, int newValue)
        {
            int firstItemIndex = (CurrentPageBillings - 1) * oldValue;
            // The value already equals newValue, so this raises no second change.
            PageSizeBillings = newValue;
            CurrentPageBillings = firstItemIndex / PageSizeBillings + 1;
            UpdatePagingBillings();
        }

        [RelayCommand(CanExecute = nameof(CanPrevBillings))]
        private void PrevPageBillinggs() => GoToPageBillings(CurrentPageBillings - 1);

        [RelayCommand(CanExecute = nameof(CanNextBillings))]
        private void NextPageBillings() => GoToPageBillings(CurrentPageBillings + 1);

        private void GoToPageBillings(int page)
        {
            // Out-of-range requests are ignored, which keeps CurrentPageBillings within
            // 1..TotalPagesBillings.
            if (page < 1 || page > TotalPagesBillings) return;
            CurrentPageBillings = page;
            // Refreshes the buttons' enabled state, since CanExecute is not re-read when
            // CurrentPageBillings changes.
            PrevPageBillinggsCommand.NotifyCanExecuteChanged();
            NextPageBillingsCommand.NotifyCanExecuteChanged();
            UpdatePagingBillings();
        }

        [RelayCommand]
        private void SetPageSizeBillings(string size)
        {
            // Text that is not a whole number leaves the page size unchanged.
            if (int.TryParse(size, out var newSize))
            {
                PageSizeBillings = newSize;
                UpdatePagingBillings();
            }
        }

        public void UpdatePagingBillings()
        {
            int total = FilteredBillings.Count;
            // Rounds up so a partial last page counts: 12 items at size 5 gives 3 pages.
            TotalPagesBillings = (int)System.Math.Ceiling((double)total / PageSizeBillings);

            // Only an empty list gives zero pages, and the page is then reset to 1 rather than 0.
            if (TotalPagesBillings == 0)
            {
                CurrentPageBillings = 1;
                PagedBillings.Clear();
                return;
            }

            // Clamps the page after the list shrinks, for example from 3 pages to 2 while on page
            // 3.
            if (CurrentPageBillings > TotalPagesBillings)
                CurrentPageBillings = TotalPagesBillings;

            int skip = (CurrentPageBillings - 1) * PageSizeBillings;
            // Numbering continues across pages, so page 2 at size 5 gets 6 to 10. It is written
            // into NumericalOrder on the shared billing items themselves.
            int displayed = (CurrentPageBillings - 1) * PageSizeBillings + 1;
            var pageItems = FilteredBillings.Skip(skip).Take(PageSizeBillings).ToList();

            PagedBillings.Clear();
            foreach (var item in pageItems)
            {
                item.NumericalOrder = displayed++;
                PagedBillings.Add(item);
            }

            // These properties are computed from FilteredBillings.Count and the pager values, so
            // they are raised by hand here.
            OnPropertyChanged(nameof(StartItemBillings));
            OnPropertyChanged(nameof(EndItemBillings));
            OnPropertyChanged(nameof(TotalItemsBillings));
            PrevPageBillinggsCommand.NotifyCanExecuteChanged();
            NextPageBillingsCommand.NotifyCanExecuteChanged();
        }

        #endregion
    }
}
