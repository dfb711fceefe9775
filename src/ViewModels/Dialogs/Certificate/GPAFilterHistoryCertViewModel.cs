/*
 * Backs a filter dialog for the signing-history and certificate-history lists. The user picks a
 * date range and issuer, status, provider and signing-app entries taken from the shared data
 * model, and ApplyFilter packs them into a GPAWorkflowHistoryDataObj that it sends through
 * WeakReferenceMessenger as the filter message chosen by the dialog action. When built with a
 * selection cache service, InitializeCache restores earlier dates and selections from that cache,
 * and later changes are written back by the generated property-change hooks, so the cache must be
 * assigned before any property is set. Reload messages reset the dates and selections of the
 * matching history type, and culture changes update the calendar culture and relabel the entries
 * tagged ALL.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Certificates;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;

namespace ValleVia.ViewModels.Dialogs.Certificate;

public partial class GPAFilterHistoryCertViewModel : GPABaseDialogViewModel
{
    #region FIELD

    /// <summary>
    /// Log source named after the class with its namespace removed.
    /// </summary>
    private readonly ILog? Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAFilterHistoryCertViewModel)));
    private readonly GPANavigationService _navigationService;
    /// <summary>
    /// Holds the option list for each combo box and the DialogAction that decides which filter
    /// message ApplyFilter sends.
    /// </summary>
    [ObservableProperty] private GPADialogActionCertSharedDataModel _dialogAddCertSharedDataModel;
    /// <summary>
    /// Each selection is an ObservableProperty whose generated setter calls the matching
    /// On...Changed hook near the end of the class, which stores one identifying field of the
    /// chosen item in the cache.
    /// </summary>
    [ObservableProperty] private GPACertInfoModel _selectedCertificatesByIssuer;
    [ObservableProperty] private GPACertInfoModel _selectedCertificatesBySinginStatus;
    [ObservableProperty] private GPACertInfoModel _selectedCertificatesByStatus;
    [ObservableProperty] private GPACertInfoModel _selectedCertificateHUBCA;
    [ObservableProperty] private GPACertInfoModel _selectedSigningAppName;
    /// <summary>
    /// Culture name for the calendar control, set from the current language in both constructors
    /// and then replaced by the name passed to OnCultureNameChanged.
    /// </summary>
    [ObservableProperty] private string _langCalendar = "en-US";
    /// <summary>
    /// Null when the two-argument constructor is used, and every cache hook then skips its cache
    /// access.
    /// </summary>
    private readonly GPAISelectionCacheService? _cacheService;
    /// <summary>
    /// Both dates feed IsDateRangeValid, and the date hooks cache them under keys for the current
    /// dialog action.
    /// </summary>
    [ObservableProperty] private DateTime? _startDate;
    [ObservableProperty] private DateTime? _endDate;

    #endregion FIELD

    #region PROPERTY

    /// <summary>
    /// Closes the dialog. ApplyFilter calls it in its finally block and Cancel calls it first, so
    /// if it is left null the dialog stays open.
    /// </summary>
    public Action? CloseAction { get; set; }

    /// <summary>
    /// True when neither date is set or both are; with only StartDate set, for example, it is
    /// false. It is a derived property, so the date hooks raise its change notification explicitly.
    /// </summary>
    public bool IsDateRangeValid =>
        (!StartDate.HasValue && !EndDate.HasValue) ||      // Both null (use default range)
        (StartDate.HasValue && EndDate.HasValue);   // Both have value

    #endregion PROPERTY

    #region VIEWMODEL

    /// <summary>
    /// Builds the dialog without a cache. Each selection falls to the first item of its list, no
    /// reload messages are registered, and the hooks skip the cache because _cacheService stays
    /// null.
    /// </summary>
    public GPAFilterHistoryCertViewModel(GPANavigationService navigationService, GPADialogActionCertSharedDataModel sharedDataModel)
    {
        _navigationService = navigationService;
        DialogAddCertSharedDataModel = sharedDataModel;
        SelectedCertificatesBySinginStatus = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesBySigningStatus.FirstOrDefault();
        SelectedCertificatesByStatus = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByStatus.FirstOrDefault();
        SelectedCertificatesByIssuer = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByIssuer.FirstOrDefault();
        SelectedCertificateHUBCA = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByHUBCA.FirstOrDefault();
        SelectedSigningAppName = DialogAddCertSharedDataModel?.CertSharedDataModel?.SigningAppNames.FirstOrDefault();
        // A Vietnamese UI gets the vi-VN calendar; every other language falls back to en-US.
        LangCalendar = GPAHelper.IsVNLang() ? "vi-VN" : "en-US";
        // Lets OnCultureNameChanged keep the calendar and the ALL labels in step with later
        // language switches.
        GPALanguageService.LanguageCurrentCultureChanged += OnCultureNameChanged;
    }

    #endregion VIEWMODEL

    #region CONSTRUCTOR

    /// <summary>
    /// Builds the dialog with a cache. _cacheService and the shared model are assigned before
    /// InitializeCache, because the restore reads its lists from the shared model and the property
    /// hooks it triggers write through the cache.
    /// </summary>
    public GPAFilterHistoryCertViewModel(GPANavigationService navigationService, GPADialogActionCertSharedDataModel sharedDataModel, GPAISelectionCacheService cacheService)
    {
        // The handler only forwards to Receive, which acts on the two reload message types and
        // ignores all others.
        StrongReferenceMessenger.Default.Register<GPAMessageViewModelService>(this, (recipient, messagePresenterService) =>
        {
            Receive(messagePresenterService);
        });

        _cacheService = cacheService;
        _navigationService = navigationService;
        DialogAddCertSharedDataModel = sharedDataModel;
        InitializeCache();
        LangCalendar = GPAHelper.IsVNLang() ? "vi-VN" : "en-US";
        GPALanguageService.LanguageCurrentCultureChanged += OnCultureNameChanged;
    }
    #endregion CONSTRUCTOR

    #region COMMAND

    /// <summary>
    /// Sends dates only when StartDate is set; otherwise both bounds stay empty, even when EndDate
    /// has a value. Any text field equal to the localized All text is emptied, which asks for no
    /// filtering on that field. The finally block closes the dialog whether the message was sent,
    /// the action was unknown, or an exception occurred.
    /// </summary>
    [RelayCommand]
    public void ApplyFilter()
    {
        try
        {
            string fromIsoUtc = string.Empty;
            string toIsoUtc = string.Empty;

            if (StartDate != null)
            {
                DateTime tzRef = StartDate.Value;
                // Dropping the time of day makes the range start at midnight of the chosen start
                // day.
                DateTime currentTZ = tzRef.Date;
                // The upper bound is the last tick of EndDate's day, or of StartDate's day when
                // EndDate is empty. For example, StartDate at 15:30 and EndDate at 09:00 two days
                // later give midnight of the first day and 23:59:59.9999999 of the third, so the
                // whole end day is included.
                DateTime endOfDayCurrentTZ = EndDate.GetValueOrDefault(tzRef).Date.AddDays(1).AddTicks(-1);

                // Convert to UTC in ISO format
                fromIsoUtc = GPADateTimeHelper.ToIso8601(currentTZ, false);
                toIsoUtc = GPADateTimeHelper.ToIso8601(endOfDayCurrentTZ, false);

                Logger.Debug("FILTER HISTORY CERT FROM " + fromIsoUtc + " - TO " + toIsoUtc);
            }

            // Missing selections become empty strings rather than null, so the All checks below
            // only ever compare real text.
            var workflowHistoryData = new GPAWorkflowHistoryDataObj
            {
                FromDateToSearch = fromIsoUtc,
                ToDateToSearch = toIsoUtc,
                CAName = SelectedCertificatesByIssuer?.IssuerBy ?? string.Empty,
                CertificateAuthorityName = SelectedCertificateHUBCA?.CertProvider ?? string.Empty,
                SigningAppName = SelectedSigningAppName?.SigningAppNameKey ?? string.Empty,
            };
            // OnCultureNameChanged relabels the HUBCA and signing-app All entries into the current
            // language, so comparing with the current All text still finds them after a language
            // switch.
            var allText = GPALanguagesHelper.Instance.Text["All"];

            if (!string.IsNullOrEmpty(workflowHistoryData.CAName))
            {
                if (workflowHistoryData.CAName.Equals(allText))
                {
                    // cause if name is All that mean will search all with empty string param
                    workflowHistoryData.CAName = string.Empty;
                }
            }

            if (!string.IsNullOrEmpty(workflowHistoryData.CertificateAuthorityName))
            {
                if (workflowHistoryData.CertificateAuthorityName.Equals(allText))
                {
                    // cause if name is All that mean will search all with empty string param
                    workflowHistoryData.CertificateAuthorityName = string.Empty;
                }
            }

            if (!string.IsNullOrEmpty(workflowHistoryData.SigningAppName))
            {
                if (workflowHistoryData.SigningAppName.Equals(allText))
                {
                    // cause if name is All that mean will search all with empty string param
                    workflowHistoryData.SigningAppName = string.Empty;
                }
            }

            // DialogAction decides which status selection is used and which message type goes out.
            // A null shared model or any other action only logs an error and sends nothing.
            switch (DialogAddCertSharedDataModel?.DialogAction)
            {
                case GPAGUIEnum.DialogAction.HISTORY_SIGNING_FILTER:
                    // Signing history takes its status from the signing-status selection, and that
                    // status's All entry is emptied like the other fields.
                    workflowHistoryData.Status = new GPAWorkflowHistoryDataObj.GPAWorkflowSigningStatus
                    {
                        Name = SelectedCertificatesBySinginStatus?.HistorySigningStatus ?? string.Empty,
                    };

                    if (workflowHistoryData.Status != null)
                    {
                        if (!string.IsNullOrEmpty(workflowHistoryData.Status?.Name))
                        {
                            if (workflowHistoryData.Status.Name.Equals(allText))
                            {
                                // cause if name is All that mean will search all with empty string param
                                workflowHistoryData.Status.Name = string.Empty;
                            }
                        }
                    }
                    // Goes through WeakReferenceMessenger, while this dialog listens only on
                    // StrongReferenceMessenger, so it does not receive its own filter message.
                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.FILTER_SIGNED_HISTORY, workflowHistoryData));
                    break;

                case GPAGUIEnum.DialogAction.HISTORY_CERT_FILTER:
                    // Certificate history takes its status from the certificate-status selection
                    // instead.
                    workflowHistoryData.Status = new GPAWorkflowHistoryDataObj.GPAWorkflowSigningStatus
                    {
                        Name = SelectedCertificatesByStatus?.HistoryCertStatus ?? string.Empty,
                    };

                    if (workflowHistoryData.Status != null)
                    {
                        if (!string.IsNullOrEmpty(workflowHistoryData.Status?.Name))
                        {
                            if (workflowHistoryData.Status.Name.Equals(allText))
                            {
                                // cause if name is All that mean will search all with empty string param
                                workflowHistoryData.Status.Name = string.Empty;
                            }
                        }
                    }
                    WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.FILTER_CERTIFICATE_HISTORY, workflowHistoryData));
                    break;

                default:
                    Logger.Error("INVALID TYPE FILTER ACTION_CERTIFICATE " + DialogAddCertSharedDataModel?.DialogTitle);
                    break;
            }
        }
        catch (Exception exception)
        {
            // Errors are logged and shown as a system-tray balloon, and the finally block still
            // closes the dialog.
            Logger.Error(exception);
            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], BalloonIcon.Error);
        }
        finally
        {
            CloseAction?.Invoke();
        }
    }

    [RelayCommand]
    public async Task Cancel()
    {
        // Nothing is sent on cancel, but choices the hooks already wrote to the cache stay there
        // and are restored the next time the dialog opens.
        CloseAction?.Invoke();
        await GPAHelper.CloseLoadingAsync();
    }

    /// <summary>
    /// Event handler for when the culture name changes. Updates the language text options accordingly.
    /// </summary>
    /// <param name="cultureName">The new culture name.</param>
    private void OnCultureNameChanged(string cultureName)
    {
        // Exceptions here are swallowed without logging, so a failed relabel leaves the old texts
        // in place.
        try
        {
            // WPF UI Calendar
            LangCalendar = cultureName;

            // Resets the issuer to the first item, and its hook also overwrites the cached issuer
            // when a cache is present.
            SelectedCertificatesByIssuer = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByIssuer.FirstOrDefault();

            // Update the text variable for the combo box filter certificate
            // Refresh the CertificatesByHUBCA ComboBox text to adapt to culture name changes
            var allText = GPALanguagesHelper.Instance.Text["All"];
            // Only entries whose Tag is exactly ALL are relabeled. The Tag is never changed, while
            // CertProvider, which ApplyFilter compares and InitializeCache matches on, takes the
            // new All text.
            if (DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByHUBCA != null && DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByHUBCA.Count > 0)
            {
                foreach (var certificateInfo in DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByHUBCA)
                {
                    if (!string.IsNullOrEmpty(certificateInfo.Tag))
                    {
                        if (certificateInfo.Tag.Equals("ALL"))
                        {
                            certificateInfo.CertProvider = allText;
                        }
                    }
                }
            }

            // Refresh the SigningAppName ComboBox text to adapt to culture name changes
            if (DialogAddCertSharedDataModel?.CertSharedDataModel?.SigningAppNames != null && DialogAddCertSharedDataModel?.CertSharedDataModel?.SigningAppNames.Count > 0)
            {
                // Applies the same relabeling to the signing-app list, on its SigningAppName
                // field.
                foreach (var certificateInfo in DialogAddCertSharedDataModel?.CertSharedDataModel?.SigningAppNames)
                {
                    if (!string.IsNullOrEmpty(certificateInfo.Tag))
                    {
                        if (certificateInfo.Tag.Equals("ALL"))
                        {
                            certificateInfo.SigningAppName = allText;
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    // init cache for selection
    private void InitializeCache()
    {
        // The cached HistoryFilterAction chooses which pair of date keys to read: the
        // certificate-history keys for HISTORY_CERT_FILTER and the signing-history keys for any
        // other value.
        try
        {
            if (_cacheService != null)
            {
                var historyCurrentAction = _cacheService.Get<GPAGUIEnum.DialogAction>("HistoryFilterAction");

                DateTime? startDateCache = null;
                DateTime? endDateCache = null;

                switch (historyCurrentAction)
                {
                    case GPAGUIEnum.DialogAction.HISTORY_CERT_FILTER:
                        startDateCache = _cacheService.Get<DateTime?>("HistoryCertFilterStartDate");
                        endDateCache = _cacheService.Get<DateTime?>("HistoryCertFilterEndDate");
                        break;

                    default:
                        startDateCache = _cacheService.Get<DateTime?>("HistorySigningFilterStartDate");
                        endDateCache = _cacheService.Get<DateTime?>("HistorySigningFilterEndDate");
                        break;
                }

                // Dates are assigned only when a cached value exists, so otherwise the pickers
                // stay empty. Assigning them runs the date hooks, which write the same value back.
                if (startDateCache != null)
                {
                    StartDate = startDateCache;
                }

                if (endDateCache != null)
                {
                    EndDate = endDateCache;
                }

                // choose sign status
                var certStatusSigningCache = _cacheService.Get<GPAGUIEnum.HistorySigningStatusDisplay?>("HistoryCertFilterSigningStatus");
                // Each selection is matched against its list by the field its hook stores, and
                // with no cached value the first item is taken. A cached value with no matching
                // item yields null, and the hook then keeps the previous cached value.
                if (certStatusSigningCache != null)
                {
                    SelectedCertificatesBySinginStatus = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesBySigningStatus
                            ?.FirstOrDefault(x => x.HistorySigningStatusDisplay == certStatusSigningCache);
                }
                else
                {
                    SelectedCertificatesBySinginStatus = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesBySigningStatus.FirstOrDefault();
                }

                // choose status
                var certStatusCache = _cacheService.Get<GPAGUIEnum.HistoryCertStatusDisplay?>("HistoryCertFilterStatus");
                if (certStatusCache != null)
                {
                    SelectedCertificatesByStatus = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByStatus
                            ?.FirstOrDefault(x => x.HistoryCertStatusDisplay == certStatusCache);
                }
                else
                {
                    SelectedCertificatesByStatus = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByStatus.FirstOrDefault();
                }

                // choose certificate issuer
                var certIssueByCache = _cacheService.Get<string>("HistoryCertFilterIssuerBy");
                // An empty cached string counts as no cache, so the first issuer is chosen.
                if (!string.IsNullOrEmpty(certIssueByCache))
                {
                    SelectedCertificatesByIssuer = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByIssuer
                            ?.FirstOrDefault(x => x.IssuerBy == certIssueByCache);
                }
                else
                {
                    SelectedCertificatesByIssuer = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByIssuer.FirstOrDefault();
                }

                // choose HUD CA
                var certIssueHUBCACache = _cacheService.Get<string>("HistoryCertFilterIssueHUD");
                if (!string.IsNullOrEmpty(certIssueHUBCACache))
                {
                    SelectedCertificateHUBCA = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByHUBCA
                            ?.FirstOrDefault(x => x.CertProvider == certIssueHUBCACache);
                }
                else
                {
                    SelectedCertificateHUBCA = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByHUBCA.FirstOrDefault();
                }

                // choose signing app name
                var signingAppNameCache = _cacheService.Get<string>("HistoryCertFilterSigningApp");
                if (!string.IsNullOrEmpty(signingAppNameCache))
                {
                    SelectedSigningAppName = DialogAddCertSharedDataModel?.CertSharedDataModel?.SigningAppNames
                            ?.FirstOrDefault(x => x.SigningAppName == signingAppNameCache);
                }
                else
                {
                    SelectedSigningAppName = DialogAddCertSharedDataModel?.CertSharedDataModel?.SigningAppNames?.FirstOrDefault();
                }
            }
            else
            {
                // Reached only when the three-argument constructor receives a null service.
                Logger.Warn("CAN'T LOAD CACHE CAUSE CACHE SERVICE IS NULL");
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    #endregion COMMAND

    #region METHOD

    /// <summary>
    /// Handles the received messages from <see cref="StrongReferenceMessenger"/>.
    /// </summary>
    /// <param name="messageViewModelService">The received message.</param>
    public void Receive(GPAMessageViewModelService messageViewModelService)
    {
        // Both reloads clear the dates and reset that history's selections to the first items. The
        // hooks then store these resets, with null dates included, so the next dialog opens with
        // the cleared filter.
        switch (messageViewModelService.MessageType)
        {
            case GPAMVVMEnum.MessageType.RELOAD_ALL_SIGNING_HISTORY:
                StartDate = null;
                EndDate = null;
                SelectedCertificatesByIssuer = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByIssuer.FirstOrDefault();
                SelectedCertificatesBySinginStatus = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesBySigningStatus.FirstOrDefault();
                SelectedSigningAppName = DialogAddCertSharedDataModel?.CertSharedDataModel?.SigningAppNames.FirstOrDefault();
                break;

            case GPAMVVMEnum.MessageType.RELOAD_ALL_CERT_HISTORY:
                StartDate = null;
                EndDate = null;
                SelectedCertificatesByStatus = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByStatus.FirstOrDefault();
                SelectedCertificateHUBCA = DialogAddCertSharedDataModel?.CertSharedDataModel?.CertificatesByHUBCA.FirstOrDefault();
                break;
        }
    }

    /// <summary>
    /// For a null selection the cached issuer is read and written back unchanged; otherwise the
    /// item's IssuerBy, the field InitializeCache matches on, is stored.
    /// </summary>
    partial void OnSelectedCertificatesByIssuerChanged(GPACertInfoModel value)
    {
        var oldValue = _cacheService?.Get<string>("HistoryCertFilterIssuerBy");
        if (value == null)
        {
            _cacheService?.Set("HistoryCertFilterIssuerBy", oldValue);
        }
        else
        {
            _cacheService?.Set("HistoryCertFilterIssuerBy", value?.IssuerBy);
        }
    }

    /// <summary>
    /// Follows the same pattern for signing status, storing the item's HistorySigningStatusDisplay.
    /// </summary>
    partial void OnSelectedCertificatesBySinginStatusChanged(GPACertInfoModel value)
    {
        var oldValue = _cacheService?.Get<string>("HistoryCertFilterSigningStatus");
        if (value == null)
        {
            _cacheService?.Set("HistoryCertFilterSigningStatus", oldValue);
        }
        else
        {
            _cacheService?.Set("HistoryCertFilterSigningStatus", value?.HistorySigningStatusDisplay);
        }
    }

    /// <summary>
    /// Follows the same pattern for certificate status, storing the item's
    /// HistoryCertStatusDisplay.
    /// </summary>
    partial void OnSelectedCertificatesByStatusChanged(GPACertInfoModel value)
    {
        var oldValue = _cacheService?.Get<string>("HistoryCertFilterStatus");
        if (value == null)
        {
            _cacheService?.Set("HistoryCertFilterStatus", oldValue);
        }
        else
        {
            _cacheService?.Set("HistoryCertFilterStatus", value?.HistoryCertStatusDisplay);
        }
    }

    /// <summary>
    /// Stores CertProvider, the same text ApplyFilter sends and compares with All.
    /// </summary>
    partial void OnSelectedCertificateHUBCAChanged(GPACertInfoModel value)
    {
        var oldValue = _cacheService?.Get<string>("HistoryCertFilterIssueHUD");
        if (value == null)
        {
            _cacheService?.Set("HistoryCertFilterIssueHUD", oldValue);
        }
        else
        {
            _cacheService?.Set("HistoryCertFilterIssueHUD", value?.CertProvider);
        }
    }

    /// <summary>
    /// Stores SigningAppName, which InitializeCache matches on, while ApplyFilter sends
    /// SigningAppNameKey.
    /// </summary>
    partial void OnSelectedSigningAppNameChanged(GPACertInfoModel value)
    {
        var oldValue = _cacheService?.Get<string>("HistoryCertFilterSigningApp");
        if (value == null)
        {
            _cacheService?.Set("HistoryCertFilterSigningApp", oldValue);
        }
        else
        {
            _cacheService?.Set("HistoryCertFilterSigningApp", value?.SigningAppName);
        }
    }

    /// <summary>
    /// Runs before the field changes. When an existing start date is being cleared, bindings are
    /// told to re-read IsDateRangeValid while the old date is still in place.
    /// </summary>
    partial void OnStartDateChanging(DateTime? value)
    {
        try
        {
            if (value == null && StartDate.HasValue)
            {
                OnPropertyChanged(nameof(IsDateRangeValid));
                return;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Runs after the field changes and raises IsDateRangeValid for both a cleared and a new date,
    /// so the view sees the final state.
    /// </summary>
    partial void OnStartDateChanged(DateTime? value)
    {
        try
        {
            if (value == null)
            {
                // Emit change to notify binding when clearing the field
                OnPropertyChanged(nameof(IsDateRangeValid));
                return;
            }

            OnPropertyChanged(nameof(IsDateRangeValid));
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// The toolkit calls this overload as well. It stores the new start date, null included, under
    /// the key for the cached action, but only for the two history actions, whereas InitializeCache
    /// reads the signing keys for every non-certificate action.
    /// </summary>
    partial void OnStartDateChanged(DateTime? oldValue, DateTime? newValue)
    {
        if (_cacheService == null) return;

        var historyCurrentAction = _cacheService.Get<GPAGUIEnum.DialogAction>("HistoryFilterAction");
        switch (historyCurrentAction)
        {
            case GPAGUIEnum.DialogAction.HISTORY_CERT_FILTER:
                _cacheService.Set("HistoryCertFilterStartDate", newValue);
                break;
            case GPAGUIEnum.DialogAction.HISTORY_SIGNING_FILTER:
                _cacheService.Set("HistorySigningFilterStartDate", newValue);
                break;
        }
    }

    /// <summary>
    /// Does for the end date what OnStartDateChanging does for the start date.
    /// </summary>
    partial void OnEndDateChanging(DateTime? value)
    {
        try
        {
            if (value == null && EndDate.HasValue)
            {
                OnPropertyChanged(nameof(IsDateRangeValid));
                return;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Raises IsDateRangeValid after every end-date change, whether the date was cleared, set
    /// without a start date, or set with one.
    /// </summary>
    partial void OnEndDateChanged(DateTime? value)
    {
        try
        {
            if (value == null || !StartDate.HasValue)
            {
                // Emit change to notify binding when clearing the field
                OnPropertyChanged(nameof(IsDateRangeValid));
                return;
            }

            OnPropertyChanged(nameof(IsDateRangeValid));
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Stores the end date under the key matching the cached action, as OnStartDateChanged does for
    /// the start date.
    /// </summary>
    partial void OnEndDateChanged(DateTime? oldValue, DateTime? newValue)
    {
        if (_cacheService == null) return;

        var historyCurrentAction = _cacheService.Get<GPAGUIEnum.DialogAction>("HistoryFilterAction");
        switch (historyCurrentAction)
        {
            case GPAGUIEnum.DialogAction.HISTORY_CERT_FILTER:
                _cacheService.Set("HistoryCertFilterEndDate", newValue);
                break;
            case GPAGUIEnum.DialogAction.HISTORY_SIGNING_FILTER:
                _cacheService.Set("HistorySigningFilterEndDate", newValue);
                break;
        }
    }

    #endregion METHOD
}
