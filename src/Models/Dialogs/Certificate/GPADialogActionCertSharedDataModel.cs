/*
 * Holds the bindable state of a certificate action dialog: a list of certificate profiles, the
 * providers taken from them, the packages of the chosen provider, and flags worked out from the
 * action and filter strings. Setting CertificateProfiles rebuilds the provider list. Choosing a
 * provider sets its name, refills the filtered packages, and picks a package when only one
 * matches. Clearing the provider name clears both selections and the price text. Callers set
 * ActionName and FilterName, and the change hooks set the matching boolean flags.
 */
namespace ValleVia.Models.Dialogs.Certificate;

using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Models.Controls.Certificate;
using ValleVia.Models.Payment;

public partial class GPADialogActionCertSharedDataModel : ObservableObject {
    [ObservableProperty]
    private GPACertSharedDataModel? _certSharedDataModel;
    [ObservableProperty]
    private ObservableCollection<GPAPaymentInformations>? _bankInfo;
    [ObservableProperty]
    private ObservableCollection<GPAPaymentInformations>? _payMethodInfo;

    [ObservableProperty]
    private ObservableCollection<GPAWorkflowCertProfileDataObj>? _certificateProfiles;

    /// <summary>
    /// Holds one provider per distinct name. BuildProviders clears and refills it in place, so it
    /// stays empty if it is set to null.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<GPAWorkflowCertProfileDataObj.IssuingProviderDataObj>? _certificateProviders = new();

    /// <summary>
    /// Holds the profiles whose provider name matches the selected provider. UpdateFilteredPackages
    /// clears and refills it in place.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<GPAWorkflowCertProfileDataObj>? _filteredCertificatePackages = new();

    [ObservableProperty]
    private GPAWorkflowCertProfileDataObj.IssuingProviderDataObj? _selectedCertificateProvider;

    [ObservableProperty]
    private string? _selectedCertificateProviderName;

    [ObservableProperty]
    private GPAWorkflowCertProfileDataObj? _selectedCertificatePackage;

    [ObservableProperty]
    private string? _packageDuration;

    /// <summary>
    /// Holds the price text "TotalPrice Currency". For example, 100 and "USD" give "100 USD". With
    /// no package selected, the text is a single space.
    /// </summary>
    [ObservableProperty]
    private string? _packageFree;

    [ObservableProperty]
    private string? _actionName;

    [ObservableProperty]
    private string? _dialogTitle;

    [ObservableProperty]
    private bool _isRenewAction;

    [ObservableProperty]
    private bool _isRegisterAction;

    [ObservableProperty]
    private bool _isUpdateAction;

    [ObservableProperty]
    private string? _filterName;

    [ObservableProperty]
    private bool _isSiginingFilter = false;

    [ObservableProperty]
    private GPAGUIEnum.DialogAction _dialogAction = GPAGUIEnum.DialogAction.NONE;

    public string CopySVGLogoName { get; set; } = GPAGUIEnum.SvgIconName.COPY.GetDescription();
    public string DownloadSVGLogoName { get; set; } = GPAGUIEnum.SvgIconName.DOWNLOAD.GetDescription();
    public string VNeIDSVGLogoName { get; set; } = GPAGUIEnum.SvgIconName.VNeID.GetDescription();
    public string MIDSVGLogoName { get; set; } = GPAGUIEnum.SvgIconName.LOGO_MID.GetDescription();
    public string TimerSVGLogoName { get; set; } = GPAGUIEnum.SvgIconName.TIMER.GetDescription();

    /// <summary>
    /// Resets all three flags first, so a flag from an earlier action never stays set.
    /// </summary>
    private void UpdateActionFlags(string? action) {
        this.IsRenewAction = false;
        this.IsRegisterAction = false;
        this.IsUpdateAction = false;

        if (string.IsNullOrWhiteSpace(action)) return;

        // The parse ignores case. Text it cannot read becomes the enum's default value, which sets
        // a flag only if that value is one of the cases below.
        var parsed = System.Enum.TryParse<GPAGUIEnum.CertificateAction>(action, true, out var enumValue)
            ? enumValue
            : default(GPAGUIEnum.CertificateAction);

        switch (parsed) {
            // ADD sets both IsRenewAction and IsRegisterAction, so anything bound to the renew
            // flag also applies to add.
            case GPAGUIEnum.CertificateAction.ADD:
                this.IsRenewAction = true;
                this.IsRegisterAction = true;
                break;
            case GPAGUIEnum.CertificateAction.RENEW:
                this.IsRenewAction = true;
                break;
            case GPAGUIEnum.CertificateAction.UPDATE:
                this.IsUpdateAction = true;
                break;
        }
    }

    /// <summary>
    /// The SIGNING check runs after the CERTIFICATE check. If the filter contains both
    /// descriptions, IsSiginingFilter ends up true.
    /// </summary>
    private void UpdateFilterFlags(string? filter) {
        this.IsSiginingFilter = false;

        if (string.IsNullOrWhiteSpace(filter)) return;

        if (filter.Trim().Contains(GPAGUIEnum.CertificateHistoryType.CERTIFICATE.GetDescription())) {
            this.IsSiginingFilter = false;
        }
        if (filter.Trim().Contains(GPAGUIEnum.CertificateHistoryType.SIGNING.GetDescription())) {
            this.IsSiginingFilter = true;
        }
    }

    /// <summary>
    /// Keeps the first provider object seen for each name, in order of first appearance. A null
    /// profile list gives an empty sequence, so the provider list is left empty.
    /// </summary>
    private void BuildProviders() {
        this.CertificateProviders?.Clear();
        var distinctProviders = this.CertificateProfiles?
            .Select(p => p.IssuingProvider)
            .GroupBy(p => p.Name)
            .Select(g => g.First())
            ?? Enumerable.Empty<GPAWorkflowCertProfileDataObj.IssuingProviderDataObj>();

        foreach (var provider in distinctProviders) this.CertificateProviders?.Add(provider);
    }

    /// <summary>
    /// Called when CertificateProfiles changes.
    /// </summary>
    partial void OnCertificateProfilesChanged(ObservableCollection<GPAWorkflowCertProfileDataObj>? value) {
        BuildProviders();
    }

    /// <summary>
    /// Called when the selected provider object changes. Keep the name string and the
    /// filtered package list in sync with the selected provider.
    /// </summary>
    partial void OnSelectedCertificateProviderChanged(GPAWorkflowCertProfileDataObj.IssuingProviderDataObj? value) {
        // Setting the name runs OnSelectedCertificateProviderNameChanged. A null provider gives an
        // empty name, which clears the package selection and PackageFree.
        SelectedCertificateProviderName = value?.Name ?? string.Empty;
        UpdateFilteredPackages();
    }

    /// <summary>
    /// Called when the provider name string changes. If the name is cleared, clear
    /// the provider selection and package selection. Avoid forcing a selection here so
    /// the UI retains the last user-selected value when available.
    /// </summary>
    partial void OnSelectedCertificateProviderNameChanged(string? value) {
        // Only an empty or null name does anything here. A non-empty name leaves the current
        // selections alone.
        if (string.IsNullOrEmpty(value)) {
            SelectedCertificateProvider = null;
            SelectedCertificatePackage = null;
            OnPropertyChanged(nameof(SelectedCertificateProvider));
            OnPropertyChanged(nameof(SelectedCertificatePackage));
            PackageFree = string.Empty;
        }
    }

    /// <summary>
    /// Clears the package selection before refilling, so a package from the old provider never
    /// stays selected. Packages are matched by provider name, not by object, so every profile whose
    /// provider has that name is included.
    /// </summary>
    private void UpdateFilteredPackages() {
        this.FilteredCertificatePackages?.Clear();
        SelectedCertificatePackage = null;
        if (this.SelectedCertificateProvider == null) return;
        var query = this.CertificateProfiles?.Where(p => p.IssuingProvider.Name == this.SelectedCertificateProvider.Name);
        if (query == null) return;
        foreach (var item in query) this.FilteredCertificatePackages?.Add(item);
        // Exactly one match is selected automatically. With two or more matches, nothing is
        // selected and PackageFree becomes a single space until a package is chosen.
        if (this.FilteredCertificatePackages?.Count == 1)
            this.SelectedCertificatePackage = this.FilteredCertificatePackages[0];
        // PackageFree is set only here and when the name is cleared. Choosing a package by hand
        // later does not update it.
        this.PackageFree = $"{this.SelectedCertificatePackage?.TotalPrice} {this.SelectedCertificatePackage?.Currency}";
        OnPropertyChanged(nameof(PackageFree));
        OnPropertyChanged(nameof(PackageDuration));
        OnPropertyChanged(nameof(SelectedCertificatePackage));
    }

    /// <summary>
    /// Update action flags when the action name changes. Keeps view bindings in sync
    /// without requiring other code to update the booleans directly.
    /// </summary>
    partial void OnActionNameChanged(string? oldValue, string? newValue) {
        // Runs on every change, including a change to null, which leaves all three flags false.
        UpdateActionFlags(newValue);
    }

    /// <summary>
    /// Update filter flag when the filter name changes so view can show/hide the
    /// correct controls based on the current filter.
    /// </summary>
    partial void OnFilterNameChanged(string? oldValue, string? newValue) {
        // A null or blank filter leaves IsSiginingFilter false.
        UpdateFilterFlags(newValue);
    }
}
