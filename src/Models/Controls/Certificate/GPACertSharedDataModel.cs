/*
 * Acts as the MVVM view model shared by certificate controls, with CommunityToolkit generating its
 * observable properties and commands. Certificates holds the full list. ApplyFilter copies the
 * entries that match SearchKeyword into FilteredCertificates, sorts them and slices the current
 * page into PagedCertificates. Every change to FilteredCertificates rebuilds the issuer, issued-to
 * and request-type dropdown lists, each headed by a localized "All" entry. DaysRemaining,
 * SignaturesLeft and BalanceLeft map to status brushes from application resources. Theme and
 * language change events refresh those brushes and the localized texts.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Constants;
using ValleVia.Extensions;
using ValleVia.Models.Certificates;
using ValleVia.Models.Controls.TrustedSIC;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ValleVia.Enums;
using ValleVia.Services;
using ValleVia.Helpers;
using log4net;
using System;

namespace ValleVia.Models.Controls.Certificate
{
    /// <summary>
    /// Shared data model dùng chung giữa các control hiển thị chứng thư số.
    /// </summary>
    public partial class GPACertSharedDataModel : ObservableObject
    {
        /// <summary>
        /// The catch blocks in ApplyFilter, UpdateColorBalanceText and OnLanguageChanged use this
        /// logger, so their errors are logged and not rethrown to the view.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPACertSharedDataModel)));
        // ------------------------------------------------------------------
        // Public Properties
        // ------------------------------------------------------------------

        [ObservableProperty]
        private bool _isPersonalRole = false;
        
        [ObservableProperty]
        private string _ownerName = string.Empty;

        /// <summary>
        /// Holds the unfiltered source list. FilteredCertificates is rebuilt from it only when
        /// ApplyFilter runs.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GPACertInfoModel> _certificates = new();

        /// <summary>
        /// The constructor attaches its CollectionChanged handler to this instance. Code should
        /// clear and refill this collection rather than assign a new one, or item listeners,
        /// dropdown rebuilds and paging stop following it.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GPACertInfoModel> _filteredCertificates = new();

        [ObservableProperty]
        private ObservableCollection<GPACertInfoModel> _certificatesByHUBCA = new();

        [ObservableProperty]
        private ObservableCollection<GPACertInfoModel> _signingAppNames = new();

        /// <summary>
        /// ApplyFilter sets this to the first filtered certificate after sorting, or to null when
        /// nothing matches.
        /// </summary>
        [ObservableProperty]
        private GPACertInfoModel? _selectedCertificate;

        /// <summary>
        /// Every change runs ApplyFilter through OnSearchKeywordChanged. Null, empty or whitespace
        /// shows the whole list.
        /// </summary>
        [ObservableProperty]
        private string _searchKeyword;

        /// <summary>
        /// Stays null until ApplyFilter first runs, then is true exactly when FilteredCertificates
        /// is empty.
        /// </summary>
        [ObservableProperty]
        private bool? _isNoResult;

        /// <summary>
        /// The default 5 falls in the 1..10 band, so DaysRemainingTextColor starts with the warning
        /// brush.
        /// </summary>
        [ObservableProperty]
        private int _daysRemaining = 5;

        /// <summary>
        /// The default 50 is above 10, so SignaturesLeftTextColor starts with the success brush.
        /// </summary>
        [ObservableProperty]
        private int _signaturesLeft = 50;

        /// <summary>
        /// A field initializer does not go through the generated setter, so this default never
        /// reaches OnBalanceLeftChanged. The balance colour, type and text stay at their initial
        /// values until a value is assigned.
        /// </summary>
        [ObservableProperty]
        private long _balanceLeft = -1;

        /// <summary>
        /// Reads Application.Current.Resources at construction, so the model needs a running WPF
        /// Application.
        /// </summary>
        [ObservableProperty]
        private Brush _balancecLeftTextColor = (Brush)Application.Current.Resources["GPAStatusErrorBrush"];

        [ObservableProperty]
        private long? _payAsSignSignaturesLeft = 0L;

        [ObservableProperty]
        private bool _isShowConsumeHistory = true;

        /// <summary>Icon SVG name cho các toolbar button. Định nghĩa tại đây để sau này thay đổi chỉ cần sửa một chỗ.</summary>
        public string SearchSVGLogoName { get; set; } = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.SEARCH);
        public string AddSVGLogoName { get; set; } = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.ADD);
        public string RefreshSVGLogoName { get; set; } = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.REFESH);
        public string InfoSVGLogoName { get; set; } = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.INFO);
        public string CertSVGLogoName { get; set; } = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.CERTIFICATE);
        public string HistorySVGLogoName { get; set; } = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.HISTORY);
        public string ThreeDotSVGLogoName { get; set; } = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.THREE_DOTS);
        public string CurencySVGLogoName { get; set; } = GPAEnumExtension.GetDescription(GPAGUIEnum.SvgIconName.CURENCY);

        /// <summary>Certificates sau khi phân trang — DataGrid bind vào đây</summary>
        [ObservableProperty]
        private ObservableCollection<GPACertInfoModel> _pagedCertificates = new();

        /// <summary>Trang hiện tại (bắt đầu từ 1)</summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanPrev), nameof(CanNext),
                          nameof(StartItem), nameof(EndItem))]
        private int _currentPage = 1;

        /// <summary>Tổng số trang</summary>
        [ObservableProperty]
        private int _totalPages = 1;

        /// <summary>Số dòng mỗi trang</summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(StartItem), nameof(EndItem),
                          nameof(CanPrev), nameof(CanNext))]
        private int _pageSize = 5;

        /// <summary>Tổng số kết quả sau filter</summary>
        public int TotalItems { get; set; } = 0;

        /// <summary>Các lựa chọn page size</summary>
        [ObservableProperty]
        private ObservableCollection<int> pageSizeOptions = new() { 5, 10, 20, 50, 100 };

        /// <summary>
        /// Evaluated on every read: values of 0 or less give the error brush, 1 to 10 the warning
        /// brush, and more than 10 the success brush. Only OnDaysRemainingChanged and the theme
        /// handler raise change notification for it.
        /// </summary>
        public Brush DaysRemainingTextColor => DaysRemaining <= 0 ? (Brush)Application.Current.Resources["GPAStatusErrorBrush"]
                                             : DaysRemaining <= 10 ? (Brush)Application.Current.Resources["GPAStatusWarningBrush"]
                                             : (Brush)Application.Current.Resources["GPAStatusSuccessBrush"];
 

        /// <summary>
        /// Uses the same bands as DaysRemainingTextColor. For example, 0 gives error, 7 gives
        /// warning and 11 gives success.
        /// </summary>
        public Brush SignaturesLeftTextColor => SignaturesLeft <= 0 ? (Brush)Application.Current.Resources["GPAStatusErrorBrush"]
                                              : SignaturesLeft <= 10 ? (Brush)Application.Current.Resources["GPAStatusWarningBrush"]
                                              : (Brush)Application.Current.Resources["GPAStatusSuccessBrush"];

        /// <summary>
        /// Serves as CanExecute for PrevPageCommand. Commands do not requery on their own, so
        /// GoToPage and UpdatePaging call NotifyCanExecuteChanged after each page change.
        /// </summary>
        public bool CanPrev => CurrentPage > 1;
        /// <summary>
        /// When TotalPages is 0 (empty list) and CurrentPage is 1, this is false.
        /// </summary>
        public bool CanNext => CurrentPage < TotalPages;
        /// <summary>
        /// Worked example: TotalItems 12, PageSize 5 and CurrentPage 3 give (3-1)*5+1 = 11. While
        /// TotalItems is 0 it returns 0.
        /// </summary>
        public int StartItem => TotalItems == 0 ? 0
                    : (CurrentPage - 1) * PageSize + 1;

        /// <summary>
        /// With the same numbers this gives Math.Min(15, 12) = 12, so the label reads 11 to 12.
        /// </summary>
        public int EndItem => TotalItems == 0 ? 0
                    : Math.Min(CurrentPage * PageSize, TotalItems);
        /// <summary>
        /// Dùng cho quản lý bộ nhớ, tránh khai báo và huỷ liên tục trong RebuildFilteredCollections
        /// </summary>
        public ObservableCollection<GPACertInfoModel> CertificatesByIssuer { get; } = new();
        /// <summary>
        /// Receives, after its "All" entry, the first certificate for each distinct IssuedTo and
        /// IssuerBy pair. RebuildFilteredCollections clears and refills it in place.
        /// </summary>
        public ObservableCollection<GPACertInfoModel> CertificatesByIssuedToIssuer { get; } = new();
        /// <summary>
        /// Receives, after its "All" entry, one certificate per distinct RequestType, also rebuilt
        /// in place.
        /// </summary>
        public ObservableCollection<GPACertInfoModel> CertificatesByRequestType { get; } = new();
        /// <summary>
        /// The constructor replaces this with a fixed list of signing-status options. Filtering
        /// never rebuilds it.
        /// </summary>
        public ObservableCollection<GPACertInfoModel> CertificatesBySigningStatus { get; } = new();
        /// <summary>
        /// The constructor replaces this with a fixed list of certificate-status options that does
        /// not depend on the loaded certificates.
        /// </summary>
        public ObservableCollection<GPACertInfoModel> CertificatesByStatus { get; } = new();

        /// <summary>
        /// UpdateColorBalanceText sets this, and InitializeText reads it to choose the balance
        /// notice text.
        /// </summary>
        [ObservableProperty]
        private GPAGUIEnum.BalanceType _balanceTypeDisplay = GPAGUIEnum.BalanceType.NORMAL;

        /// <summary>
        /// Listens on every item in FilteredCertificates, so flipping IsNew on any item reorders
        /// the whole filtered list.
        /// </summary>
        private void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GPACertInfoModel.IsNew))
                SortCertificates();
        }

        /// <summary>
        /// Puts items with IsNew true first. LINQ ordering is stable, so items keep their previous
        /// relative order within each group. PagedCertificates is not refreshed here; it shows the
        /// new order after the next UpdatePaging.
        /// </summary>
        private void SortCertificates()
        {
            // Takes a snapshot with ToList before clearing, because Clear would otherwise empty
            // the sequence being enumerated.
            var sorted = FilteredCertificates.OrderByDescending(c => c.IsNew == true).ToList();
            // Clear and each Add raise CollectionChanged. Re-sorting therefore re-runs the item
            // subscription logic and RebuildFilteredCollections once per item.
            FilteredCertificates.Clear();
            foreach (var item in sorted)
                FilteredCertificates.Add(item);
        }

        /// <summary>
        /// Wires the collection and theme handlers first, then replaces the two status option
        /// lists, sets the initial paging and subscribes to language changes.
        /// </summary>
        public GPACertSharedDataModel()
        {
            FilteredCertificates.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (GPACertInfoModel item in e.NewItems)
                    {
                        // Removes the handler before adding it, so an item added again, as during
                        // sorting, ends up with one subscription rather than several.
                        item.PropertyChanged -= Item_PropertyChanged;
                        item.PropertyChanged += Item_PropertyChanged;
                    }

                // A Clear raises a Reset event whose OldItems is null, so handlers are detached
                // here only on Remove or Replace events.
                if (e.OldItems != null)
                    foreach (GPACertInfoModel item in e.OldItems)
                        item.PropertyChanged -= Item_PropertyChanged;

                // Runs on every collection event, so filling n items rebuilds the dropdown lists n
                // times.
                RebuildFilteredCollections();
            };

            // Đăng ký nghe sự kiện đổi theme toàn cục
            GPAThemeManagerService.ThemeChanged += () =>
            {
                // Gọi lại hàm tính toán màu để nó lấy Resource mới, sau đó báo View cập nhật lại màu
                UpdateColorBalanceText(this.BalanceLeft);

                // Ép binding tính toán lại Color và Display của các property phụ thuộc
                OnPropertyChanged(nameof(DaysRemainingTextColor));
                OnPropertyChanged(nameof(SignaturesLeftTextColor));
                OnPropertyChanged(nameof(BalancecLeftTextColor));
                OnPropertyChanged(nameof(BalanceTypeDisplay));
            };

            // Each option is an otherwise empty certificate model whose HistorySigningStatus holds
            // the enum member name, with ALL first.
            CertificatesBySigningStatus = new()
            {
                new() {HistorySigningStatus = GPAAPIConstants.WorkflowEndpoints.HistorySigningStatus.ALL.ToString() },
                new() {HistorySigningStatus = GPAAPIConstants.WorkflowEndpoints.HistorySigningStatus.SUCCESS.ToString() },
                new() {HistorySigningStatus = GPAAPIConstants.WorkflowEndpoints.HistorySigningStatus.REJECTED.ToString() },
                new() {HistorySigningStatus = GPAAPIConstants.WorkflowEndpoints.HistorySigningStatus.FAILED.ToString() },
                new() {HistorySigningStatus = GPAAPIConstants.WorkflowEndpoints.HistorySigningStatus.EXPIRED.ToString() },
            };

            // Built the same way as the signing-status options, again with ALL first.
            CertificatesByStatus = new()
            {
                new() {HistoryCertStatus = GPAAPIConstants.WorkflowEndpoints.HistoryCertStatus.ALL.ToString() },
                new() {HistoryCertStatus = GPAAPIConstants.WorkflowEndpoints.HistoryCertStatus.DONE.ToString() },
                new() {HistoryCertStatus = GPAAPIConstants.WorkflowEndpoints.HistoryCertStatus.REJECTED.ToString() },
                new() {HistoryCertStatus = GPAAPIConstants.WorkflowEndpoints.HistoryCertStatus.FAILED.ToString() },
                new() {HistoryCertStatus = GPAAPIConstants.WorkflowEndpoints.HistoryCertStatus.EXPIRED.ToString() },
                new() {HistoryCertStatus = GPAAPIConstants.WorkflowEndpoints.HistoryCertStatus.WAITING_FOR_APPROVAL_IN_VNEID.ToString() },
                new() {HistoryCertStatus = GPAAPIConstants.WorkflowEndpoints.HistoryCertStatus.GENERATE_SESSION_SUCCESS.ToString() },
                new() {HistoryCertStatus = GPAAPIConstants.WorkflowEndpoints.HistoryCertStatus.WAITING_EMAIL_VERIFY.ToString() },
                new() {HistoryCertStatus = GPAAPIConstants.WorkflowEndpoints.HistoryCertStatus.WAITING_MOBILE_VERIFY.ToString() },
                new() { HistoryCertStatus = GPAAPIConstants.WorkflowEndpoints.HistoryCertStatus.NOT_VERIFIED.ToString() },
            };

            // With an empty list this sets TotalPages to 0 and CurrentPage to 1 and clears
            // PagedCertificates.
            UpdatePaging();
            // OnLanguageChanged re-localizes the "All" entries and the balance notice.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Filter và sync cả hai DataGrid cùng lúc
        /// </summary>
        [RelayCommand]
        public void ApplyFilter()
        {
            try
            {
                // When Certificates is null nothing changes, including the selection and paging.
                if (this.Certificates is not null)
                {
                    // Raises a Reset event, which triggers one dropdown rebuild before the refill.
                    FilteredCertificates.Clear();

                    IEnumerable<GPACertInfoModel> source;

                    if (string.IsNullOrWhiteSpace(SearchKeyword))
                    {
                        source = Certificates;
                    }
                    else
                    {
                        // The keyword and each field go through ToLower and the same
                        // RemoveDiacritics helper, so matching is case-insensitive and compares
                        // the helper's outputs.
                        var keywordNoDiacritics = GPAHelper.RemoveDiacritics(
                                                    SearchKeyword.ToLower());

                        // A certificate matches when IssuedTo, IssuerBy or the description of Type
                        // contains the keyword. Null or empty fields are skipped. The query is
                        // lazy and runs during the foreach below.
                        source = Certificates.Where(cert =>
                            (!string.IsNullOrEmpty(cert.IssuedTo) && GPAHelper.RemoveDiacritics(cert.IssuedTo.ToLower()).Contains(keywordNoDiacritics))
                            || (!string.IsNullOrEmpty(cert.IssuerBy) && GPAHelper.RemoveDiacritics(cert.IssuerBy.ToLower()).Contains(keywordNoDiacritics))
                            || (!string.IsNullOrEmpty(cert.Type?.GetDescription()) && GPAHelper.RemoveDiacritics(cert.Type?.GetDescription()?.ToLower() ?? string.Empty).Contains(keywordNoDiacritics)));
                    }

                    foreach (var cert in source)
                        FilteredCertificates.Add(cert);

                    //Sắp xếp
                    SortCertificates();

                    IsNoResult = FilteredCertificates.Count == 0;

                    // Runs after sorting, so a certificate flagged IsNew is selected first when
                    // one exists.
                    if (FilteredCertificates.Any())
                        SelectedCertificate = FilteredCertificates.First();
                    else
                        SelectedCertificate = null;

                    // Keeps CurrentPage unless the new result has fewer pages, in which case
                    // UpdatePaging clamps it to the last page.
                    UpdatePaging();
                    RebuildFilteredCollections();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("FILTER LIST ACTION_CERTIFICATE FAILED CAUSE", ex);
            }
        }

        /// <summary>
        /// Cập nhật thêm trường dữ liệu cho các bộ lọc
        /// </summary>
        private void RebuildFilteredCollections()
        {
            // The first entry is a placeholder model carrying the localized "All" text. The rest
            // are the filtered certificate objects themselves, one per distinct IssuerBy, in
            // filtered order.
            CertificatesByIssuer.Clear();
            CertificatesByIssuer.Add(new() { IssuerBy = GPALanguagesHelper.Instance.Text["All"] });
            foreach (var cert in FilteredCertificates
                .DistinctBy(c => c.IssuerBy))
                CertificatesByIssuer.Add(cert);

            CertificatesByIssuedToIssuer.Clear();
            CertificatesByIssuedToIssuer.Add(new() { IssuedTo = GPALanguagesHelper.Instance.Text["All"] });
            // Anonymous types compare by value, so two certificates count as duplicates only when
            // both IssuedTo and IssuerBy are equal.
            foreach (var cert in FilteredCertificates
                .DistinctBy(c => new { c.IssuedTo, c.IssuerBy }))
                CertificatesByIssuedToIssuer.Add(cert);

            CertificatesByRequestType.Clear();
            CertificatesByRequestType.Add(new() { RequestType = GPALanguagesHelper.Instance.Text["All"] });
            foreach (var cert in FilteredCertificates
                .DistinctBy(c => c.RequestType))
                CertificatesByRequestType.Add(cert);
        }

        /// <summary>
        /// Picks a brush and BalanceTypeDisplay from the balance. Exactly 0 gives error and ZERO.
        /// Below the role's warning constant gives warning and LOW. Anything else gives success and
        /// NORMAL. The threshold depends on IsPersonalRole at call time.
        /// </summary>
        private void UpdateColorBalanceText(long balanceReference)
        {
            try
            {
                var thresholdLimit = IsPersonalRole ? GPAConstants.WARNING_BLANCE_PERSONAL : GPAConstants.WARNING_BLANCE_ENTERPRISE;
                if (balanceReference == 0L)
                {
                    BalancecLeftTextColor = (Brush)Application.Current.Resources["GPAStatusErrorBrush"];
                    BalanceTypeDisplay = GPAGUIEnum.BalanceType.ZERO;
                }
                else if (balanceReference < thresholdLimit)
                {
                    BalancecLeftTextColor = (Brush)Application.Current.Resources["GPAStatusWarningBrush"];
                    BalanceTypeDisplay = GPAGUIEnum.BalanceType.LOW;
                }
                else
                {
                    BalancecLeftTextColor = (Brush)Application.Current.Resources["GPAStatusSuccessBrush"];
                    BalanceTypeDisplay = GPAGUIEnum.BalanceType.NORMAL;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Generates PrevPageCommand, which can execute only while CanPrev is true.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanPrev))]
        private void PrevPage() => GoToPage(CurrentPage - 1);

        [RelayCommand(CanExecute = nameof(CanNext))]
        private void NextPage() => GoToPage(CurrentPage + 1);

        /// <summary>
        /// Ignores out-of-range pages, so a stale command call cannot move below 1 or past
        /// TotalPages.
        /// </summary>
        private void GoToPage(int page)
        {
            if (page < 1 || page > TotalPages) return;
            CurrentPage = page;
            PrevPageCommand.NotifyCanExecuteChanged();
            NextPageCommand.NotifyCanExecuteChanged();
            UpdatePaging();
        }

        /// <summary>
        /// Takes the page size as a string, as a CommandParameter would supply it. Text that does
        /// not parse is ignored.
        /// </summary>
        [RelayCommand]
        private void SetPageSize(string size)
        {
            if (int.TryParse(size, out var selectedSize))
            {
                // Setting this runs OnPageSizeChanged, which already recomputes the page and calls
                // UpdatePaging, so paging is computed twice here.
                PageSize = selectedSize;
                UpdatePaging();
            }
        }

        /// <summary>
        /// Slices FilteredCertificates into PagedCertificates. Example: 12 items with PageSize 5
        /// give Ceiling(2.4) = 3 pages, and page 3 skips 10 and takes 2.
        /// </summary>
        private void UpdatePaging()
        {
            var total = FilteredCertificates.Count;
            TotalPages = (int)Math.Ceiling((double)total / PageSize);

            // TotalPages is 0 only when the filtered list is empty. CurrentPage stays 1, so
            // CanNext is false and StartItem and EndItem keep their last values.
            if (TotalPages == 0)
            {
                CurrentPage = 1;
                PagedCertificates.Clear();
                PrevPageCommand.NotifyCanExecuteChanged();
                NextPageCommand.NotifyCanExecuteChanged();
                return;
            }

            // Example: on page 4, a filter that leaves 7 items at PageSize 5 gives 2 pages, so the
            // view moves to page 2.
            if (CurrentPage > TotalPages)
                CurrentPage = TotalPages;

            var skip = (CurrentPage - 1) * PageSize;
            var paged = FilteredCertificates.Skip(skip).Take(PageSize).ToList();

            PagedCertificates.Clear();
            foreach (var item in paged)
                PagedCertificates.Add(item);

            // StartItem, EndItem and TotalItems are computed or plain properties, so the view
            // learns of changes only through these explicit notifications.
            OnPropertyChanged(nameof(StartItem));
            OnPropertyChanged(nameof(EndItem));
            OnPropertyChanged(nameof(TotalItems));
            PrevPageCommand.NotifyCanExecuteChanged();
            NextPageCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Must run after UpdateColorBalanceText, because it reads the BalanceTypeDisplay that call
        /// sets. NORMAL clears the notice to an empty string.
        /// </summary>
        private void InitializeText()
        {
            switch (BalanceTypeDisplay)
            {
                case GPAGUIEnum.BalanceType.LOW:
                    NotifyBalanceContent = GPALanguagesHelper.Instance.Text["WarnBalanceContent"];
                    break;
                case GPAGUIEnum.BalanceType.ZERO:
                    NotifyBalanceContent = GPALanguagesHelper.Instance.Text["ZeroBalanceContent"];
                    break;
                default: NotifyBalanceContent = ""; break;
            }
        }

        /// <summary>
        /// Rebuilding the lists replaces the "All" placeholders with text in the new language. The
        /// balance brush and notice are then recomputed in dependency order.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                RebuildFilteredCollections();
                UpdateColorBalanceText(BalanceLeft);
                InitializeText();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Filtering runs on each keyword change, so a keyword bound per keystroke re-filters on
        /// every key.
        /// </summary>
        partial void OnSearchKeywordChanged(string value)
        {
            ApplyFilter();
        }

        partial void OnDaysRemainingChanged(int value)
        {
            OnPropertyChanged(nameof(DaysRemainingTextColor));
        }

        partial void OnSignaturesLeftChanged(int value)
        {
            OnPropertyChanged(nameof(SignaturesLeftTextColor));
        }

        /// <summary>
        /// Order matters: the colour and type are updated first, then notified, and only then is
        /// the notice text chosen from the new type.
        /// </summary>
        partial void OnBalanceLeftChanged(long value)
        {
            UpdateColorBalanceText(value);
            OnPropertyChanged(nameof(BalancecLeftTextColor));
            OnPropertyChanged(nameof(BalanceTypeDisplay));
            InitializeText();
        }

        /// <summary>
        /// Keeps the first item of the old page visible. Example: page 3 at size 5 starts at index
        /// 10, and a new size of 10 gives 10 / 10 + 1 = 2, which shows items 11 to 20.
        /// </summary>
        partial void OnPageSizeChanged(int oldValue, int newValue)
        {
            var firstItemIndex = (CurrentPage - 1) * oldValue;
            // The field already holds newValue, so the generated setter's equality check returns
            // without calling this hook again.
            PageSize = newValue;
            CurrentPage = firstItemIndex / PageSize + 1;
            UpdatePaging();
        }

        /// <summary>
        /// Stays null until InitializeText first runs, which happens when BalanceLeft changes or
        /// the language changes.
        /// </summary>
        [ObservableProperty]
        private string _notifyBalanceContent;

        [ObservableProperty]
        private bool _isReqGetwaySignBySocket = false;

        [ObservableProperty]
        private GPATrustedSICSharedDataModel? _trustedSICShareDataModel = null;
    }
}
