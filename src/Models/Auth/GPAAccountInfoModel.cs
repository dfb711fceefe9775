/*
 * Holds the signed-in account's profile, role and plan data as a bindable model, with
 * CommunityToolkit generating a notifying public property from each underscored field. The
 * computed properties (date displays, role flags, package labels) have no storage of their own.
 * Each is re-raised through NotifyPropertyChangedFor attributes or partial On…Changed hooks when a
 * field it reads changes. The constructor subscribes to the language service's LanguageChanged
 * event, so bindings re-read the two package labels after a language change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Services;
using System;

namespace ValleVia.Models.Auth
{
    public partial class GPAAccountInfoModel : ObservableObject
    {
        /// <summary>
        /// The toolkit turns each field into a property named without the underscore and with a
        /// capital first letter, for example AccountId from _accountId. The UI binds to those
        /// properties, not to the fields.
        /// </summary>
        [ObservableProperty]
        public long? _accountId;
        [ObservableProperty]
        public bool? _isLogged;
        [ObservableProperty]
        public bool? _isSharedWithVNeID = false;
        [ObservableProperty]
        public string? _phoneNumber;
        [ObservableProperty]
        private string? _personalName;
        /// <summary>
        /// IsShowAppName reads PersonalName, PersonalNumber and CompanyName, so each of those three
        /// change hooks raises it. Any new input to IsShowAppName needs the same hook, or the
        /// binding goes stale.
        /// </summary>
        partial void OnPersonalNameChanged(string? value)
        {
            OnPropertyChanged(nameof(IsShowAppName));
        }
        [ObservableProperty]
        private string? _personalNumber;
        partial void OnPersonalNumberChanged(string? value)
        {
            OnPropertyChanged(nameof(IsShowAppName));
        }
        [ObservableProperty]
        private string? _fullName;
        /// <summary>
        /// Setting DateOfBirth to a new value also raises DateOfBirthDisplay, whose getter
        /// reformats it.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DateOfBirthDisplay))]
        private string? _dateOfBirth;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        [ObservableProperty]
        private string? _eIDLevel = string.Empty;
        [ObservableProperty]
        private string? _gender;
        [ObservableProperty]
        private string? _genderNoTranslation;
        [ObservableProperty]
        private string? _permanentAddress;
        [ObservableProperty]
        private string? _currentAddress;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IssueDateDisplay))]
        private string? _issueDate;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ExpiryDateDisplay))]
        private string? _expiryDate;
        [ObservableProperty]
        private string? _companyName;
        partial void OnCompanyNameChanged(string? value)
        {
            OnPropertyChanged(nameof(IsShowAppName));
        }
        [ObservableProperty]
        private string? _taxCode;
        [ObservableProperty]
        private string? _contactAddress;
        [ObservableProperty]
        private string? _invoiceAddress;
        [ObservableProperty]
        private string? _contactEmail;
        [ObservableProperty]
        private string? _invoiceEmail;
        [ObservableProperty]
        private string? _legalRepresentativeName;
        /// <summary>
        /// Defaults to TC_BH until the account data sets it.
        /// </summary>
        [ObservableProperty]
        private GPAAuthEnum.EnterpriseIndustry _enterpriseIndustry = GPAAuthEnum.EnterpriseIndustry.TC_BH;
        /// <summary>
        /// IsShowMembers and IsHistoryBillings read this field, so setting it raises both.
        /// </summary>
        [ObservableProperty]    
        [NotifyPropertyChangedFor(nameof(IsShowMembers))]
        [NotifyPropertyChangedFor(nameof(IsHistoryBillings))]
        public Enums.GPAAuthEnum.EnterpriseUserType? _enterpriseUserType;
        /// <summary>
        /// DisplayPackage and DisplayPackagePlanBilling read UserRole, EnterpriseUserType and
        /// UserRoleLevel. For that reason this hook, OnUserRoleChanged and OnUserRoleLevelChanged
        /// all raise the same three names.
        /// </summary>
        partial void OnEnterpriseUserTypeChanged(GPAAuthEnum.EnterpriseUserType? value)
        {
            OnPropertyChanged(nameof(DisplayPackage));
            OnPropertyChanged(nameof(DisplayPackagePlanBilling));
            OnPropertyChanged(nameof(PlanBillingSharedDataV2Model));
        }
        /// <summary>
        /// All four listed flags read UserRole, so changing the role refreshes each of them.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsPersonalRole))]
        [NotifyPropertyChangedFor(nameof(IsEnterpriseRole))]
        [NotifyPropertyChangedFor(nameof(IsShowMembers))]
        [NotifyPropertyChangedFor(nameof(IsHistoryBillings))]
        public GPAAuthEnum.UserRole? _userRole;
        partial void OnUserRoleChanged(GPAAuthEnum.UserRole? value)
        {
            OnPropertyChanged(nameof(DisplayPackage));
            OnPropertyChanged(nameof(DisplayPackagePlanBilling));
            OnPropertyChanged(nameof(PlanBillingSharedDataV2Model));
        }
        [ObservableProperty]
        public GPAAuthEnum.UserRoleLevel? _userRoleLevel;
        partial void OnUserRoleLevelChanged(GPAAuthEnum.UserRoleLevel? value)
        {
            OnPropertyChanged(nameof(DisplayPackage));
            OnPropertyChanged(nameof(DisplayPackagePlanBilling));
            OnPropertyChanged(nameof(PlanBillingSharedDataV2Model));
        }

        /// <summary>
        /// Both plan-billing models start as empty instances, so bindings find an object before any
        /// data is loaded.
        /// </summary>
        [ObservableProperty]
        private GPAPlanBillingSharedDataModel _planBillingSharedDataModel = new();

        [ObservableProperty]
        private GPAPlanBillingSharedDataV2Model _planBillingSharedDataV2Model = new();

        [ObservableProperty]
        public bool? _planNotAvailable = false;

        [ObservableProperty]
        public string? _buyerFullName;
        [ObservableProperty]
        public string? _buyerIdNumber;

        /// <summary>
        /// Starts false, like PlanNotAvailable and IsSharedWithVNeID.
        /// </summary>
        [ObservableProperty]
        public bool? _userEntepriseKicked = false;

        /// <summary>
        /// Every instance subscribes at construction, which links this model to the language
        /// service's event for as long as the subscription lasts.
        /// </summary>
        public GPAAccountInfoModel()
        {
            // Đăng ký lắng nghe language change
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Raises only the two package labels. Any exception thrown by a handler reacting to these
        /// notifications is swallowed, so it never reaches the code that raised LanguageChanged.
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            // Cập nhật DisplayPackage khi ngôn ngữ thay đổi
            try
            {
                OnPropertyChanged(nameof(DisplayPackage));
                OnPropertyChanged(nameof(DisplayPackagePlanBilling));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The result is never null. A null or empty source gives an empty string. If Parse with
        /// the dash-delimited day-month-year pattern returns null, the raw text is shown. If Format
        /// with slashes returns null, the raw text is shown as well.
        /// </summary>
        public string? DateOfBirthDisplay
        {
            get
            {
                if (string.IsNullOrEmpty(DateOfBirth))
                    return string.Empty;
                DateTime? date = Helpers.GPADateTimeHelper.Parse(DateOfBirth, pattern: Enums.GPAHelperEnum.DateTimePattern.DateMonthYear, delimiter: Enums.GPAHelperEnum.DateTimeDelimiter.Dash);
                if (date == null)
                    return DateOfBirth;
                string? formattedDate = Helpers.GPADateTimeHelper.Format(date.Value, pattern: Enums.GPAHelperEnum.DateTimePattern.DateMonthYear, delimiter: Enums.GPAHelperEnum.DateTimeDelimiter.Slash);
                return formattedDate ?? DateOfBirth;
            }
        }
        /// <summary>
        /// Same rules as DateOfBirthDisplay. Each of the three display properties is raised when
        /// its source changes.
        /// </summary>
        public string? IssueDateDisplay
        {
            get
            {
                if (string.IsNullOrEmpty(IssueDate))
                    return string.Empty;
                DateTime? date = Helpers.GPADateTimeHelper.Parse(IssueDate, pattern: Enums.GPAHelperEnum.DateTimePattern.DateMonthYear, delimiter: Enums.GPAHelperEnum.DateTimeDelimiter.Dash);
                if (date == null)
                    return IssueDate;
                string? formattedDate = Helpers.GPADateTimeHelper.Format(date.Value, pattern: Enums.GPAHelperEnum.DateTimePattern.DateMonthYear, delimiter: Enums.GPAHelperEnum.DateTimeDelimiter.Slash);
                return formattedDate ?? IssueDate;
            }
        }
        public string? ExpiryDateDisplay
        {
            get
            {
                if (string.IsNullOrEmpty(ExpiryDate))
                    return string.Empty;
                DateTime? date = Helpers.GPADateTimeHelper.Parse(ExpiryDate, pattern: Enums.GPAHelperEnum.DateTimePattern.DateMonthYear, delimiter: Enums.GPAHelperEnum.DateTimeDelimiter.Dash);
                if (date == null)
                    return ExpiryDate;
                string? formattedDate = Helpers.GPADateTimeHelper.Format(date.Value, pattern: Enums.GPAHelperEnum.DateTimePattern.DateMonthYear, delimiter: Enums.GPAHelperEnum.DateTimeDelimiter.Slash);
                return formattedDate ?? ExpiryDate;
            }
        }
        /// <summary>
        /// True only when all three names are null, empty or whitespace. For example, CompanyName
        /// "ACME" alone makes it false, while PersonalName " " with the other two null leaves it
        /// true.
        /// </summary>
        public bool IsShowAppName
        {
            get => string.IsNullOrWhiteSpace(PersonalName) && string.IsNullOrWhiteSpace(PersonalNumber) && string.IsNullOrWhiteSpace(CompanyName);
        }
        public bool IsPersonalRole
        {
            get => UserRole == Enums.GPAAuthEnum.UserRole.PERSONAL;
        }
        public bool IsEnterpriseRole
        {
            get => UserRole == Enums.GPAAuthEnum.UserRole.ENTERPRISE;
        }
        /// <summary>
        /// Requires the ENTERPRISE role and an OWNER or ADMIN user type. An enterprise USER, a null
        /// user type and every PERSONAL account all give false.
        /// </summary>
        public bool IsShowMembers
        {
            get => (UserRole == Enums.GPAAuthEnum.UserRole.ENTERPRISE) && (EnterpriseUserType == Enums.GPAAuthEnum.EnterpriseUserType.OWNER || EnterpriseUserType == Enums.GPAAuthEnum.EnterpriseUserType.ADMIN);
        }
        /// <summary>
        /// Same condition as IsHistoryBillings: any PERSONAL account, or an ENTERPRISE OWNER.
        /// Unlike IsShowMembers, an enterprise ADMIN is excluded.
        /// </summary>
        public bool IsShowTopup
        {
            get => (UserRole == Enums.GPAAuthEnum.UserRole.ENTERPRISE && EnterpriseUserType == Enums.GPAAuthEnum.EnterpriseUserType.OWNER) || UserRole == Enums.GPAAuthEnum.UserRole.PERSONAL;
        }
        public bool IsHistoryBillings
        {
            get => (UserRole == Enums.GPAAuthEnum.UserRole.ENTERPRISE && EnterpriseUserType == Enums.GPAAuthEnum.EnterpriseUserType.OWNER) || UserRole == Enums.GPAAuthEnum.UserRole.PERSONAL;
        }

        /// <summary>
        /// A null UserRoleLevel makes the ?. call yield null, so the warning shows. It also shows
        /// when the level's description is empty or the level is UNKNOWN_ROLE.
        /// </summary>
        public bool IsWarningNoPlan
        {
            get => string.IsNullOrEmpty(UserRoleLevel?.GetDescription()) || UserRoleLevel == Enums.GPAAuthEnum.UserRoleLevel.UNKNOWN_ROLE;
        }

        /// <summary>
        /// Builds "role description - level description". The NO_PLAN description stands in when
        /// the level is null or its description is empty. The USER, OWNER and ADMIN branches
        /// produce identical strings. An ENTERPRISE role with a null or other user type matches
        /// none of them, also fails the PERSONAL check and ends at string.Empty.
        /// </summary>
        public string DisplayPackage
        {
            get
            {
                if (UserRole == Enums.GPAAuthEnum.UserRole.ENTERPRISE)
                {
                    if (EnterpriseUserType == Enums.GPAAuthEnum.EnterpriseUserType.USER)
                    {
                        if (string.IsNullOrEmpty(UserRoleLevel?.GetDescription()))
                        {
                            // If UserRole's description were null, string concatenation treats it
                            // as empty, so the result would start with " - ".
                            return UserRole?.GetDescription() + " - " + Enums.GPAAuthEnum.UserRoleLevel.NO_PLAN.GetDescription();
                        }
                        else
                        {
                            return UserRole?.GetDescription() + " - " + UserRoleLevel?.GetDescription();
                        }
                    }
                    else if (EnterpriseUserType == Enums.GPAAuthEnum.EnterpriseUserType.OWNER)
                    {
                        if (string.IsNullOrEmpty(UserRoleLevel?.GetDescription()))
                        {
                            return UserRole?.GetDescription() + " - " + Enums.GPAAuthEnum.UserRoleLevel.NO_PLAN.GetDescription();
                        }
                        else
                        {
                            return UserRole?.GetDescription() + " - " + UserRoleLevel?.GetDescription();
                        }
                    }
                    else if (EnterpriseUserType == Enums.GPAAuthEnum.EnterpriseUserType.ADMIN)
                    {
                        if (string.IsNullOrEmpty(UserRoleLevel?.GetDescription()))
                        {
                            return UserRole?.GetDescription() + " - " + Enums.GPAAuthEnum.UserRoleLevel.NO_PLAN.GetDescription();
                        }
                        else
                        {
                            return UserRole?.GetDescription() + " - " + UserRoleLevel?.GetDescription();
                        }
                    }
                }
                // A PERSONAL label does not depend on EnterpriseUserType.
                if (UserRole == Enums.GPAAuthEnum.UserRole.PERSONAL)
                {
                    if (string.IsNullOrEmpty(UserRoleLevel?.GetDescription()))
                    {
                         return UserRole?.GetDescription() + " - " + Enums.GPAAuthEnum.UserRoleLevel.NO_PLAN.GetDescription(); 
                    }
                    else
                    {
                        return UserRole?.GetDescription() + " - " + UserRoleLevel?.GetDescription();
                    }
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Computes exactly the same string as DisplayPackage for every combination of role, user
        /// type and level.
        /// </summary>
        public string DisplayPackageSwitchRole
        {
            get
            {
                if (UserRole == Enums.GPAAuthEnum.UserRole.ENTERPRISE)
                {
                    if (EnterpriseUserType == Enums.GPAAuthEnum.EnterpriseUserType.USER)
                    {
                        if (string.IsNullOrEmpty(UserRoleLevel?.GetDescription()))
                        {
                            return UserRole?.GetDescription() + " - " + Enums.GPAAuthEnum.UserRoleLevel.NO_PLAN.GetDescription();
                        }
                        else
                        {
                            return UserRole?.GetDescription() + " - " + UserRoleLevel?.GetDescription();
                        }
                    }
                    else if (EnterpriseUserType == Enums.GPAAuthEnum.EnterpriseUserType.OWNER)
                    {
                        if (string.IsNullOrEmpty(UserRoleLevel?.GetDescription()))
                        {
                            return UserRole?.GetDescription() + " - " + Enums.GPAAuthEnum.UserRoleLevel.NO_PLAN.GetDescription();
                        }
                        else
                        {
                            return UserRole?.GetDescription() + " - " + UserRoleLevel?.GetDescription();
                        }
                    }
                    else if (EnterpriseUserType == Enums.GPAAuthEnum.EnterpriseUserType.ADMIN)
                    {
                        if (string.IsNullOrEmpty(UserRoleLevel?.GetDescription()))
                        {
                            return UserRole?.GetDescription() + " - " + Enums.GPAAuthEnum.UserRoleLevel.NO_PLAN.GetDescription();
                        }
                        else
                        {
                            return UserRole?.GetDescription() + " - " + UserRoleLevel?.GetDescription();
                        }
                    }
                }
                if (UserRole == Enums.GPAAuthEnum.UserRole.PERSONAL)
                {
                    if (string.IsNullOrEmpty(UserRoleLevel?.GetDescription()))
                    {
                        return UserRole?.GetDescription() + " - " + Enums.GPAAuthEnum.UserRoleLevel.NO_PLAN.GetDescription();
                    }
                    else
                    {
                        return UserRole?.GetDescription() + " - " + UserRoleLevel?.GetDescription();
                    }
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns only the level description, with no role prefix and no NO_PLAN fallback. A null
        /// level gives "", as do a null role and an ENTERPRISE role with an unmatched user type.
        /// For example, PERSONAL with a null level yields "" here, while DisplayPackage gives "role
        /// - NO_PLAN description".
        /// </summary>
        public string DisplayPackagePlanBilling
        {
            get
            {
                if (UserRole == Enums.GPAAuthEnum.UserRole.ENTERPRISE)
                {
                    if (EnterpriseUserType == Enums.GPAAuthEnum.EnterpriseUserType.USER)
                        return UserRoleLevel?.GetDescription() ?? "";
                    else if (EnterpriseUserType == Enums.GPAAuthEnum.EnterpriseUserType.OWNER)
                        return UserRoleLevel?.GetDescription() ?? "";
                    else if (EnterpriseUserType == Enums.GPAAuthEnum.EnterpriseUserType.ADMIN)
                        return UserRoleLevel?.GetDescription() ?? "";
                }
                if (UserRole == Enums.GPAAuthEnum.UserRole.PERSONAL)
                {
                    return UserRoleLevel?.GetDescription() ?? "";
                }

                // Reached when UserRole is null or is neither ENTERPRISE nor PERSONAL, or when an
                // ENTERPRISE role has an unmatched user type.
                return string.Empty;
            }
        }
    }
}
