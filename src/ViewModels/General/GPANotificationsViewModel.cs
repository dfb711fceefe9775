/*
 * Backs a notifications panel that reads the shared AppModelBase.Notifications collection, filters
 * it by category tab and search text, and shows it one page at a time. ApplyFilter rebuilds the
 * private filtered list, resets to page 1 and calls CalculatePagination and LoadCurrentPage, which
 * copies one slice into FilteredNotification. Changes to the category, the search text, the page
 * size or the source collection all lead back into this path. Per-category counts are recomputed
 * as strings when the source collection changes or all items are marked read. ViewDetails
 * dispatches the selected notification on its tab and the runtime type of its Data to certificate,
 * invoice, invitation, plan or update handling, and some of these open a modal dialog owned by the
 * main window.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Models.Certificates;
using ValleVia.Models.Controls.Setting;
using ValleVia.Models.Dialogs.Auth;
using ValleVia.Models.Generals;
using ValleVia.Models.PlanBillingV2;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.Dialogs.Auth;
using ValleVia.ViewModels.Windows;
using ValleVia.Views.Dialogs;
using log4net;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace ValleVia.ViewModels.General
{
    public partial class GPANotificationsViewModel : GPABaseViewModel, IRecipient<GPAMessageViewModelService>
    {

        // Declaration Zone: Fields
        // ----------------------------------

        // Service Zone: Private
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPANotificationsViewModel)));
        /// <summary>
        /// Handed to every dialog view model this class creates, so invoice and invitation dialogs
        /// share the panel's navigation service.
        /// </summary>
        public readonly GPANavigationService _navigationService;
        /// <summary>
        /// Every notification that passes the current category and search filter, in sorted order;
        /// FilteredNotification only holds one page sliced from this list by LoadCurrentPage.
        /// </summary>
        private List<GPANotificationModel> _filteredAllNotifications = [];

        // MVVM Zone: Property
        // ----------------
        public const string NUM_OF_NOTIFY_MAX_DISPLAY = "99+";
        public const int NUM_OF_NOTIFY_MAX = 99;
        /// <summary>
        /// Only used when it is a GPAMainCertViewModel, whose commands open plan and billing or
        /// settings; with any other parent those actions do nothing.
        /// </summary>
        [ObservableProperty] private GPABaseViewModel? _parentViewModel;
        [ObservableProperty] public partial bool IsOfAllNotification { get; set; }
        /// <summary>
        /// Holds the visible page only, and its items are subscribed to Item_PropertyChanged while
        /// they are on it.
        /// </summary>
        [ObservableProperty] public partial ObservableCollection<GPANotificationModel> FilteredNotification { get; set; } = [];
        [ObservableProperty] public partial GPANotificationModel? SelectedNotification { get; set; }
        [ObservableProperty] public partial string? SearchKeyword { get; set; }
        /// <summary>
        /// True when the filter leaves nothing to show, which differs from IsNoNotification, set
        /// when the whole source collection is empty.
        /// </summary>
        [ObservableProperty] public partial bool? IsNoResult { get; set; }
        [ObservableProperty] public partial bool? IsNoNotification { get; set; }
        [ObservableProperty] public partial GPASettingsEnum.NotifiationsType SelectedNotificationType { get; set; } = GPASettingsEnum.NotifiationsType.ALL;
        /// <summary>
        /// The five IsNavigateTo flags mirror the selected tab: each category command sets its own
        /// flag true and the other four false.
        /// </summary>
        [ObservableProperty] public partial bool IsNavigateToAll { get; set; } = false;
        [ObservableProperty] public partial bool IsNavigateToCerts { get; set; } = false;
        [ObservableProperty] public partial bool IsNavigateToInvitations { get; set; } = false;
        [ObservableProperty] public partial bool IsNavigateToPayments { get; set; } = false;
        [ObservableProperty] public partial bool IsNavigateToSystem { get; set; } = false;
        /// <summary>
        /// Badge counts kept as text; RefreshNotificationCount fills them from the whole source
        /// collection, not from the filtered list.
        /// </summary>
        [ObservableProperty] public partial string? AllNotificationCount { get; set; }
        [ObservableProperty] public partial string? InvitationNotificationCount { get; set; }
        [ObservableProperty] public partial string? CertificateNotificationCount { get; set; }
        [ObservableProperty] public partial string? SystemNotificationCount { get; set; }

        [ObservableProperty] public partial ObservableCollection<int> PageSizeOptions { get; set; } = [5, 10, 20, 50];
        /// <summary>
        /// Changing it returns to page 1; values of zero or less are skipped by OnPageSizeChanged
        /// and replaced with 10 by CalculatePagination.
        /// </summary>
        [ObservableProperty] public partial int PageSize { get; set; } = 5;
        [ObservableProperty] public partial int CurrentPage { get; set; } = 1;
        [ObservableProperty] public partial int TotalPages { get; set; } = 1;
        /// <summary>
        /// Size of the filtered list, set by ApplyFilter and used for the page count, the
        /// empty-result flag and the button flags.
        /// </summary>
        [ObservableProperty] public partial int TotalItems { get; set; } = 0;
        [ObservableProperty] public partial bool CanPrev { get; set; }
        [ObservableProperty] public partial bool CanNext { get; set; }
        [ObservableProperty] public partial bool ReadyShowData { get; set; }


        // Constructor Zone
        // ----------------------------------

        public GPANotificationsViewModel(bool isOffAllNotification, GPANavigationService navigationService, GPABaseViewModel parentViewModel)
        {
            // A failure in any step below is logged and the view model is still built with
            // whatever state was reached.
            try
            {
                IsActive = true;
                _navigationService = navigationService;


                IsOfAllNotification = isOffAllNotification;
                ParentViewModel = parentViewModel;

                RefreshNotificationCount();

                // The handler is attached only when the source exists now; if it is null here,
                // later changes to it are not observed by this instance.
                if (AppModelBase.Notifications != null)
                {
                    AppModelBase.Notifications.CollectionChanged += Notifications_CollectionChanged;
                }

                // Builds the first page; SelectedNotificationType starts at ALL, so the filter
                // covers every notification.
                ApplyFilter();
                // Sets the tab flags for the ALL view. Because the type is already ALL, the
                // generated setter sees no change and OnSelectedNotificationTypeChanged does not
                // run, so the list is not filtered a second time.
                AllNotifiationsCommand.Execute(null);
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }
            _parentViewModel = parentViewModel;
        }


        // MVVM Zone: Command
        // ----------------
        [RelayCommand]
        public void ApplyFilter()
        {
            try
            {
                // A null source is treated as empty, giving zero items, one page and IsNoResult
                // true.
                IEnumerable<GPANotificationModel> query = AppModelBase.Notifications ?? [];

                if (SelectedNotificationType != GPASettingsEnum.NotifiationsType.ALL)
                {
                    query = query.Where(x => x.Type == SelectedNotificationType);
                }

                if (!string.IsNullOrWhiteSpace(SearchKeyword))
                {
                    // The keyword is trimmed, lowercased and passed through RemoveDiacritics once;
                    // IsMatchSearch puts each field through the same lowercase and
                    // RemoveDiacritics steps, so both sides are compared in the same form.
                    var keywordNoDiacritics = GPAHelper.RemoveDiacritics(SearchKeyword.Trim().ToLower());
                    // Title, subtitle and date text are each checked, and one match is enough to
                    // keep the notification.
                    query = query.Where(notify =>
                        IsMatchSearch(notify.Title, keywordNoDiacritics) ||
                        IsMatchSearch(notify.SubTitle, keywordNoDiacritics) ||
                        IsMatchSearch(notify.DateTime, keywordNoDiacritics)
                    );
                }

                // OrderByDescending is a stable sort on a bool, so new items (true) come first
                // while each group keeps its source order: [old A, new B, old C] becomes [B, A,
                // C].
                _filteredAllNotifications = query
                    .OrderByDescending(x => x.IsNew)
                    .ToList();

                TotalItems = _filteredAllNotifications.Count;
                // Every new filter result starts from page 1; CalculatePagination then clamps the
                // page and sets the button flags before LoadCurrentPage takes the slice.
                CurrentPage = 1;
                CalculatePagination();
                LoadCurrentPage();
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Blank or whitespace fields never match. Contains is an ordinal substring test, so the
        /// keyword must already be lowercased and stripped the same way, which ApplyFilter does.
        /// </summary>
        private static bool IsMatchSearch(string value, string keyword)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;

            var valueNoDiacritics = GPAHelper.RemoveDiacritics(value.ToLower());
            return valueNoDiacritics.Contains(keyword);
        }
        private void RefreshFilteredNotification(IEnumerable<GPANotificationModel> items)
        {
            // ⚠️ Unsubscribe ก่อนเคลียร์ collection
            foreach (var old in FilteredNotification)
            {
                // Handlers come off the items leaving the page first, so an IsNew change on an
                // item no longer shown does not re-sort the current page.
                old.PropertyChanged -= Item_PropertyChanged;
            }

            FilteredNotification?.Clear();
            // Each new page item is subscribed once; SortNotifications later clears and re-adds
            // these same items without touching their handlers, so they are not subscribed twice.
            foreach (var item in items)
            {
                // ✅ subscribe เพื่อรับเหตุการณ์เมื่อ IsNew เปลี่ยน
                item.PropertyChanged += Item_PropertyChanged;
                FilteredNotification?.Add(item);
            }
        }
        /// <summary>
        /// The five category commands differ only in which flag and type they set. Assigning
        /// SelectedNotificationType last triggers OnSelectedNotificationTypeChanged, which
        /// refilters and clears the search, but only when the type actually changes; picking the
        /// current tab again leaves the list as it is.
        /// </summary>
        [RelayCommand]
        private void AllNotifiations()
        {
            try
            {
                IsNavigateToAll = true;
                IsNavigateToCerts = false;
                IsNavigateToInvitations = false;
                IsNavigateToPayments = false;
                IsNavigateToSystem = false;
                SelectedNotificationType = GPASettingsEnum.NotifiationsType.ALL;
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Shows only CERTIFICATE notifications; a selected item here is opened through the
        /// CERTIFICATE case of HandleSelectedNotification.
        /// </summary>
        [RelayCommand]
        private void CertNotifiations()
        {
            try
            {
                IsNavigateToCerts = true;
                IsNavigateToAll = false;
                IsNavigateToInvitations = false;
                IsNavigateToPayments = false;
                IsNavigateToSystem = false;
                SelectedNotificationType = GPASettingsEnum.NotifiationsType.CERTIFICATE;
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Shows only INVITATION notifications; opening one shows the invitation dialog and then
        /// removes that notification.
        /// </summary>
        [RelayCommand]
        private void InvitationNotifiations()
        {
            try
            {
                IsNavigateToInvitations = true;
                IsNavigateToCerts = false;
                IsNavigateToAll = false;
                IsNavigateToPayments = false;
                IsNavigateToSystem = false;
                SelectedNotificationType = GPASettingsEnum.NotifiationsType.INVITATION;
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Shows only PAYMENTS notifications; HandleSelectedNotification does nothing for items
        /// viewed on this tab, whatever their data.
        /// </summary>
        [RelayCommand]
        private void PaymentNotifiations()
        {
            try
            {
                IsNavigateToPayments = true;
                IsNavigateToCerts = false;
                IsNavigateToAll = false;
                IsNavigateToInvitations = false;
                IsNavigateToSystem = false;
                SelectedNotificationType = GPASettingsEnum.NotifiationsType.PAYMENTS;
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// SYSTEM items can carry an invoice, a plan data type or an update helper, each handled by
        /// its own case in HandleSelectedNotification.
        /// </summary>
        [RelayCommand]
        private void SystemNotifiations()
        {
            try
            {
                IsNavigateToSystem = true;
                IsNavigateToCerts = false;
                IsNavigateToAll = false;
                IsNavigateToPayments = false;
                IsNavigateToInvitations = false;
                SelectedNotificationType = GPASettingsEnum.NotifiationsType.SYSTEM;
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }
        }
        [RelayCommand]
        private async Task MarkAllAsRead()
        {
            try
            {
                await GPAHelper.ShowLoadingAsync();
                // The guard checks AppModelBase.Notifications, while the loop walks
                // GPANotificationsService.Instance.Notifications and picks only items whose IsNew
                // is true.
                if (AppModelBase.Notifications != null && AppModelBase.Notifications.Count != 0)
                {
                    foreach (GPANotificationModel notification in GPANotificationsService.Instance.Notifications.Where(x => x.IsNew))
                    {
                        GPANotificationsService.Instance.MarkAsRead(notification);
                    }
                    // Counts are refreshed directly; ApplyFilter is not called here.
                    RefreshNotificationCount();
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                // The loading indicator stays up for one extra second and is closed in finally, so
                // it also closes when marking fails.
                await Task.Delay(1000);
                await GPAHelper.CloseLoadingAsync();
            }
        }
        [RelayCommand]
        private void NextPage()
        {
            // CanNext and CanPrev come from CalculatePagination, so these guards keep the page
            // inside 1..TotalPages; LoadCurrentPage recomputes them for the new page.
            if (!CanNext) return;
            CurrentPage++;
            LoadCurrentPage();
        }
        [RelayCommand]
        private void PrevPage()
        {
            if (!CanPrev) return;
            CurrentPage--;
            LoadCurrentPage();
        }
        [RelayCommand]
        private void ViewDetails()
        {
            try
            {
                // Any exception, including the ArgumentNullException thrown when nothing is
                // selected, is logged and reported through the system-tray error hint.
                HandleSelectedNotification();
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
                GPAHelper.ShowHintErrorBaseSystemtray();
            }
        }
        private void HandleSelectedNotification()
        {
            System.ArgumentNullException.ThrowIfNull(SelectedNotification, nameof(SelectedNotification));

            // Cases are tried top to bottom. The first block needs both the tab and the Data type
            // to agree; the guarded cases after it match on Data alone whatever the tab, which is
            // what the ALL tab relies on. For example, a certificate item viewed under ALL skips
            // the CERTIFICATE case and lands on the GPACertInfoModel guard.
            switch ((SelectedNotificationType, SelectedNotification.Data))
            {
                case (GPASettingsEnum.NotifiationsType.INVITATION, GPAWorkflowGetEnterpriseInvitationDataObj invitation):
                    ShowInvitations(invitation);
                    break;

                case (GPASettingsEnum.NotifiationsType.CERTIFICATE, GPACertInfoModel cert):
                    ShowCertificate(cert);
                    break;

                // Any item viewed on the PAYMENTS tab stops here, before the Data-only fallbacks
                // below can match it.
                case (GPASettingsEnum.NotifiationsType.PAYMENTS, _):
                    break;

                case (GPASettingsEnum.NotifiationsType.SYSTEM, GPAPlanInvoicesV2Model plan):
                    ShowInvoiceDetail(plan);
                    break;

                case (GPASettingsEnum.NotifiationsType.SYSTEM, GPASettingsEnum.NotifiationsDataType dataType):
                    ShowPlanDetail(dataType);
                    break;

                case (GPASettingsEnum.NotifiationsType.SYSTEM, GPAUpdateAppHelper updateHelper):
                    GPAMainViewModel.SharedSystemtray?.CheckForUpdateCommand.Execute(updateHelper);
                    break;

                // The object pattern needs non-null Data, so null Data drops through to default
                // and nothing happens.
                case (_, object data) when data is GPAUpdateAppHelper updateHelper:
                    GPAMainViewModel.SharedSystemtray?.CheckForUpdateCommand.Execute(updateHelper);
                    break;
                case (_, object data) when data is GPACertInfoModel cert:
                    ShowCertificate(cert);
                    break;
                case (_, object data) when data is GPAPlanInvoicesV2Model plan:
                    ShowInvoiceDetail(plan);
                    break;
                case (_, object data) when data is GPAWorkflowGetEnterpriseInvitationDataObj invitation:
                    ShowInvitations(invitation);
                    break;
                default:
                    // Reached by a NotifiationsDataType selected under a tab other than SYSTEM, or
                    // by any other unmatched Data; only the data-type case does something.
                    if (SelectedNotification.Data is GPASettingsEnum.NotifiationsDataType defaultDataType)
                        ShowPlanDetail(defaultDataType);
                    break;
            }

        }
        private void ShowCertificate(GPACertInfoModel cert)
        {
            // Nothing is shown for a null or empty CertData; otherwise the Base64 text goes to
            // GPAHelper.ShowCertFromBase64.
            if (string.IsNullOrEmpty(cert.CertData)) return;
            GPAHelper.ShowCertFromBase64(cert.CertData);
        }

        /// <summary>
        /// Opens the details of the invoice that a notification is about.
        /// </summary>
        private void ShowInvoiceDetail(GPAPlanInvoicesV2Model invoice)
        {
            // The host dialog view model is created with the invoice-detail action, and the
            // invoice page is navigated into it before the window opens.
            var mainDialogVM = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.HISTORY_INVOICES_DETAIL);
            var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
            {
                DataContext = mainDialogVM,
                Owner = System.Windows.Application.Current.MainWindow
            };
            generalDialog.TitleBar.ShowClose = true;

            // The invoice travels in the shared data model as SelectedBilling; CloseAction lets
            // the page close the window that hosts it.
            mainDialogVM.NavigateToDialog(new ViewModels.Dialogs.PlanBillingV2.GPAPlanBillingInvoiceDetailsV2ViewModel(_navigationService, new Models.Dialogs.PlanBilling.GPADialogPlanBillingSharedDataModel { SelectedBilling = invoice })
            {
                CloseAction = () => generalDialog.Close()
            });
            // ShowDialog is modal, so this call returns only after the window closes.
            generalDialog.ShowDialog();
        }
        private void ShowInvitations(GPAWorkflowGetEnterpriseInvitationDataObj invitationData)
        {
            var dialogAuthSharedDataModel = new GPADialogAuthharedDataModel();
            var mainDialogVM = new GPAMainDigalogViewModel(_navigationService, GPAGUIEnum.DialogAction.ENTERPRISE_INVITATION);

            var generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
            {
                DataContext = mainDialogVM,
                Owner = System.Windows.Application.Current.MainWindow
            };

            generalDialog.TitleBar.ShowClose = true;

            // One invitation model is built from the notification data, with each null field
            // turned into an empty string and the user type fixed to USER, and it then becomes the
            // selected invitation.
            dialogAuthSharedDataModel.EnterpriseInvitations = [
                new GPAEnterpriseInvitationModel
        {
            CompanyName = invitationData.EnterpriseName ?? string.Empty,
            EnterpriseUserType = GPAAuthEnum.EnterpriseUserType.USER,
            InvitedBy = invitationData.InvitedBy ?? string.Empty,
            InviteTokenHash = invitationData.InvitationTokenHash ?? string.Empty
        }
    ];

            dialogAuthSharedDataModel.SelectedEnterpriseInvitation = dialogAuthSharedDataModel.EnterpriseInvitations.FirstOrDefault();

            var enterpriseInvitationVM = new GPAEnterpriseInvitationViewModel(_navigationService, dialogAuthSharedDataModel)
            {
                CloseAction = () => generalDialog.Close()
            };

            mainDialogVM.NavigateToDialog(enterpriseInvitationVM);
            generalDialog.ShowDialog();

            // After the modal dialog closes, the notification is removed from the service whether
            // or not the invitation was acted on; SelectedNotification is read here, after the
            // dialog, not captured before it.
            if (SelectedNotification != null)
            {
                GPANotificationsService.Instance.Remove(SelectedNotification);
            }
        }
        private void ShowPlanDetail(GPASettingsEnum.NotifiationsDataType dataType)
        {
            // Only PLAN has an action, and only when the parent is a GPAMainCertViewModel; other
            // data types fall to the empty default.
            switch (dataType)
            {
                case GPASettingsEnum.NotifiationsDataType.PLAN:
                    // Fire and forget
                    if (ParentViewModel is GPAMainCertViewModel vm)
                        vm.NavigatePlanAndBillingV2Command.Execute(null);
                    break;

                default:
                    break;
            }
        }
        [RelayCommand]
        private void GoToAppSettings()
        {
            try
            {
                // With any other parent, or none, nothing happens. Otherwise NeedAppSettings is
                // set on the parent's shared settings data before the settings navigation command
                // executes, so the flag is already set when that command runs.
                var vm = ParentViewModel as GPAMainCertViewModel;
                var hasSetting = vm != null;
                if (hasSetting)
                {
                    if (vm!.SettingSharedDataModel is GPASettingSharedDataModel setting)
                    {
                        setting.NeedAppSettings = true;
                    }
                    vm.NavigateSettingsCommand.Execute(null);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }
        }


        // Logic Zone: Private
        // ------------------------------
        public bool GetNotifySetting(string key) =>
        bool.TryParse(GPAIniService.Instance.GetValue("APP", key), out bool result) && result;
        private void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only IsNew changes re-sort; other property changes on page items are ignored.
            if (e.PropertyName == nameof(GPANotificationModel.IsNew))
                SortNotifications();
        }

        private void SortNotifications()
        {
            // Only the visible page is re-sorted, in the same IsNew-first stable order as
            // ApplyFilter; the full filtered list is not reordered here.
            var sorted = FilteredNotification.OrderByDescending(c => c.IsNew).ToList();
            // Clearing and re-adding reuses the same item objects, so their PropertyChanged
            // subscriptions stay in place.
            FilteredNotification.Clear();
            foreach (var item in sorted) FilteredNotification.Add(item);
        }
        // ฟังการเปลี่ยนแปลงของ collection
        private void Notifications_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or reset in the source updates the badges and rebuilds the filtered
            // list, which also returns the view to page 1.
            RefreshNotificationCount();
            ApplyFilter();
        }
        private ObservableCollection<GPANotificationModel> FilterNotifications(GPASettingsEnum.NotifiationsType type)
        {
            // Returns a new collection copied from the source, either whole for ALL or only items
            // of the given type; a null source gives an empty collection.
            if (type == GPASettingsEnum.NotifiationsType.ALL)
                return new ObservableCollection<GPANotificationModel>(AppModelBase.Notifications ?? []);

            return new ObservableCollection<GPANotificationModel>(
                AppModelBase.Notifications?.Where(x => x.Type == type) ?? []
            );
        }
        private void RefreshNotificationCount()
        {
            // With no source collection every badge reads 0, and IsNoNotification is left
            // unchanged.
            if (AppModelBase.Notifications == null)
            {
                AllNotificationCount = "0";
                InvitationNotificationCount = "0";
                CertificateNotificationCount = "0";
                SystemNotificationCount = "0";
            }
            else
            {
                AllNotificationCount = AppModelBase.Notifications.Count.ToString();
                // IsNoNotification follows the total: Count 0 gives "0" and true, Count 3 gives
                // "3" and false.
                if (AllNotificationCount.Equals("0"))
                {
                    IsNoNotification = true;
                }
                else
                {
                    IsNoNotification = false;
                }
                // Each category count scans the whole source in its own pass.
                InvitationNotificationCount = AppModelBase.Notifications.Count(x => x.Type == GPASettingsEnum.NotifiationsType.INVITATION).ToString();
                CertificateNotificationCount = AppModelBase.Notifications.Count(x => x.Type == GPASettingsEnum.NotifiationsType.CERTIFICATE).ToString();
                SystemNotificationCount = AppModelBase.Notifications.Count(x => x.Type == GPASettingsEnum.NotifiationsType.SYSTEM).ToString();
            }
        }
        private void LoadCurrentPage()
        {
            try
            {
                // Page numbers are 1-based: page 3 with PageSize 5 skips 10 and takes items 11 to
                // 15, and the last page may hold fewer.
                var skip = (CurrentPage - 1) * PageSize;

                var pageItems = _filteredAllNotifications
                    .Skip(skip)
                    .Take(PageSize)
                    .ToList();

                RefreshFilteredNotification(pageItems);

                IsNoResult = TotalItems == 0;
                // The first item on the page becomes selected, or null when the page is empty.
                SelectedNotification = FilteredNotification.FirstOrDefault();
                // Recomputed after loading so CanPrev and CanNext match the page just shown.
                CalculatePagination();
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
            }
        }
        private void CalculatePagination()
        {
            // A non-positive size falls back to 10; assigning PageSize runs OnPageSizeChanged,
            // which reloads page 1 with the new size.
            if (PageSize <= 0) PageSize = 10;
            // Pages are rounded up, with at least one: 23 items at 5 per page give ceil(4.6) = 5,
            // and 0 items give 1.
            TotalPages = TotalItems == 0 ? 1 : (int)System.Math.Ceiling(TotalItems / (double)PageSize);

            // CurrentPage is clamped into 1..TotalPages, so a shrinking list never leaves the view
            // past its last page.
            if (CurrentPage > TotalPages) CurrentPage = TotalPages;
            if (CurrentPage < 1) CurrentPage = 1;

            CanPrev = CurrentPage > 1;
            // On the last page CanNext is false, and with no items both buttons are off and
            // ReadyShowData is false.
            CanNext = TotalItems > 0 && CurrentPage < TotalPages;
            ReadyShowData = TotalItems > 0;
        }
        partial void OnSearchKeywordChanged(string? value)
        {
            // Every change to the search text refilters and returns to page 1.
            ApplyFilter();
        }
        partial void OnSelectedNotificationTypeChanged(GPASettingsEnum.NotifiationsType value)
        {
            // The list is refiltered for the new tab first; clearing SearchKeyword afterwards
            // refilters again through OnSearchKeywordChanged whenever the keyword was anything
            // other than an empty string, null included.
            ApplyFilter();
            SearchKeyword = string.Empty;
        }
        partial void OnPageSizeChanged(int value)
        {
            // Non-positive sizes are ignored here; otherwise the view restarts at page 1 with the
            // new slice size.
            if (value <= 0) return;
            CurrentPage = 1;
            CalculatePagination();
            LoadCurrentPage();
        }




        // Map Zone
        // -----------------------------
        public void Receive(GPAMessageViewModelService messageViewModelService)
        {
            // Received messages are not acted on here; on an exception the handler logs it and
            // broadcasts a GOV_SIGN_ERROR message with an empty object payload through the default
            // WeakReferenceMessenger.
            try
            {

            }
            catch (System.Exception ex)
            {
                Logger.Error(ex);
                _ = WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.GOV_SIGN_ERROR, new object()));
            }
        }
    }
}
