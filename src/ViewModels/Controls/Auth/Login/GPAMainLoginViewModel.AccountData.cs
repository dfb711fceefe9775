/*
 * Builds the signed-in user's account model by combining the workflow setting profile with the
 * shared user info in SharedKeycloakUserInfo. When the profile is active and has a plan with a
 * positive Id, it fills in plan, billing and package details and publishes the result as
 * SharedDataModel.CurrentAccount. Otherwise it loads every account profile into
 * SharedAuthDataModel's personal and enterprise lists and stores the selected account as current
 * or cached. The method reads static shared user data and replaces
 * SharedTrustedBillingCurrentPlanData and _trustedBillingsItemDatalist, so the user info must be
 * stored before it runs. It returns true only on the valid-plan path; errors, exceptions and the
 * profile-list path return false.
 */
using ValleVia.API;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Certificate;
using ValleVia.ViewModels.Bases;
using Hardcodet.Wpf.TaskbarNotification;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using static ValleVia.Constants.GPAAPIConstants;
using static ValleVia.Constants.GPAAPIConstants.WorkflowEndpoints;
using static ValleVia.Enums.GPAAuthEnum;

namespace ValleVia.ViewModels.Controls.Auth.Login;

public partial class GPAMainLoginViewModel : GPABaseViewModel {
    /// <summary>
    /// skipShowBuyNewPlan only matters on the profile-list path: when true the selected account
    /// becomes CurrentAccount, otherwise it goes to CacheAccount. isShowLoading is passed unchanged
    /// to both workflow API calls.
    /// </summary>
    private async Task<bool> GetAccountDataCombine(bool skipShowBuyNewPlan, bool isShowLoading = true) {
        try {
            #region validation
            // The shared certificate model is created on demand, so the reset of BalanceLeft below
            // cannot hit null. The balance is zeroed on every call before any request is made.
            if (CertSharedDataModel == null) {
                CertSharedDataModel = new GPACertSharedDataModel();
            }
            CertSharedDataModel.BalanceLeft = 0;
            #endregion validation
            #region load setting profile
            //
            var _workflowSettingProfileDataResp = await GPAAPIManagement.Workflow.Instance.GetSettingProfileAsync(isShowLoading);
            //
            if (_workflowSettingProfileDataResp.IsSuccess == false) {
                // An expired refresh token still makes the call return false, but without the
                // system-error tray hint that other failures show.
                if (_workflowSettingProfileDataResp.IsExpiredRefreshToken == false) {
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], BalloonIcon.Error);
                }
                return false;
            }
            // The display name is the first non-empty value, tried in the order listed. The third
            // candidate is built from the given and family names joined with a space.
            var _wrappedName = new[] {
                GPAMainLoginViewModel.SharedKeycloakUserInfo?.Name,
                GPAMainLoginViewModel.SharedKeycloakUserInfo?.FullName,
                $"{GPAMainLoginViewModel.SharedKeycloakUserInfo?.GivenName} {GPAMainLoginViewModel.SharedKeycloakUserInfo?.FamilyName}",
                GPAMainLoginViewModel.SharedKeycloakUserInfo?.PreferredUsername,
            }.FirstOrDefault(p => !string.IsNullOrEmpty(p));
            //
            var _SelectedAccountInfo = new GPAAccountInfoModel {
                IsSharedWithVNeID = GPAMainLoginViewModel.SharedKeycloakUserInfo?.IsSharedVNeID,
                AccountId = _workflowSettingProfileDataResp.General.ProfileId,
                PersonalName = _wrappedName,                    
                PersonalNumber = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.CitizenPid,
                DateOfBirth = GPAMainLoginViewModel.SharedKeycloakUserInfo?.BirthDateFormated,
                EIDLevel = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.AccountLevel,
                Gender = GPAHelper.ParseGenderByCode(GPAMainLoginViewModel.SharedKeycloakUserInfo?.Gender,
                true),
                PermanentAddress = GPAMainLoginViewModel.SharedKeycloakUserInfo?.GPAddress?.Permanent?.Formatted,
                CurrentAddress = GPAMainLoginViewModel.SharedKeycloakUserInfo?.GPAddress?.Living?.Formatted,
                IssueDate = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.IssueDateFormated,
                ExpiryDate = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.ExpiryDateFormated,
                ContactEmail = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Email
            };
            // The role string is upper-cased and converted with UNKNOWN as the fallback. A null
            // ProfileRole throws at ToUpper, and the catch block at the end turns that into a tray
            // hint and a false result.
            var _roleConverted = GPAHelper.ToEnum(_workflowSettingProfileDataResp.General.ProfileRole.ToUpper(), ProfileRoleType.UNKNOWN, true);
            //                
            switch (_roleConverted) {
                // An unknown role gets only UserRole.UNKNOWN. No enterprise type, industry or
                // company fields are set on this branch.
                case ProfileRoleType.UNKNOWN:
                    _SelectedAccountInfo.UserRole = UserRole.UNKNOWN;
                    break;
                case ProfileRoleType.OWNER:
                    // An owner becomes an enterprise account of type OWNER, and the industry comes
                    // from the enterprise record's converted industry type.
                    Logger.Warn($"OWNER PROFILE INDUSTRY TYPE {_workflowSettingProfileDataResp.AccountEnterprise.IndustryTypeConvertedEnum}");
                    #region OWNER
                    // Health care and education both map to YT_GD, and every other industry maps to
                    // TC_BH.
                    _SelectedAccountInfo.EnterpriseIndustry = _workflowSettingProfileDataResp.AccountEnterprise.IndustryTypeConvertedEnum switch {
                        IndustryType.HEALTHCARE or IndustryType.EDUCATION => EnterpriseIndustry.YT_GD,
                        _ => EnterpriseIndustry.TC_BH
                    };
                    _SelectedAccountInfo.UserRole = UserRole.ENTERPRISE;
                    _SelectedAccountInfo.EnterpriseUserType = EnterpriseUserType.OWNER;
                    #region customData
                    // Company fields are copied only when AccountEnterprise is non-null.
                    // ContactEmail from the enterprise record replaces the email taken from the
                    // user info.
                    if (_workflowSettingProfileDataResp.AccountEnterprise is { } _companyInfo) {
                        _SelectedAccountInfo.TaxCode = _companyInfo.TaxCode;
                        _SelectedAccountInfo.CompanyName = _companyInfo.EnterpriseName;
                        _SelectedAccountInfo.ContactAddress = _companyInfo.ContactAddress;
                        _SelectedAccountInfo.ContactEmail = _companyInfo.ContactEmail;
                        _SelectedAccountInfo.InvoiceAddress = _companyInfo.InvoiceAddress;
                        _SelectedAccountInfo.InvoiceEmail = _companyInfo.InvoiceEmail;
                    }
                    #endregion customData
                    break;
                    #endregion OWNER
                // USER shares its branch with default, so any converted role not listed in this
                // switch is treated as an enterprise USER with the same industry and company
                // copying as OWNER.
                case ProfileRoleType.USER:
                default:
                    #region USER
                    _SelectedAccountInfo.UserRole = UserRole.ENTERPRISE;
                    _SelectedAccountInfo.EnterpriseUserType = EnterpriseUserType.USER;
                    Logger.Warn($"USER PROFILE INDUSTRY TYPE {_workflowSettingProfileDataResp.AccountEnterprise.IndustryTypeConvertedEnum}");
                    _SelectedAccountInfo.EnterpriseIndustry = _workflowSettingProfileDataResp.AccountEnterprise.IndustryTypeConvertedEnum switch {
                        IndustryType.HEALTHCARE or IndustryType.EDUCATION => EnterpriseIndustry.YT_GD,
                        _ => EnterpriseIndustry.TC_BH
                    };
                    #region customData
                    if (_workflowSettingProfileDataResp.AccountEnterprise is { } _userCompanyInfo) {
                        _SelectedAccountInfo.TaxCode = _userCompanyInfo.TaxCode;
                        _SelectedAccountInfo.CompanyName = _userCompanyInfo.EnterpriseName;
                        _SelectedAccountInfo.ContactAddress = _userCompanyInfo.ContactAddress;
                        _SelectedAccountInfo.ContactEmail = _userCompanyInfo.ContactEmail;
                        _SelectedAccountInfo.InvoiceAddress = _userCompanyInfo.InvoiceAddress;
                        _SelectedAccountInfo.InvoiceEmail = _userCompanyInfo.InvoiceEmail;
                    }
                    #endregion customData
                    break;
                    #endregion USER
                // ADMIN and PERSONAL become an enterprise ADMIN only when the enterprise record
                // exists, has EnterpriseId > 0 and has a non-empty name. For example, a PERSONAL
                // role with EnterpriseId 0 gets UserRole.PERSONAL and keeps the user-info email,
                // with no company fields.
                case ProfileRoleType.ADMIN:
                case ProfileRoleType.PERSONAL:
                    if (_workflowSettingProfileDataResp.AccountEnterprise != null && _workflowSettingProfileDataResp.AccountEnterprise.EnterpriseId > 0 && !string.IsNullOrEmpty(_workflowSettingProfileDataResp.AccountEnterprise.EnterpriseName)) {
                        // WARN: ROLE ADMIN or PERSONAL
                        #region EX ADMIN
                        _SelectedAccountInfo.EnterpriseIndustry = _workflowSettingProfileDataResp.AccountEnterprise.IndustryTypeConvertedEnum switch {
                            IndustryType.HEALTHCARE or IndustryType.EDUCATION => EnterpriseIndustry.YT_GD,
                            _ => EnterpriseIndustry.TC_BH
                        };
                        _SelectedAccountInfo.UserRole = UserRole.ENTERPRISE;
                        _SelectedAccountInfo.EnterpriseUserType = EnterpriseUserType.ADMIN;
                        #region customData
                        if (_workflowSettingProfileDataResp.AccountEnterprise is { } _adminCompanyInfo) {
                            _SelectedAccountInfo.TaxCode = _adminCompanyInfo.TaxCode;
                            _SelectedAccountInfo.CompanyName = _adminCompanyInfo.EnterpriseName;
                            _SelectedAccountInfo.ContactAddress = _adminCompanyInfo.ContactAddress;
                            _SelectedAccountInfo.ContactEmail = _adminCompanyInfo.ContactEmail;
                            _SelectedAccountInfo.InvoiceAddress = _adminCompanyInfo.InvoiceAddress;
                            _SelectedAccountInfo.InvoiceEmail = _adminCompanyInfo.InvoiceEmail;
                        }
                        #endregion customData
                        #endregion EX ADMIN
                    } else {
                        // PERSONAL
                        _SelectedAccountInfo.UserRole = UserRole.PERSONAL;
                    }
                    break;
            }
            #endregion load setting profile
            #region check status workflow account
            // Picks the path. A plan Id <= 0 or an inactive profile falls through to the full
            // profile-list load below. A null ServicePlan does not match the property pattern, so
            // an active profile with no plan object enters the else branch and fails the Type
            // check there.
            if (_workflowSettingProfileDataResp.ServicePlan is { Id: <= 0 } 
                    || _workflowSettingProfileDataResp.General.IsActive == false) {
                // IsActive is tested first, so an inactive profile that also lacks a plan is
                // logged as kicked rather than plan-not-available.
                if (_workflowSettingProfileDataResp.General.IsActive == false) {
                    Logger.Warn($"ACCOUT PROFILE ID {_workflowSettingProfileDataResp.General?.ProfileId} KICKED");
                } else {
                    Logger.Warn($"ACCOUT PROFILE ID {_workflowSettingProfileDataResp.General?.ProfileId} PLAN NOT AVAILABLE");
                }
            } else {
                // Type and Name must both be non-empty before any shared state is touched; an
                // empty value ends the call with a system-error hint and false. Because of the
                // null-conditional, a missing ServicePlan also stops here.
                if (string.IsNullOrEmpty(_workflowSettingProfileDataResp.ServicePlan?.Type)) {
                    Logger.Error("PLAN TYPE IS NULL");
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], BalloonIcon.Error);
                    return false;
                }

                if (string.IsNullOrEmpty(_workflowSettingProfileDataResp.ServicePlan?.Name)) {
                    Logger.Error("PLAN NAME IS NULL");
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgSystemError"], BalloonIcon.Error);
                    return false;
                }

                // The shared plan data is cleared before it is rebuilt. If anything throws before
                // the assignment below, it is left null rather than holding the previous account's
                // plan.
                GPAMainLoginViewModel.SharedTrustedBillingCurrentPlanData = null;

                // The previous item list is cleared and then replaced by a new one-element list.
                // That list holds the plan's billing price and the TBS billing id.
                _trustedBillingsItemDatalist?.Clear();

                _trustedBillingsItemDatalist = new(1) {
                    new() {
                        UnitPrice = _workflowSettingProfileDataResp.ServicePlan.Billing.Price,
                        Id = _workflowSettingProfileDataResp.TBS.BillingId
                    }
                };

                // The current-plan response is built locally instead of being fetched. Its single
                // Data entry carries the item list serialized as a JSON string in ItemProperties.
                var _currentPlanData = new GPATrustedBillingCurrentPlanDataResp {
                    Data = new(1) {
                        new() {
                            ItemProperties = JsonConvert.SerializeObject(_trustedBillingsItemDatalist)
                        }
                    }
                };

                GPAMainLoginViewModel.SharedTrustedBillingCurrentPlanData = _currentPlanData;

                //
                _SelectedAccountInfo.PlanBillingSharedDataV2Model.EnterpriseIndustry = _SelectedAccountInfo.EnterpriseIndustry;
                // SigningFee starts empty, so it stays empty when no quota entry with a price is
                // found.
                _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.SigningFee = string.Empty;
                // The per-month signing-certificate quota is looked up first. The standard quota
                // type is used only when this entry is absent.
                var _signatureCertPriceInfo = _workflowSettingProfileDataResp.ServicePlan.Features?.SubQuotaAllow?.FirstOrDefault(p => p.Type == WorkflowEndpoints.Sub.SIGN_CERT_PERMONTH);

                // If the per-month entry exists but has a null Price, the standard-quota fallback
                // is not tried, and SigningFee stays empty.
                if (_signatureCertPriceInfo != null) {
                    if (_signatureCertPriceInfo.Price is not null) {
                        _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.SigningFee = GPAHelper.FormatCommaNumbers(_signatureCertPriceInfo.Price);
                    }
                } else {
                    var _newSCertEnterpriseInfo = _workflowSettingProfileDataResp.ServicePlan.Features?.SubQuotaAllow?.FirstOrDefault(p => p.Type == WorkflowEndpoints.Sub.DIGISIGN_STANDARD);

                    if (_newSCertEnterpriseInfo != null && _newSCertEnterpriseInfo.Price is not null) {
                        _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.SigningFee = GPAHelper.FormatCommaNumbers(_newSCertEnterpriseInfo.Price);
                    }
                }

                // Plan status is copied as already converted by the response model.
                _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.PlanStatus = _workflowSettingProfileDataResp.ServicePlan.StatusConverted;
                //
                var _billingCycle = GPAHelper.ToEnum(_workflowSettingProfileDataResp.ServicePlan.Billing.BillingCycle, PlanBillingCycleType.UNKNOWN, true);
                // There is no default case, so any other converted billing cycle value leaves
                // PlanInfo.Mode at whatever the model already held.
                switch (_billingCycle) {
                    case PlanBillingCycleType.UNKNOWN:
                        _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.Mode = GPAPlanBillingV2Enum.BillingMode.UNKNOWN;
                        break;
                    case PlanBillingCycleType.MONTHLY:
                        _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.Mode = GPAPlanBillingV2Enum.BillingMode.MONTHLY;
                        break;
                    case PlanBillingCycleType.YEARLY:
                        _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.Mode = GPAPlanBillingV2Enum.BillingMode.YEARLY;
                        break;
                }
                //
                var _tryParseCurrentPlanStartDate = GPADateTimeHelper.Parse(
                    _workflowSettingProfileDataResp.ServicePlan.StartDate,
                    GPAHelperEnum.DateTimePattern.IsoDateTime,
                    GPAHelperEnum.DateTimeDelimiter.Dash
                    );

                // Start, end and next-billing dates are each parsed as ISO date-times with dashes
                // and reformatted as full day-month-year with slashes. A value that fails to parse
                // leaves its PlanInfo field unset.
                if (_tryParseCurrentPlanStartDate != null) {
                    _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.StartDate = GPADateTimeHelper.Format(
                        _tryParseCurrentPlanStartDate.Value,
                        GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                        GPAHelperEnum.DateTimeDelimiter.Slash
                        );
                }

                var _tryParseCurrentPlanEndDate = GPADateTimeHelper.Parse(
                    _workflowSettingProfileDataResp.ServicePlan.EndDate,
                    GPAHelperEnum.DateTimePattern.IsoDateTime,
                    GPAHelperEnum.DateTimeDelimiter.Dash
                    );

                // Same parse-and-reformat rule as the start date, applied to the plan's end date.
                if (_tryParseCurrentPlanEndDate != null) {
                    _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.ExpirationDate = GPADateTimeHelper.Format(
                        _tryParseCurrentPlanEndDate.Value,
                        GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                        GPAHelperEnum.DateTimeDelimiter.Slash
                        );
                }

                var _tryParseCurrentPlanNextBillingDate = GPADateTimeHelper.Parse(
                    _workflowSettingProfileDataResp.ServicePlan.Billing.NextBillingDate,
                    GPAHelperEnum.DateTimePattern.IsoDateTime,
                    GPAHelperEnum.DateTimeDelimiter.Dash
                    );

                // Same rule again, applied to the billing's next billing date.
                if (_tryParseCurrentPlanNextBillingDate != null) {
                    _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.NextPaymentDate = GPADateTimeHelper.Format(
                        _tryParseCurrentPlanNextBillingDate.Value,
                        GPAHelperEnum.DateTimePattern.DateMonthYearFull,
                        GPAHelperEnum.DateTimeDelimiter.Slash
                        );
                }

                // A null PaymentType becomes an empty string, which converts to
                // PlanPackageDisplay.UNKNOWN.
                var _planEnumString = _workflowSettingProfileDataResp.ServicePlan.PaymentType?.ToUpper() ?? string.Empty;

                var _planEnumConverted = GPAHelper.ToEnum(_planEnumString, GPAPlanBillingV2Enum.PlanPackageDisplay.UNKNOWN, true);

                // Maps the payment type to a role level and a package name. BASIC and PROFESSIONAL
                // test the raw converted role, not UserRole. So a PERSONAL role promoted to an
                // enterprise ADMIN above still gets the personal BASIC or PRO level.
                switch (_planEnumConverted) {
                    case GPAPlanBillingV2Enum.PlanPackageDisplay.UNKNOWN:
                        _SelectedAccountInfo.UserRoleLevel = UserRoleLevel.UNKNOWN_ROLE;
                        _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.Name = GPAPlanBillingV2Enum.PlanPackage.UNKNOWN;
                        break;
                    // Example: BASIC with an OWNER role gives ENTERPRISE_SMALL and SMALL; BASIC
                    // with a PERSONAL role gives PERSONAL_BASIC and BASIC.
                    case GPAPlanBillingV2Enum.PlanPackageDisplay.BASIC:
                        if (_roleConverted == ProfileRoleType.PERSONAL) {
                            _SelectedAccountInfo.UserRoleLevel = UserRoleLevel.PERSONAL_BASIC;
                            _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.Name = GPAPlanBillingV2Enum.PlanPackage.BASIC;
                        } else {
                            _SelectedAccountInfo.UserRoleLevel = UserRoleLevel.ENTERPRISE_SMALL;
                            _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.Name = GPAPlanBillingV2Enum.PlanPackage.SMALL;
                        }
                        break;
                    case GPAPlanBillingV2Enum.PlanPackageDisplay.PROFESSIONAL:
                        if (_roleConverted == ProfileRoleType.PERSONAL) {
                            _SelectedAccountInfo.UserRoleLevel = UserRoleLevel.PERSONAL_PROFESSIONAL;
                            _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.Name = GPAPlanBillingV2Enum.PlanPackage.PRO;
                        } else {
                            _SelectedAccountInfo.UserRoleLevel = UserRoleLevel.ENTERPRISE_LARGE;
                            _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.Name = GPAPlanBillingV2Enum.PlanPackage.LARGE;
                        }
                        break;
                    // STANDARD and ENTERPRISE map to enterprise levels whatever the role.
                    case GPAPlanBillingV2Enum.PlanPackageDisplay.STANDARD:
                        _SelectedAccountInfo.UserRoleLevel = UserRoleLevel.ENTERPRISE_MEDIUM;
                        _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.Name = GPAPlanBillingV2Enum.PlanPackage.MEDIUM;
                        break;
                    case GPAPlanBillingV2Enum.PlanPackageDisplay.ENTERPRISE:
                        _SelectedAccountInfo.UserRoleLevel = UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                        _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.Name = GPAPlanBillingV2Enum.PlanPackage.EX_LAGRE;
                        break;
                    // PAYG and any unmatched value choose the pay-as-you-sign level from the
                    // UserRole set above. Only PERSONAL gets the personal level, and a null
                    // UserRole counts as enterprise.
                    case GPAPlanBillingV2Enum.PlanPackageDisplay.PAYG:
                    default:
                        var _selectedAccountUserRoleConverted = _SelectedAccountInfo.UserRole;
                        if (_selectedAccountUserRoleConverted != null) {
                            switch (_selectedAccountUserRoleConverted.Value) {
                                case UserRole.PERSONAL:
                                    _SelectedAccountInfo.UserRoleLevel = UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN;
                                    break;
                                default:
                                    _SelectedAccountInfo.UserRoleLevel = UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                                    break;
                            }
                        } else {
                            _SelectedAccountInfo.UserRoleLevel = UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                        }
                        _SelectedAccountInfo.PlanBillingSharedDataV2Model.PlanInfo.Name = GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO;
                        break;
                }

                // Without a SharedDataModel the built account is discarded, but the shared plan
                // data above has already been replaced.
                if (SharedDataModel != null) {
                    SharedDataModel.CurrentAccount = _SelectedAccountInfo;
                }

                // This is the only path that returns true.
                return true;
            }
            #endregion check status workflow account
            //
            #region load thong tin account profile
            var _accountProfilesResp = await GPAAPIManagement.Workflow.Instance.GetAccountProfilesAsync(isShowLoading);
            //
            if (_accountProfilesResp.IsSuccess == false) {
                // As with the setting-profile call, an expired refresh token suppresses the tray
                // hint but still returns false.
                if (_accountProfilesResp.IsExpiredRefreshToken == false) {
                    GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadAccProfileFailed"], BalloonIcon.Error);
                }
                return false;
            }
            // A null or empty profile list is an error, so nothing is added to the shared lists.
            if (_accountProfilesResp.AccountEnterprisesData == null || _accountProfilesResp.AccountEnterprisesData.Count == 0) {
                Logger.Error("LIST PROFILES IS NULL OR EMPTY");
                GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadAccProfileFailed"], BalloonIcon.Error);
                return false;
            }
            //
            foreach (var _profile in _accountProfilesResp.AccountEnterprisesData) {
                // Each profile's role is upper-cased and converted the same way as the selected
                // role. A null Role throws and aborts the whole loop.
                var _profileRoleConverted = GPAHelper.ToEnum(_profile.Role.ToUpper(), ProfileRoleType.UNKNOWN, true);
                //
                var _enterpriseAccountInfoModel = new GPAAccountInfoModel {
                    AccountId = _profile.ProfileId,
                    PersonalName = _wrappedName,
                    PersonalNumber = GPAMainLoginViewModel.SharedKeycloakUserInfo?.Identity?.CitizenPid,
                    IsLogged = _profile.IsActive,
                    TaxCode = _profile.TaxCode,
                    CompanyName = _profile.EnterpriseName,
                    ContactAddress = _profile.ContactAddress,
                    ContactEmail = _profile.ContactEmail,
                    InvoiceAddress = _profile.InvoiceAddress,
                    InvoiceEmail = _profile.InvoiceEmail,
                };
                // Uses the same industry mapping as the selected account, applied to each
                // profile's own converted industry type.
                _enterpriseAccountInfoModel.EnterpriseIndustry = _profile.IndustryTypeConvertedEnum switch {
                    IndustryType.HEALTHCARE or IndustryType.EDUCATION => EnterpriseIndustry.YT_GD,
                    _ => EnterpriseIndustry.TC_BH
                };
                //
                if (_profile.ServicePlan == null || _profile.ServicePlan.Id <= 0) {
                    // This switch handles profiles with no plan or a plan Id <= 0. Each profile
                    // that is added is marked PlanNotAvailable.
                    switch (_profileRoleConverted) {
                        case ProfileRoleType.UNKNOWN:
                            _enterpriseAccountInfoModel.PlanNotAvailable = true;
                            // An unknown role without a plan throws, ending the loop. The catch
                            // returns false, and any accounts already added stay in the shared
                            // lists.
                            throw new ArgumentException("INVALID USER ROLE");
                        case ProfileRoleType.OWNER:
                            _enterpriseAccountInfoModel.UserRole = UserRole.ENTERPRISE;
                            _enterpriseAccountInfoModel.EnterpriseUserType = EnterpriseUserType.OWNER;
                            _enterpriseAccountInfoModel.PlanNotAvailable = true;
                            //
                            Logger.Warn($"{_enterpriseAccountInfoModel.CompanyName}/{_enterpriseAccountInfoModel.EnterpriseIndustry} NOT FOUND SERVICE PLAN");
                            //
                            SharedAuthDataModel?.EnterpriseAccounts.Add(_enterpriseAccountInfoModel);
                            break;
                        // An enterprise USER without a plan is not added to either list.
                        case ProfileRoleType.USER:
                            Logger.Debug($"SKIP USER ENT {_enterpriseAccountInfoModel.CompanyName}");
                            break;
                        default:
                            // A profile with EnterpriseId 0 or no enterprise name counts as
                            // personal; anything else is listed as an enterprise USER.
                            if (_profile.EnterpriseId == 0 || string.IsNullOrEmpty(_profile.EnterpriseName)) {
                                _enterpriseAccountInfoModel.UserRole = UserRole.PERSONAL;
                                Logger.Warn($"{_enterpriseAccountInfoModel.PersonalName} NOT FOUND SERVICE PLAN");
                                _enterpriseAccountInfoModel.PlanNotAvailable = true;
                                SharedAuthDataModel?.PersonalAccounts.Add(_enterpriseAccountInfoModel);
                            } else {
                                _enterpriseAccountInfoModel.UserRole = UserRole.ENTERPRISE;
                                _enterpriseAccountInfoModel.EnterpriseUserType = EnterpriseUserType.USER;
                                _enterpriseAccountInfoModel.PlanNotAvailable = true;
                                Logger.Warn($"{_enterpriseAccountInfoModel.CompanyName} NOT FOUND SERVICE PLAN");
                                SharedAuthDataModel?.EnterpriseAccounts.Add(_enterpriseAccountInfoModel);
                            }
                            break;
                    }
                } else {
                    // A plan whose Type is empty adds nothing for this profile, so it appears in
                    // neither list.
                    var _convertedPackage = _profile.ServicePlan.Type;
                    //
                    if (!string.IsNullOrEmpty(_convertedPackage)) {
                        // Unlike the selected-account path, Type is converted without upper-casing
                        // first.
                        var _packageEnumConverted = GPAHelper.ToEnum(_convertedPackage, GPAPlanBillingV2Enum.PlanPackageDisplay.UNKNOWN, true);
                        //
                        switch (_profileRoleConverted) {
                            // OWNER and USER profiles use the same package-to-level table. Any
                            // value not listed, including PAYG, gives ENTERPRISE_PAY_AS_YOU_SIGN.
                            case ProfileRoleType.OWNER:
                                _enterpriseAccountInfoModel.UserRole = UserRole.ENTERPRISE;
                                _enterpriseAccountInfoModel.EnterpriseUserType = EnterpriseUserType.OWNER;
                                switch (_packageEnumConverted) {
                                    case GPAPlanBillingV2Enum.PlanPackageDisplay.UNKNOWN:
                                        _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.UNKNOWN_ROLE;
                                        break;
                                    case GPAPlanBillingV2Enum.PlanPackageDisplay.BASIC:
                                        _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_SMALL;
                                        break;
                                    case GPAPlanBillingV2Enum.PlanPackageDisplay.PROFESSIONAL:
                                        _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_LARGE;
                                        break;
                                    case GPAPlanBillingV2Enum.PlanPackageDisplay.STANDARD:
                                        _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_MEDIUM;
                                        break;
                                    case GPAPlanBillingV2Enum.PlanPackageDisplay.ENTERPRISE:
                                        _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                                        break;
                                    default:
                                        _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                                        break;
                                }
                                SharedAuthDataModel?.EnterpriseAccounts.Add(_enterpriseAccountInfoModel);
                                break;
                            case ProfileRoleType.USER:
                                _enterpriseAccountInfoModel.UserRole = UserRole.ENTERPRISE;
                                _enterpriseAccountInfoModel.EnterpriseUserType = EnterpriseUserType.USER;
                                switch (_packageEnumConverted) {
                                    case GPAPlanBillingV2Enum.PlanPackageDisplay.UNKNOWN:
                                        _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.UNKNOWN_ROLE;
                                        break;
                                    case GPAPlanBillingV2Enum.PlanPackageDisplay.BASIC:
                                        _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_SMALL;
                                        break;
                                    case GPAPlanBillingV2Enum.PlanPackageDisplay.PROFESSIONAL:
                                        _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_LARGE;
                                        break;
                                    case GPAPlanBillingV2Enum.PlanPackageDisplay.STANDARD:
                                        _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_MEDIUM;
                                        break;
                                    case GPAPlanBillingV2Enum.PlanPackageDisplay.ENTERPRISE:
                                        _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                                        break;
                                    default:
                                        _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                                        break;
                                }
                                SharedAuthDataModel?.EnterpriseAccounts.Add(_enterpriseAccountInfoModel);
                                break;
                            // Roles other than OWNER and USER are split into personal or
                            // enterprise by EnterpriseId and name, the same test used for profiles
                            // without a plan.
                            default:
                                if (_profile.EnterpriseId == 0 || string.IsNullOrEmpty(_profile.EnterpriseName)) {
                                    _enterpriseAccountInfoModel.UserRole = UserRole.PERSONAL;
                                    // The personal table has no UNKNOWN case. UNKNOWN, STANDARD
                                    // and ENTERPRISE packages all fall to
                                    // PERSONAL_PAY_AS_YOU_SIGN.
                                    switch (_packageEnumConverted) {
                                        case GPAPlanBillingV2Enum.PlanPackageDisplay.BASIC:
                                            _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.PERSONAL_BASIC;
                                            break;
                                        case GPAPlanBillingV2Enum.PlanPackageDisplay.PROFESSIONAL:
                                            _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.PERSONAL_PROFESSIONAL;
                                            break;
                                        default:
                                            _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.PERSONAL_PAY_AS_YOU_SIGN;
                                            break;
                                    }
                                    SharedAuthDataModel?.PersonalAccounts.Add(_enterpriseAccountInfoModel);
                                } else {
                                    _enterpriseAccountInfoModel.UserRole = UserRole.ENTERPRISE;
                                    _enterpriseAccountInfoModel.EnterpriseUserType = EnterpriseUserType.USER;
                                    // An enterprise profile with a non-owner role uses the USER
                                    // table.
                                    switch (_packageEnumConverted) {
                                        case GPAPlanBillingV2Enum.PlanPackageDisplay.UNKNOWN:
                                            _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.UNKNOWN_ROLE;
                                            break;
                                        case GPAPlanBillingV2Enum.PlanPackageDisplay.BASIC:
                                            _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_SMALL;
                                            break;
                                        case GPAPlanBillingV2Enum.PlanPackageDisplay.PROFESSIONAL:
                                            _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_LARGE;
                                            break;
                                        case GPAPlanBillingV2Enum.PlanPackageDisplay.STANDARD:
                                            _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_MEDIUM;
                                            break;
                                        case GPAPlanBillingV2Enum.PlanPackageDisplay.ENTERPRISE:
                                            _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_EXTRA_LARGE;
                                            break;
                                        default:
                                            _enterpriseAccountInfoModel.UserRoleLevel = UserRoleLevel.ENTERPRISE_PAY_AS_YOU_SIGN;
                                            break;
                                    }
                                    SharedAuthDataModel?.EnterpriseAccounts.Add(_enterpriseAccountInfoModel);
                                }
                                break;
                        }
                    }
                }
            }
            //
            _SelectedAccountInfo.PlanBillingSharedDataV2Model.EnterpriseIndustry = _SelectedAccountInfo.EnterpriseIndustry;
            // On this path the selected account is always marked as having no available plan. The
            // method ends with false even after the shared lists are filled, so callers read the
            // outcome from the shared models.
            _SelectedAccountInfo.PlanNotAvailable = true;
            //
            if (skipShowBuyNewPlan) {
                if (SharedDataModel != null) {
                    SharedDataModel.CurrentAccount = _SelectedAccountInfo;
                }
            } else {
                if (SharedDataModel != null) {
                    SharedDataModel.CacheAccount = _SelectedAccountInfo;
                }

                // The kicked flag is set only on the cached account, and only when the setting
                // profile is inactive.
                if (_workflowSettingProfileDataResp.General.IsActive == false) {
                    if (SharedDataModel?.CacheAccount != null) {
                        SharedDataModel.CacheAccount.UserEntepriseKicked = true;
                    }
                }
            }
            //
            var _profileListPersonalPackage = SharedAuthDataModel?.PersonalAccounts;
            //
            if (_profileListPersonalPackage != null) {
                // This method adds to the shared lists without clearing them first, so entries
                // that share an AccountId are collapsed here.
                _profileListPersonalPackage.RemoveDuplicatesBy(p => p.AccountId);
                //
                var _sortedListPersonalAccountHasPlan = _profileListPersonalPackage.OrderByDescending(p => p.PlanNotAvailable).ToList();
                //
                _profileListPersonalPackage.Clear();
                //
                foreach (var _item in _sortedListPersonalAccountHasPlan) {
                    _profileListPersonalPackage.Add(_item);
                }
            }
            //
            var _profileListEnterprisePackage = SharedAuthDataModel?.EnterpriseAccounts;
            //
            if (_profileListEnterprisePackage != null) {
                // Same de-duplication by AccountId as for the personal accounts, applied to the
                // enterprise list.
                _profileListEnterprisePackage.RemoveDuplicatesBy(p => p.AccountId);
                //
                var _sortedListEnterpriseAccountHasPlan = _profileListEnterprisePackage.OrderByDescending(p => p.PlanNotAvailable).ToList();
                //
                _profileListEnterprisePackage.Clear();
                //
                foreach (var _item in _sortedListEnterpriseAccountHasPlan) {
                    _profileListEnterprisePackage.Add(_item);
                }
            }
            //
            return false;
            #endregion load thong tin account profile
        } catch (Exception ex) {
            // Any exception is logged and reported with the profile-load hint and returns false.
            // This covers a null role string, the unknown-role throw and failed conversions.
            // Shared state already changed is not rolled back.
            Logger.Error(ex);
            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadAccProfileFailed"], BalloonIcon.Error);
            return false;
        }
    }
}
