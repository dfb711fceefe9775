/*
 * Backs the screen that shows the total amount and a description of a selected invitation plan.
 * The constructor copies the shared plan and auth models and the pay-as-you-sign flag from a
 * parent payment view model. It also sets window chrome and builds the display text, then
 * subscribes to language changes so that text is rebuilt in the current language. GoToDashboard
 * looks in the back stack for the main certificate view model, opens its details, navigates to it
 * and clears the stack. Cancel runs the caller-supplied close action and then closes the loading
 * indicator.
 */
#region Imports

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.Certificate;
using log4net;

#endregion

namespace ValleVia.ViewModels.Controls.PlanBilling.Invitation;

/// <summary>
/// The state machine contains:
/// <para><see cref="GPAPlanBillingViewModel"/> (ActiveViewModel) will check if currrent plan is avaiable and navigate to suitable plan screen</para>
///  <see cref="GPAPlanBillingPersonalFreeViewModel"/>
///  <see cref="GPAPlanBillingPersonalInvitationFreeViewModel"/> <see cref="GPAPlanBillingPersonalInvitationPaidViewModel"/>
///  <see cref="GPAPlanBillingPersonalPremiumPlusViewModel"/> <see cref="GPAPlanBillingPersonalProViewModel"/>
///  <see cref="GPAPlanBillingTeamPremiumPlusViewModel"/> <see cref="GPAPlanBillingTeamProViewModel"/> 
/// </summary>
public partial class GPAPlanBillingPersonalInvitationPaidViewModel : GPABaseViewModel
{
    #region Services

    /// <summary>
    /// Stays null when the parameterless constructor is used, which is why GoToDashboard checks it
    /// before navigating.
    /// </summary>
    private readonly GPANavigationService _navigationService;

    #endregion

    [ObservableProperty]
    private GPAPlanBillingSharedDataModel _planBillingSharedDataModel;

    [ObservableProperty]
    private GPAAuthSharedDataModel _authSharedDataModel;

    [ObservableProperty]
    private GPABaseViewModel _rootViewModel;

    [ObservableProperty]
    private GPAPlanBillingPersonalInvitationPaymentViewModel _parentViewModel;
    [ObservableProperty]
    private bool _isPayAsYouSignPlan = false;

    [ObservableProperty]
    private string _totalAmount;
    [ObservableProperty]
    private string _textDescribe;
    #region Constructors

    public GPAPlanBillingPersonalInvitationPaidViewModel()
    {
    }

    public GPAPlanBillingPersonalInvitationPaidViewModel(GPANavigationService navigationService, GPABaseViewModel rootViewModel, GPABaseViewModel parentViewModel)
    {
        _navigationService = navigationService;
        RootViewModel = rootViewModel;
        // The as-cast yields null for any other parent type; the shared models, flag and amount
        // then keep their defaults, and InitText leaves the text unset.
        ParentViewModel = parentViewModel as GPAPlanBillingPersonalInvitationPaymentViewModel;
        if (ParentViewModel is not null)
        {
            PlanBillingSharedDataModel = ParentViewModel.PlanBillingSharedDataModel;
            AuthSharedDataModel = ParentViewModel.AuthSharedDataModel;
            IsPayAsYouSignPlan = ParentViewModel.IsPayAsYouSignPlan;
            // The flag picks the amount source: for pay-as-you-sign the calculated plan amount is
            // used, otherwise the selected plan's total from the invoice info.
            if (IsPayAsYouSignPlan)
            {
                TotalAmount = PlanBillingSharedDataModel?.PlanInfo?.AmountCalculated;
            }
            else
            {
                TotalAmount = PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.TotalAmount;
            }
        }
        AppModelBase.IsBackButtonVisible = false;
        AppModelBase.TitleTextMargin = new Thickness(10, 0, 0, 0);
        AppModelBase.WindowTitle = "Plans And Billing";
        // InitText reads ParentViewModel and the shared models, so it must run after they are
        // assigned above.
        InitText();
        // Each language change reruns InitText, so TextDescribe picks up the newly localized
        // labels.
        GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
    }
    #endregion

    #region Logger

    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingPersonalInvitationPaidViewModel)));

    #endregion

    #region Relay Commands

    [RelayCommand]
    public void GoToDashboard()
    {
        try
        {
            if (_navigationService is not null && RootViewModel is not null)
            {
                Logger.Debug($"[GO TO DASHBOARD] {RootViewModel.GetType().FullName}");
                // Takes the first matching entry if several are stacked; BackStack comes from the
                // base view model.
                var mainCertBackStack = BackStack.FirstOrDefault(x => x.ViewModelToBack is GPAMainCertViewModel);
                if (mainCertBackStack != null)
                {
                    Logger.Debug($"Found GPAMainCertViewModel in stack: {mainCertBackStack.ViewModelToBack.GetType().Name}");
                    var mainCert = (GPAMainCertViewModel)mainCertBackStack.ViewModelToBack;
                    // Runs the details command before navigating, so the certificate screen opens
                    // on its details view.
                    mainCert.DetailsCertificateCommand.Execute(null);
                    _navigationService.NavigateTo(mainCert);
                    // Cleared after navigation so a later back action cannot return into this plan
                    // and billing flow.
                    BackStack.Clear();
                    AppModelBase.IsSwapRoleButtonVisible = true;
                }
                else
                {
                    Logger.Debug("No GPAMainCertViewModel in stack");
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are only logged; the command leaves the user on the current screen.
            Logger.Error(ex);
        }
    }

    #endregion
    public Action CloseAction { get; set; }

    /// <summary>
    /// The close action runs before the loading indicator is awaited closed; when no action is set,
    /// only the indicator is closed.
    /// </summary>
    public async Task Cancel()
    {
        CloseAction?.Invoke();
        await GPAHelper.CloseLoadingAsync();
    }

    #region Dispose

    public override void Dispose()
    {
        try
        {
        }
        catch (Exception ex)
        {
            Logger.Error("DISPOSE FAILED", ex);
        }
        finally
        {
            // Runs in finally, so base cleanup happens even if the try block throws.
            base.Dispose();
        }
    }

    private void InitText()
    {
        try
        {
            if (ParentViewModel is not null)
            {
                IsPayAsYouSignPlan = ParentViewModel.IsPayAsYouSignPlan;
                if (IsPayAsYouSignPlan)
                {
                    TotalAmount = PlanBillingSharedDataModel?.PlanInfo?.AmountCalculated;
                    // Pay-as-you-sign text combines the confirm type description, the localized
                    // individual plan label, the calculated signature count and the start date.
                    // Any null link in the chains renders as an empty segment.
                    TextDescribe = $"{PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.PlanConfirmType?.GetDescription()}: {GPALanguageService.Instance.GetValue("PlanBillingsIndividualPlan")} - {PlanBillingSharedDataModel?.PlanInfo?.SignaturesCalculated} {GPALanguageService.Instance.GetValue("Signatures")} ({PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.StartDate})";
                }
                else
                {
                    TotalAmount = PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.TotalAmount;
                    // Subscription text uses the plan package description and a start to
                    // expiration date range in place of the signature count.
                    TextDescribe = $"{PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.PlanConfirmType?.GetDescription()}: {GPALanguageService.Instance.GetValue("PlanBillingsIndividualPlan")} - {PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.PlanPackage.GetDescription()} ({PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.StartDate} - {PlanBillingSharedDataModel?.InvoicePaidInfoModel?.SelectedPlanInfo?.ExpirationDate})";
                }
            }
        }
        catch (Exception ex)
        {
            // Errors while building text are logged, and TotalAmount and TextDescribe keep
            // whatever values were already set.
            Logger.Error(ex);
        }
    }

    private void OnLanguageChanged(object sender, EventArgs e)
    {
        try
        {
            InitText();
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }
    #endregion

}
