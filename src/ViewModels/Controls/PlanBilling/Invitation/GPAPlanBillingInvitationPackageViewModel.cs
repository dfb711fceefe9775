/*
 * Shows the personal and enterprise plan packages of an invitation flow and opens a detail page
 * for the package picked. Both constructors fill observable display strings from the descriptions
 * of the PlanPricingPersonal and PlanPricingEnterprise enum members, so the view can bind to them
 * at once. The PlanBillingPackageInfo command turns its string argument into a PlanPackageType and
 * copies the matching amount and signature strings, plus start and expiration dates, into the
 * shared SelectedPlanInfo object. It then navigates to a personal or enterprise detail view model
 * that receives this instance. Last, it pushes a back-stack entry pointing to this view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using log4net;
using System;

namespace ValleVia.ViewModels.Controls.PlanBilling.Invitation
{
    public partial class GPAPlanBillingInvitationPackageViewModel : GPABaseViewModel
    {
        #region VARIABLES

        /// <summary>
        /// Set only by the three-argument constructor. With the parameterless constructor it stays
        /// null, and the command's guard then returns before doing anything.
        /// </summary>
        private readonly GPANavigationService _navigationService;

        /// <summary>
        /// Initialized with the null-forgiving operator, so the value is really null until an owner
        /// assigns a delegate; invoking it before that throws a NullReferenceException.
        /// </summary>
        public Action CloseAction { get; set; } = null!;

        #endregion VARIABLES

        #region PROPERTIES

        /// <summary>
        /// The logger name comes from this class's type passed through
        /// GPAAssemblyHelper.RemoveNamespaceFromType. The command writes parse warnings,
        /// unhandled-plan errors and caught exceptions through it.
        /// </summary>
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanBillingInvitationPackageViewModel)));

        /// <summary>
        /// Each [ObservableProperty] field makes the toolkit generate a public property that raises
        /// change notification on set, named with the leading underscore dropped and the first
        /// letter capitalized; this is why the class is partial. This model's PlanInfo supplies
        /// StartDate to every command case and ExpirationDate to all but the two pay-as-you-sign
        /// cases, so PlanInfo must be set before the command runs.
        /// </summary>
        [ObservableProperty]
        private GPAPlanBillingSharedDataModel _planBillingSharedDataModel;

        /// <summary>
        /// Handed unchanged to every detail view model the command creates; a null value makes the
        /// command return early.
        /// </summary>
        [ObservableProperty]
        private GPABaseViewModel _parentViewModel;

        /// <summary>
        /// Created once at construction and reused. Each command call overwrites its fields in
        /// place rather than assigning a new object, so the generated SelectedPlanInfo setter is
        /// not invoked and raises no notification for this property. Fields a case does not assign
        /// keep whatever an earlier call left there.
        /// </summary>
        [ObservableProperty]
        private GPAPlanInfoModel _selectedPlanInfo = new GPAPlanInfoModel();

        [ObservableProperty]
        private GPAPlanBillingEnum.PlanSubscriptionType _seletcedPlanSubscriptionType = GPAPlanBillingEnum.PlanSubscriptionType.INDIVIDUAL;

        [ObservableProperty]
        private bool _checkedPlanTypeToggleSwitch = false;

        [ObservableProperty]
        private bool _isOnlyBusinessCreateCompany = false;

        [ObservableProperty]
        private GPAAuthSharedDataModel _authSharedDataModel;

        /// <summary>
        /// The Basic, Pro and PayAsSign fields hold personal-package text in Month and Year
        /// variants, each filled once by UpdateTextPersonal from the enum member with the matching
        /// name. The command reads the variant whose suffix matches the selected billing period;
        /// for example, PERSONAL_PROFESSIONAL_YEARLY reads ProTotalAmountYear and
        /// ProTotalSignaturesYear.
        /// </summary>
        [ObservableProperty]
        private string _basicTotalAmountMonth;

        [ObservableProperty]
        private string _basicTotalAmountYear;

        [ObservableProperty]
        private string _basicTotalSignaturesMonth;

        [ObservableProperty]
        private string _basicTotalSignaturesYear;

        /// <summary>
        /// The Pro fields feed only the two PERSONAL_PROFESSIONAL cases of the command.
        /// </summary>
        [ObservableProperty]
        private string _proTotalAmountMonth;

        [ObservableProperty]
        private string _proTotalAmountYear;

        [ObservableProperty]
        private string _proTotalSignaturesMonth;

        [ObservableProperty]
        private string _proTotalSignaturesYear;

        [ObservableProperty]
        private string _payAsSignTotalAmountMonth;

        [ObservableProperty]
        private string _payAsSignTotalAmountYear;

        [ObservableProperty]
        private string _payAsSignTotalSignaturesMonth;

        [ObservableProperty]
        private string _payAsSignTotalSignaturesYear;

        /// <summary>
        /// The Small, Medium, Large and ExtraLarge fields hold the enterprise counterparts, filled
        /// by UpdateTextEnterprise. In each size, the Month variant feeds the MONTHLY case and the
        /// Year variant feeds the YEARLY case.
        /// </summary>
        [ObservableProperty]
        private string _smallTotalAmountMonth;

        [ObservableProperty]
        private string _smallTotalAmountYear;

        [ObservableProperty]
        private string _smallTotalSignaturesMonth;

        [ObservableProperty]
        private string _smallTotalSignaturesYear;

        /// <summary>
        /// The Medium fields feed only the two ENTERPRISE_MEDIUM cases.
        /// </summary>
        [ObservableProperty]
        private string _mediumTotalAmountMonth;

        [ObservableProperty]
        private string _mediumTotalAmountYear;

        [ObservableProperty]
        private string _mediumTotalSignaturesMonth;

        [ObservableProperty]
        private string _mediumTotalSignaturesYear;

        /// <summary>
        /// The Large fields feed only the two ENTERPRISE_LARGE cases.
        /// </summary>
        [ObservableProperty]
        private string _largeTotalAmountMonth;

        [ObservableProperty]
        private string _largeTotalAmountYear;

        [ObservableProperty]
        private string _largeTotalSignaturesMonth;

        [ObservableProperty]
        private string _largeTotalSignaturesYear;

        /// <summary>
        /// The ExtraLarge fields feed only the two ENTERPRISE_EXTRA_LARGE cases.
        /// </summary>
        [ObservableProperty]
        private string _extraLargeTotalAmountMonth;

        [ObservableProperty]
        private string _extraLargeTotalAmountYear;

        [ObservableProperty]
        private string _extraLargeTotalSignaturesMonth;

        [ObservableProperty]
        private string _extraLargeTotalSignaturesYear;

        /// <summary>
        /// These names carry no Enterprise prefix and no period suffix, yet they belong to the
        /// enterprise package. They are distinct from the personal PayAsSignTotalAmountMonth and
        /// PayAsSignTotalAmountYear fields, which another method fills from another enum.
        /// </summary>
        [ObservableProperty]
        private string _payAsSignTotalAmount;

        [ObservableProperty]
        private string _payAsSignTotalSignatures;
        #endregion PROPERTIES

        #region CONSTRUCTORS

        /// <summary>
        /// Fills the display strings only. No navigation service, parent or shared data is set, and
        /// the window chrome is left alone, so the strings can be bound but the command returns at
        /// its null guard.
        /// </summary>
        public GPAPlanBillingInvitationPackageViewModel()
        {
            UpdateTextPersonal();
            UpdateTextEnterprise();
        }

        /// <summary>
        /// Stores the three collaborators first, so the command's null guard can pass. It then
        /// adjusts the window chrome and fills the strings.
        /// </summary>
        public GPAPlanBillingInvitationPackageViewModel(GPANavigationService navigationService, GPAPlanBillingSharedDataModel planBillingSharedDataModel, GPABaseViewModel parentViewModel)
        {
            this._navigationService = navigationService;
            ParentViewModel = parentViewModel;
            PlanBillingSharedDataModel = planBillingSharedDataModel;

            // Uses a fixed English title rather than a GPALanguageService lookup. It also hides
            // the swap-role button and shows the back button while this page is active.
            AppModelBase.WindowTitle = "Plans And Billing";
            AppModelBase.IsSwapRoleButtonVisible = false;
            AppModelBase.IsBackButtonVisible = true;

            // Both command paths read these strings, so they are filled before any command can
            // run; without these calls SelectedPlanInfo would receive null amounts.
            UpdateTextPersonal();
            UpdateTextEnterprise();

            GPAHelper.WindowFocus();
        }

        #endregion CONSTRUCTORS

        #region COMMANDS

        /// <summary>
        /// [RelayCommand] generates a PlanBillingPackageInfoCommand property that calls this method
        /// with the command parameter, the plan name string from the view.
        /// </summary>
        [RelayCommand]
        public void PlanBillingPackageInfo(string planName)
        {
            try
            {
                // All three are needed later. The navigation service is used to navigate and to
                // build the back-stack entry, the parent is handed to the detail view model, and
                // the shared data supplies the dates. Returning here also skips the BackStack push
                // below.
                if (this._navigationService is null || ParentViewModel is null || PlanBillingSharedDataModel is null) { return; }

                // This Enum.TryParse overload is case-sensitive, so "personal_basic_monthly" fails
                // and goes to the warning branch; a null argument also fails. A numeric string
                // such as "99" does parse even if no member has that value, and then reaches the
                // default case.
                if (Enum.TryParse(planName, out GPAPlanBillingEnum.PlanPackageType result))
                {
                    // Every case follows one pattern: set the billing period, copy the amount and
                    // signature strings, set the role level, copy the dates, then navigate.
                    // Personal packages open GPAPlanBillingPersonalInvitationPackageInfoViewModel,
                    // and enterprise packages open
                    // GPAPlanBillingEnterpriseInvitationPackageInfoViewModel. Adding a package
                    // means adding a case here and its strings in the matching Update method.
                    switch (result)
                    {
                        // Example: the argument "PERSONAL_BASIC_MONTHLY" parses to this case. It
                        // sets MONTHLY_DISPLAY, copies BasicTotalAmountMonth and
                        // BasicTotalSignaturesMonth, and records PERSONAL_BASIC as the package.
                        case GPAPlanBillingEnum.PlanPackageType.PERSONAL_BASIC_MONTHLY:
                            {
                                SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY;
                                SelectedPlanInfo.TotalAmount = BasicTotalAmountMonth;
                                SelectedPlanInfo.TotalSignatures = BasicTotalSignaturesMonth;
                                SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.PERSONAL_BASIC;
                                // If PlanInfo is null, reading StartDate throws. The catch logs
                                // the exception, navigation does not happen and the back-stack
                                // push is skipped, but SelectedPlanInfo keeps the fields already
                                // assigned above it.
                                SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                                SelectedPlanInfo.ExpirationDate = PlanBillingSharedDataModel.PlanInfo.ExpirationDate;

                                // This instance is passed as the third argument only after
                                // SelectedPlanInfo has been written, so anything the detail view
                                // model reads from it already reflects this selection.
                                GPABaseViewModel gpaBaseViewModel = new GPAPlanBillingPersonalInvitationPackageInfoViewModel(_navigationService, ParentViewModel, this);

                                // Navigation happens inside the switch, so it comes before the
                                // BackStack push that follows the switch.
                                _navigationService.NavigateTo(gpaBaseViewModel);

                                break;
                            }
                        // Same as the monthly case but with ANNUALLY_DISPLAY and the Year strings,
                        // so the price comes from BASIC_YEARLY_TOTAL_AMOUNT.
                        case GPAPlanBillingEnum.PlanPackageType.PERSONAL_BASIC_YEARLY:
                            {
                                SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;
                                SelectedPlanInfo.TotalAmount = BasicTotalAmountYear;
                                SelectedPlanInfo.TotalSignatures = BasicTotalSignaturesYear;
                                SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.PERSONAL_BASIC;
                                SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                                SelectedPlanInfo.ExpirationDate = PlanBillingSharedDataModel.PlanInfo.ExpirationDate;

                                GPABaseViewModel gpaBaseViewModel = new GPAPlanBillingPersonalInvitationPackageInfoViewModel(_navigationService, ParentViewModel, this);

                                _navigationService.NavigateTo(gpaBaseViewModel);

                                break;
                            }
                        // Professional packages use the Pro fields and the PERSONAL_PROFESSIONAL
                        // role level.
                        case GPAPlanBillingEnum.PlanPackageType.PERSONAL_PROFESSIONAL_MONTHLY:
                            {
                                SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY;
                                SelectedPlanInfo.TotalAmount = ProTotalAmountMonth;
                                SelectedPlanInfo.TotalSignatures = ProTotalSignaturesMonth;
                                SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.PERSONAL_PROFESSIONAL;
                                SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                                SelectedPlanInfo.ExpirationDate = PlanBillingSharedDataModel.PlanInfo.ExpirationDate;

                                GPABaseViewModel gpaBaseViewModel = new GPAPlanBillingPersonalInvitationPackageInfoViewModel(_navigationService, ParentViewModel, this);

                                _navigationService.NavigateTo(gpaBaseViewModel);

                                break;
                            }
                        case GPAPlanBillingEnum.PlanPackageType.PERSONAL_PROFESSIONAL_YEARLY:
                            {
                                SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;
                                SelectedPlanInfo.TotalAmount = ProTotalAmountYear;
                                SelectedPlanInfo.TotalSignatures = ProTotalSignaturesYear;
                                SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.PERSONAL_PROFESSIONAL;
                                SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                                SelectedPlanInfo.ExpirationDate = PlanBillingSharedDataModel.PlanInfo.ExpirationDate;

                                GPABaseViewModel gpaBaseViewModel = new GPAPlanBillingPersonalInvitationPackageInfoViewModel(_navigationService, ParentViewModel, this);

                                _navigationService.NavigateTo(gpaBaseViewModel);

                                break;
                            }
                        // This case does not assign PlanType, so SelectedPlanInfo keeps the
                        // PlanType from the last selection, or the model's default on first use.
                        // Its amount and signature count come from the Year properties, which
                        // UpdateTextPersonal fills from the PAY_AS_SIGN_YEARLY descriptions.
                        case GPAPlanBillingEnum.PlanPackageType.PERSONAL_PAY_AS_YOU_SIGN:
                            {
                                SelectedPlanInfo.TotalAmount = PayAsSignTotalAmountYear;
                                SelectedPlanInfo.TotalSignatures = PayAsSignTotalSignaturesYear;
                                SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN;
                                SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                                // Here the expiration is the localized text for the key NoLimit,
                                // looked up through GPALanguageService, not the shared plan's
                                // date; the start date still comes from the shared plan.
                                SelectedPlanInfo.ExpirationDate = GPALanguageService.Instance.GetValue("NoLimit");

                                GPABaseViewModel gpaBaseViewModel = new GPAPlanBillingPersonalInvitationPackageInfoViewModel(_navigationService, ParentViewModel, this);

                                _navigationService.NavigateTo(gpaBaseViewModel);

                                break;
                            }
                        // The enterprise cases mirror the personal ones, using the Small, Medium,
                        // Large and ExtraLarge fields and the matching ENTERPRISE role levels.
                        case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_SMALL_MONTHLY:
                            {
                                SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY;
                                SelectedPlanInfo.TotalAmount = SmallTotalAmountMonth;
                                SelectedPlanInfo.TotalSignatures = SmallTotalSignaturesMonth;
                                SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL;
                                SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                                SelectedPlanInfo.ExpirationDate = PlanBillingSharedDataModel.PlanInfo.ExpirationDate;

                                // Enterprise selections open the enterprise detail view model,
                                // with the same three arguments the personal one gets.
                                GPABaseViewModel gpaBaseViewModel = new GPAPlanBillingEnterpriseInvitationPackageInfoViewModel(_navigationService, ParentViewModel, this);

                                _navigationService.NavigateTo(gpaBaseViewModel);

                                break;
                            }
                        case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_SMALL_YEARLY:
                            {
                                SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;
                                SelectedPlanInfo.TotalAmount = SmallTotalAmountYear;
                                SelectedPlanInfo.TotalSignatures = SmallTotalSignaturesYear;
                                SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_SMALL;
                                SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                                SelectedPlanInfo.ExpirationDate = PlanBillingSharedDataModel.PlanInfo.ExpirationDate;

                                GPABaseViewModel gpaBaseViewModel = new GPAPlanBillingEnterpriseInvitationPackageInfoViewModel(_navigationService, ParentViewModel, this);

                                _navigationService.NavigateTo(gpaBaseViewModel);

                                break;
                            }
                        case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_MEDIUM_MONTHLY:
                            {
                                SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY;
                                SelectedPlanInfo.TotalAmount = MediumTotalAmountMonth;
                                SelectedPlanInfo.TotalSignatures = MediumTotalSignaturesMonth;
                                SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM;
                                SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                                SelectedPlanInfo.ExpirationDate = PlanBillingSharedDataModel.PlanInfo.ExpirationDate;

                                GPABaseViewModel gpaBaseViewModel = new GPAPlanBillingEnterpriseInvitationPackageInfoViewModel(_navigationService, ParentViewModel, this);

                                _navigationService.NavigateTo(gpaBaseViewModel);

                                break;
                            }
                        case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_MEDIUM_YEARLY:
                            {
                                SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;
                                SelectedPlanInfo.TotalAmount = MediumTotalAmountYear;
                                SelectedPlanInfo.TotalSignatures = MediumTotalSignaturesYear;
                                SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_MEDIUM;
                                SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                                SelectedPlanInfo.ExpirationDate = PlanBillingSharedDataModel.PlanInfo.ExpirationDate;

                                GPABaseViewModel gpaBaseViewModel = new GPAPlanBillingEnterpriseInvitationPackageInfoViewModel(_navigationService, ParentViewModel, this);

                                _navigationService.NavigateTo(gpaBaseViewModel);

                                break;
                            }
                        case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_LARGE_MONTHLY:
                            {
                                SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY;
                                SelectedPlanInfo.TotalAmount = LargeTotalAmountMonth;
                                SelectedPlanInfo.TotalSignatures = LargeTotalSignaturesMonth;
                                SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE;
                                SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                                SelectedPlanInfo.ExpirationDate = PlanBillingSharedDataModel.PlanInfo.ExpirationDate;

                                GPABaseViewModel gpaBaseViewModel = new GPAPlanBillingEnterpriseInvitationPackageInfoViewModel(_navigationService, ParentViewModel, this);

                                _navigationService.NavigateTo(gpaBaseViewModel);

                                break;
                            }
                        case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_LARGE_YEARLY:
                            {
                                SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;
                                SelectedPlanInfo.TotalAmount = LargeTotalAmountYear;
                                SelectedPlanInfo.TotalSignatures = LargeTotalSignaturesYear;
                                SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_LARGE;
                                SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                                SelectedPlanInfo.ExpirationDate = PlanBillingSharedDataModel.PlanInfo.ExpirationDate;

                                GPABaseViewModel gpaBaseViewModel = new GPAPlanBillingEnterpriseInvitationPackageInfoViewModel(_navigationService, ParentViewModel, this);

                                _navigationService.NavigateTo(gpaBaseViewModel);

                                break;
                            }
                        case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_EXTRA_LARGE_MONTHLY:
                            {
                                SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY;
                                SelectedPlanInfo.TotalAmount = ExtraLargeTotalAmountMonth;
                                SelectedPlanInfo.TotalSignatures = ExtraLargeTotalSignaturesMonth;
                                SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                                SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                                SelectedPlanInfo.ExpirationDate = PlanBillingSharedDataModel.PlanInfo.ExpirationDate;

                                GPABaseViewModel gpaBaseViewModel = new GPAPlanBillingEnterpriseInvitationPackageInfoViewModel(_navigationService, ParentViewModel, this);

                                _navigationService.NavigateTo(gpaBaseViewModel);

                                break;
                            }
                        case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_EXTRA_LARGE_YEARLY:
                            {
                                SelectedPlanInfo.PlanType = GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY;
                                SelectedPlanInfo.TotalAmount = ExtraLargeTotalAmountYear;
                                SelectedPlanInfo.TotalSignatures = ExtraLargeTotalSignaturesYear;
                                SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                                SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                                SelectedPlanInfo.ExpirationDate = PlanBillingSharedDataModel.PlanInfo.ExpirationDate;

                                GPABaseViewModel gpaBaseViewModel = new GPAPlanBillingEnterpriseInvitationPackageInfoViewModel(_navigationService, ParentViewModel, this);

                                _navigationService.NavigateTo(gpaBaseViewModel);

                                break;
                            }
                        // This case does not assign PlanType either. Its amount and signatures
                        // come from PayAsSignTotalAmount and PayAsSignTotalSignatures, which
                        // UpdateTextEnterprise fills from the enterprise PAY_AS_SIGN_MONTHLY
                        // descriptions, separate from the personal pay-as-sign fields.
                        case GPAPlanBillingEnum.PlanPackageType.ENTERPRISE_PAY_AS_YOU_SIGN:
                            {
                                SelectedPlanInfo.TotalAmount = PayAsSignTotalAmount;
                                SelectedPlanInfo.TotalSignatures = PayAsSignTotalSignatures;
                                SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                                SelectedPlanInfo.StartDate = PlanBillingSharedDataModel.PlanInfo.StartDate;
                                SelectedPlanInfo.ExpirationDate = GPALanguageService.Instance.GetValue("NoLimit");

                                GPABaseViewModel gpaBaseViewModel = new GPAPlanBillingEnterpriseInvitationPackageInfoViewModel(_navigationService, ParentViewModel, this);

                                _navigationService.NavigateTo(gpaBaseViewModel);

                                break;
                            }
                        // Reached when the parse succeeds but the value has no case, such as a
                        // numeric string outside the handled members. Nothing is navigated, yet
                        // the back-stack push below still runs.
                        default:
                            {
                                Logger.Error($"[COMMAND] UNHANDLED PLAN {result}");

                                break;
                            }
                    }
                }
                else
                {
                    // A failed parse is only logged as a warning, and the method continues to the
                    // BackStack push after this branch.
                    Logger.Warn($"[COMMAND] CANNOT PARSE  PARAMETER '{planName}' TO [UserRoleLevel]");
                }

                // Runs for every call that passes the null guard and does not throw, including
                // failed parses and the default case. Each such call adds one entry pointing back
                // to this view model.
                BackStack.Push(new BackToViewArgs(this._navigationService, this));
            }
            catch (Exception ex)
            {
                // Any exception during selection or navigation is logged and swallowed, so the
                // command never lets it reach the caller.
                Logger.Error(ex);
            }
        }

        #endregion COMMANDS

        #region METHODS

        /// <summary>
        /// Fills every personal package string, both monthly and yearly values, from the PlanPricingPersonal descriptions. The detail page gets these strings
        /// unchanged through SelectedPlanInfo, so prices and counts stay preformatted text and are
        /// never parsed here.
        /// </summary>
        private void UpdateTextPersonal()
        {
            /* PERSONAL */

            // BASIC
            BasicTotalAmountMonth = GPAPlanBillingEnum.PlanPricingPersonal.BASIC_MONTHLY_TOTAL_AMOUNT.GetDescription();
            // Each value is the description of the enum member with the matching name, read
            // through the GetDescription extension.
            BasicTotalAmountYear = GPAPlanBillingEnum.PlanPricingPersonal.BASIC_YEARLY_TOTAL_AMOUNT.GetDescription();

            BasicTotalSignaturesMonth = GPAPlanBillingEnum.PlanPricingPersonal.BASIC_MONTHLY_TOTAL_SIGNATURES.GetDescription();
            BasicTotalSignaturesYear = GPAPlanBillingEnum.PlanPricingPersonal.BASIC_YEARLY_TOTAL_SIGNATURES.GetDescription();

            // PROFESSIONAL
            ProTotalAmountMonth = GPAPlanBillingEnum.PlanPricingPersonal.PRO_MONTHLY_TOTAL_AMOUNT.GetDescription();
            // The Pro yearly amount and the two Pro signature counts below follow the same naming,
            // one enum member per property.
            ProTotalAmountYear = GPAPlanBillingEnum.PlanPricingPersonal.PRO_YEARLY_TOTAL_AMOUNT.GetDescription();

            ProTotalSignaturesMonth = GPAPlanBillingEnum.PlanPricingPersonal.PRO_MONTHLY_TOTAL_SIGNATURES.GetDescription();
            ProTotalSignaturesYear = GPAPlanBillingEnum.PlanPricingPersonal.PRO_YEARLY_TOTAL_SIGNATURES.GetDescription();

            // PAY AS SIGN
            PayAsSignTotalAmountMonth = GPAPlanBillingEnum.PlanPricingPersonal.PAY_AS_SIGN_MONTHLY_TOTAL_AMOUNT.GetDescription();
            PayAsSignTotalAmountYear = GPAPlanBillingEnum.PlanPricingPersonal.PAY_AS_SIGN_YEARLY_TOTAL_AMOUNT.GetDescription();

            PayAsSignTotalSignaturesMonth = GPAPlanBillingEnum.PlanPricingPersonal.PAY_AS_SIGN_MONTHLY_TOTAL_SIGNATURES.GetDescription();
            PayAsSignTotalSignaturesYear = GPAPlanBillingEnum.PlanPricingPersonal.PAY_AS_SIGN_YEARLY_TOTAL_SIGNATURES.GetDescription();
        }

        /// <summary>
        /// Fills every enterprise package string, both monthly and yearly, from the PlanPricingEnterprise descriptions. The two methods write disjoint properties,
        /// so their call order does not matter.
        /// </summary>
        private void UpdateTextEnterprise()
        {
            /* ENTERPRISE */

            // SMALL
            SmallTotalAmountMonth = GPAPlanBillingEnum.PlanPricingEnterprise.SMALL_MONTHLY_TOTAL_AMOUNT.GetDescription();
            // Each enterprise size gets four strings: the monthly and yearly amount, and the
            // monthly and yearly signatures.
            SmallTotalAmountYear = GPAPlanBillingEnum.PlanPricingEnterprise.SMALL_YEARLY_TOTAL_AMOUNT.GetDescription();

            SmallTotalSignaturesMonth = GPAPlanBillingEnum.PlanPricingEnterprise.SMALL_MONTHLY_TOTAL_SIGNATURES.GetDescription();
            SmallTotalSignaturesYear = GPAPlanBillingEnum.PlanPricingEnterprise.SMALL_YEARLY_TOTAL_SIGNATURES.GetDescription();

            // MEDIUM
            MediumTotalAmountMonth = GPAPlanBillingEnum.PlanPricingEnterprise.MEDIUM_MONTHLY_TOTAL_AMOUNT.GetDescription();
            // The Medium values come from the MEDIUM members of PlanPricingEnterprise in the same
            // order as the Small ones.
            MediumTotalAmountYear = GPAPlanBillingEnum.PlanPricingEnterprise.MEDIUM_YEARLY_TOTAL_AMOUNT.GetDescription();

            MediumTotalSignaturesMonth = GPAPlanBillingEnum.PlanPricingEnterprise.MEDIUM_MONTHLY_TOTAL_SIGNATURES.GetDescription();
            MediumTotalSignaturesYear = GPAPlanBillingEnum.PlanPricingEnterprise.MEDIUM_YEARLY_TOTAL_SIGNATURES.GetDescription();

            // LARGE
            LargeTotalAmountMonth = GPAPlanBillingEnum.PlanPricingEnterprise.LARGE_MONTHLY_TOTAL_AMOUNT.GetDescription();
            // The Large values come from the LARGE members, paired Month with MONTHLY and Year
            // with YEARLY.
            LargeTotalAmountYear = GPAPlanBillingEnum.PlanPricingEnterprise.LARGE_YEARLY_TOTAL_AMOUNT.GetDescription();

            LargeTotalSignaturesMonth = GPAPlanBillingEnum.PlanPricingEnterprise.LARGE_MONTHLY_TOTAL_SIGNATURES.GetDescription();
            LargeTotalSignaturesYear = GPAPlanBillingEnum.PlanPricingEnterprise.LARGE_YEARLY_TOTAL_SIGNATURES.GetDescription();

            // EXTRA LARGE
            ExtraLargeTotalAmountMonth = GPAPlanBillingEnum.PlanPricingEnterprise.EXTRA_LARGE_MONTHLY_TOTAL_AMOUNT.GetDescription();
            // The ExtraLarge values come from the EXTRA_LARGE members, with the same month and
            // year pairing.
            ExtraLargeTotalAmountYear = GPAPlanBillingEnum.PlanPricingEnterprise.EXTRA_LARGE_YEARLY_TOTAL_AMOUNT.GetDescription();

            ExtraLargeTotalSignaturesMonth = GPAPlanBillingEnum.PlanPricingEnterprise.EXTRA_LARGE_MONTHLY_TOTAL_SIGNATURES.GetDescription();
            ExtraLargeTotalSignaturesYear = GPAPlanBillingEnum.PlanPricingEnterprise.EXTRA_LARGE_YEARLY_TOTAL_SIGNATURES.GetDescription();

            // PAY AS SIGN
            PayAsSignTotalAmount = GPAPlanBillingEnum.PlanPricingEnterprise.PAY_AS_SIGN_MONTHLY_TOTAL_AMOUNT.GetDescription();
            PayAsSignTotalSignatures = GPAPlanBillingEnum.PlanPricingEnterprise.PAY_AS_SIGN_MONTHLY_TOTAL_SIGNATURES.GetDescription();
        }

        #endregion METHODS
    }
}
