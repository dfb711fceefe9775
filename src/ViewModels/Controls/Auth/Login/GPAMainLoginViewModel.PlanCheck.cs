/*
 * Decides after login whether the signed-in SaaS account may go on, based on its plan billing, and
 * sends it to the matching page. It loads the workflow setting profile and, when nobody is logged
 * in but a subscribed Device quota with a positive balance exists, logs in a device-based
 * Submitter account. For a Submitter it checks the subscription and plan expiry, stores device
 * usage counts in app settings and starts the buy-plan flow when the plan is missing or expired.
 * Otherwise it fetches the account's enterprises and either shows a choose-account dialog or logs
 * in the single buyer directly, then updates menus and settings and starts navigation without
 * awaiting it.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using ValleVia.API.Response.Normal.Workflow;
using ValleVia.Common.MessageBox;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Helpers.Auth;
using ValleVia.Helpers.Common;
using ValleVia.Helpers.Globals.MessageBox;
using ValleVia.Helpers.Globals.Request;
using ValleVia.Helpers.Globals.Storage;
using ValleVia.Models.Auth;
using ValleVia.Models.Setttings;
using ValleVia.ViewModels.Bases;
using log4net;
using Wpf.Ui.Common;
using GPAAPIWorkflowEndpoints = ValleVia.Constants.GPAAPIConstants.WorkflowEndpoints;

#pragma warning disable CS8601
#pragma warning disable CS8602
#pragma warning disable CS8604
#pragma warning disable CS8073
#pragma warning disable CA1822

namespace ValleVia.ViewModels.Controls.Auth.Login
{
    public partial class GPAMainLoginViewModel : GPABaseViewModel
    {
        /// <summary>
        /// Returns true only when a Submitter plan is subscribed and unexpired, or when a buyer
        /// account ends up logged in. It returns false on a null setting profile, null enterprises,
        /// an empty or unmade selection, or when no buyer branch applies. isShowLoading turns on
        /// the loading indicator and the no-plan notifications. skipShowBuyNewPlan is a value
        /// parameter, so setting it inside changes only this call's copy.
        /// </summary>
        private async Task<bool> IsSaaSAllowPlanBillingAction(bool isShowLoading = false, bool skipShowBuyNewPlan = false)
        {
            // ignoreLoading takes the inverse of isShowLoading. The two SSO flags ask for the
            // cloud SSO setup to be validated while keeping the user on the current window if that
            // fails.
            var settingProfile = await workflowHelper.GetWorkflowSettingProfile(ignoreLoading: !isShowLoading, isShowValidateCloudSsoSetup: true, isStayAtCurrentWindowWhenCloudValidateSsoSetupFailure: true);
            // Without a setting profile nothing further can be checked, so the method reports not
            // allowed.
            if (settingProfile == null) return false;
            // This can be null when the profile has no Submitter detail, which is why the later
            // reads of it are guarded by null checks.
            var submitProfile = settingProfile.Data.Profile.Details.FirstOrDefault(i => i.Type == GPAAPIWorkflowEndpoints.ProfileRoleType.Submitter.ToString());
            GPAAccountInfoModel currentAccount = null;
            // Any exception from GetCurrentAccount is swallowed, leaving currentAccount null so
            // the device-account path below can take over.
            try
            {
                currentAccount = AccountHelper.Instance.GetCurrentAccount();
            }
            catch { }

            //Check if plan is for Device type
            var isProfileDataHaveDevice = submitProfile != null &&
                                          submitProfile.SubQuotaAllows.Any(i => i.Type == GPAAPIWorkflowEndpoints.PlanBillingCycleType.Device.ToString() && i.Subscribed);
            // The device path runs only when there is no current account and a subscribed Device
            // quota exists on the Submitter detail.
            if (currentAccount == null && isProfileDataHaveDevice)
            {
                var submitQuotaDevice = submitProfile.SubQuotaAllows.FirstOrDefault(i =>
                    i.Type == GPAAPIWorkflowEndpoints.PlanBillingCycleType.Device.ToString() && i.Subscribed);
                // A zero or negative balance creates no account, so currentAccount stays null and
                // control skips the Submitter block and goes to the buyer lookup.
                var submitHasRemainingForDevice = submitQuotaDevice.Balance > 0;
                if (submitHasRemainingForDevice)
                {
                    // This builds a Submitter account named after this computer, with member id 0,
                    // an empty email and the sit industry. Because ActiveType is Submitter, the
                    // block below runs for it.
                    currentAccount = new GPAAccountInfoModel()
                    {
                        ActiveType = GPAAPIWorkflowEndpoints.ProfileRoleType.Submitter.ToString(),
                        AuthType = GPAAPIWorkflowEndpoints.ProfileRoleType.Submitter.ToString(),
                        Username = new GPACommonHelper().GetComputerName(),
                        EnterpriseMemberID = 0,
                        EnterpriseUsageCode = "",
                        Email = "",
                        Industry = GPAAPIWorkflowEndpoints.IndustryType.sit.ToString(),
                    };
                    //Assign current login to device account
                    AccountHelper.Instance.SetLoggedInAccount(currentAccount);
                }
            }

            //Current is Submitter
            if (currentAccount != null && currentAccount.ActiveType == GPAAPIWorkflowEndpoints.ProfileRoleType.Submitter.ToString())
            {
                // Because this local is set to true here, each skipShowBuyNewPlan == false test
                // below is false. The buy-plan flow therefore opens only when the industry is not
                // other.
                skipShowBuyNewPlan = true; //Skip visible buy new plan dialog!

                //Get IndustryType
                var recentIndustry = currentAccount == null
                                   ? GPAAPIWorkflowEndpoints.IndustryType.sit
                                   : EnumHelper.ToEnumFromString<GPAAPIWorkflowEndpoints.IndustryType>(currentAccount?.Industry,
                                   GPAAPIWorkflowEndpoints.IndustryType.sit);

                //Check if plan pkg allow submit?
                var isAllowToSchedule = submitProfile != null && submitProfile.SubQuotaAllows.Exists(i => i.Type == GPAAPIWorkflowEndpoints.PlanBillingCycleType.Device.ToString() && i.Subscribed);

                //Get package & check has device plan expired?
                var submitterIndsProfile = await workflowHelper.GetWorkflowIndsProfileData(recentIndustry, GPAAPIWorkflowEndpoints.ProfileRoleType.Submitter);
                // A null expiry date counts as not expired here, but the else-if below still
                // treats a null date as a reason to buy a plan.
                var isExpiredForSubmit = submitterIndsProfile.Data.PlanExpiredDate == null ? false : (bool)submitterIndsProfile.Data.PlanExpiredDate?.IsExpired;
                // This helper is used only for its logger in the branches below.
                var request = new GPARequestGlobalHelper();

                //Get the submitter device qty & balance
                var submitProfileDevice = submitProfile?.SubQuotaAllows.FirstOrDefault(i => i.Type == GPAAPIConstants.WorkflowEndpoints.PlanBillingCycleType.Device.ToString() && i.Subscribed);

                // True when the Submitter detail has no subscribed Device quota. The ActiveType
                // test repeats the enclosing condition.
                var bStep1 = !isAllowToSchedule && currentAccount?.ActiveType == GPAAPIWorkflowEndpoints.ProfileRoleType.Submitter.ToString();
                if (bStep1)
                {
                    // The empty message writes a blank separator before the diagnostic lines. The
                    // account email is read from protected data rather than from currentAccount.
                    request.logger.Info($@"");
                    request.logger.Info($@"No subscribed plan for submit from main login");
                    request.logger.Info($@"isAllowToSchedule         : {isAllowToSchedule}");
                    request.logger.Info($@"Current login account     : {security.ProtectedData.Get((int)GPASecurisDataEnum.CurrentEmail)}");
                    request.logger.Info($@"Selected industry         : {recentIndustry}");

                    // The notification appears only on a call that also shows loading; otherwise
                    // the buy-plan flow starts silently.
                    if (isShowLoading)
                        MessageBoxes.Instance.ShowNotification(GPAMessageBoxLevelType.Default, GPAMessageBoxIconType.Default,
                            TranslationSource.Instance["MsgNoSubscribedPlan"]);

                    //Use exist device qty & count balance from current account
                    var usedDevice = 0;
                    var remainingBalance = 0;
                    var totalBalance = 0;
                    // submitProfileDevice uses the same filter as isAllowToSchedule, so in this
                    // branch it is null and used, remaining and total all stay 0.
                    if (submitProfileDevice != null)
                    {
                        usedDevice = submitProfileDevice != null ? (int)submitProfileDevice.UsageDevice : 0;
                        remainingBalance = (int)submitProfileDevice.UsageDevice + (int)submitProfileDevice.Balance;
                        totalBalance = (int)submitProfileDevice.Balance + (int)submitProfileDevice.Balance;
                    }
                    // With skipShowBuyNewPlan already true, this reduces to the industry not being
                    // other.
                    if (GPAAPIWorkflowEndpoints.IndustryType.other != recentIndustry || skipShowBuyNewPlan == false)
                    {
                        // The device counts are written to the app setting before BuyNewPlanAction
                        // starts.
                        GPASettingHelper.Instance.SetAppSetting(new GPAModal()
                        {
                            UsedDevices = usedDevice,
                            UsedRemaining = remainingBalance,
                            UsedTotal = totalBalance
                        });
                        // The buy-plan action is started without awaiting it. This branch does not
                        // return, so control continues into the buyer lookup.
                        _ = BuyNewPlanAction(false, true);
                    }
                }
                else if (submitterIndsProfile.Data.PlanExpiredDate == null || isExpiredForSubmit)
                {
                    // Reached when a Device quota is subscribed but the plan date is missing or
                    // expired. A subscribed, unexpired plan takes the else below and returns true
                    // without any buyer lookup.
                    request.logger.Info($@"");
                    request.logger.Info($@"Expired plan for submit from main login");
                    request.logger.Info($@"PlanExpiredDate           : {submitterIndsProfile.Data.PlanExpiredDate}");
                    request.logger.Info($@"isExpiredForDevice        : {isExpiredForSubmit}");
                    request.logger.Info($@"Current login account     : {security.ProtectedData.Get((int)GPASecurisDataEnum.CurrentEmail)}");
                    request.logger.Info($@"Selected industry         : {recentIndustry}");

                    if (isShowLoading)
                        MessageBoxes.Instance.ShowNotification(GPAMessageBoxLevelType.Default, GPAMessageBoxIconType.Default,
                            TranslationSource.Instance["MsgNoSubscribedPlan"]);

                    //Use exist device qty & count balance from current account
                    var usedDevice = submitProfileDevice != null ? (int)submitProfileDevice.UsageDevice : 0;
                    // Worked trace: with UsageDevice 3 and Balance 2 this stores used 3, remaining
                    // 2, and total (3 + 2) - 2 = 3.
                    var remainingBalance = submitProfileDevice != null ? (int)submitProfileDevice.Balance : 0;
                    var totalBalance = submitProfileDevice != null ?
                        ((int)submitProfileDevice.UsageDevice + (int)submitProfileDevice.Balance) - ((int)submitProfileDevice.Balance) : 0;
                    // As above, this is true whenever the industry is not other.
                    if (GPAAPIWorkflowEndpoints.IndustryType.other != recentIndustry || skipShowBuyNewPlan == false)
                    {
                        GPASettingHelper.Instance.SetAppSetting(new GPAModal()
                        {
                            UsedDevices = usedDevice,
                            UsedRemaining = remainingBalance,
                            UsedTotal = totalBalance
                        });
                        // Started without awaiting, like the first branch, and control then falls
                        // through to the buyer lookup.
                        _ = BuyNewPlanAction(false, true);
                    }
                }
                else return true; //Do nothing, plan submit type is okay
            }

            //Buyer
            await workflowHelper.SessionPostAsync();
            // The session is posted first and the enterprises are fetched after it. A null result
            // shows the ErrCnf warning and reports not allowed.
            var accountEnterprises = await workflowHelper.GetAccountEnterprises();
            if (accountEnterprises == null)
            {
                MessageBoxes.Instance.Show(MessageBoxImage.Warning, TranslationSource.Instance["ErrCnf"]);
                return false;
            }
            // Buyer entries feed the choose-account dialog. Submitter entries collect enterprises
            // whose Submitter profile is unsubscribed.
            var buyerProfileList = new ObservableCollection<GPAAccountInfoModel>();
            var submitProfileList = new ObservableCollection<GPAAccountInfoModel>();

            //Check is the account who have buyer profile
            foreach (var data in accountEnterprises.Data)
            {
                // Only enterprises with a subscribed Buyer profile add entries; all other
                // enterprises are ignored.
                if (data.Profiles.Exists(i => i.Type == GPAAPIWorkflowEndpoints.ProfileRoleType.Buyer.ToString() && i.Subscribed))
                {
                    //Access this account
                    var buyerProfile = data.Profiles.FirstOrDefault(i => i.Type == GPAAPIWorkflowEndpoints.ProfileRoleType.Buyer.ToString() && i.Subscribed);
                    // This is the first subscribed profile that is not Buyer, and it supplies the
                    // subscription date, expiry and package. When none exists, those three fields
                    // stay null.
                    var buyerPlanProfile = data.Profiles.FirstOrDefault(i => i.Type != GPAAPIWorkflowEndpoints.ProfileRoleType.Buyer.ToString() && i.Subscribed);
                    // This is the first subscribed profile whose type is not Submitter. Its
                    // SubscriptionDate is copied into the Submitter entry below.
                    var submitterPlanProfile = data.Profiles.FirstOrDefault(i => i.Type != GPAAPIWorkflowEndpoints.ProfileRoleType.Submitter.ToString() && i.Subscribed);
                    // The first member whose auth type is Buyer supplies the email, SSO, trial,
                    // start page and member id fields.
                    var userInfo = data.Members.FirstOrDefault(i => i.AuthType == GPAAPIWorkflowEndpoints.ProfileRoleType.Buyer.ToString());

                    //Prepare list for 'Choose Account' window
                    buyerProfileList.Add(new GPAAccountInfoModel()
                    {
                        DefaultPageType = userInfo.PreferredStartPage,
                        ActiveType = GPAAPIWorkflowEndpoints.ProfileRoleType.Buyer.ToString(),
                        AllowType = data.Profiles,
                        AuthType = userInfo.AuthType,
                        Email = userInfo.Email,
                        ExpiredTime = DateTime.UtcNow,
                        ExtendedType = data.ExtendedType,
                        Industry = buyerProfile.Industry,
                        IsSso = userInfo.IsSso,
                        IsTrial = userInfo.IsTrial,
                        LicenseMountedAt = userInfo.LicenseMountedAt,
                        Organization = data.Name,
                        EnterpriseMemberID = userInfo.EnterpriseMemberID,
                        EnterpriseUsageCode = data.UsageCode,
                        SubscriptionDate = buyerPlanProfile == null ? null : buyerPlanProfile.SubscriptionDate,
                        ExpiryDate = buyerPlanProfile == null ? null : buyerPlanProfile.ExpiryDate,
                        SubscriptionPackage = buyerPlanProfile == null ? null : buyerPlanProfile.Package,
                    });

                    //Check if submitter profile "subscribed = false" to set expired plan
                    if (!data.Profiles.FirstOrDefault(i => i.Type == GPAAPIWorkflowEndpoints.ProfileRoleType.Submitter.ToString()).Subscribed)
                    {
                        // The expiry is set to the current UTC time and the package to "Not
                        // purchased", so this entry shows the Submitter plan as ended. Its
                        // industry is fixed to sit.
                        submitProfileList.Add(new GPAAccountInfoModel()
                        {
                            DefaultPageType = "",
                            ActiveType = GPAAPIWorkflowEndpoints.ProfileRoleType.Submitter.ToString(),
                            AllowType = data.Profiles,
                            AuthType = userInfo.AuthType,
                            Email = userInfo.Email,
                            ExpiredTime = DateTime.UtcNow,
                            ExtendedType = data.ExtendedType,
                            Industry = GPAAPIWorkflowEndpoints.IndustryType.sit.ToString(),
                            SubscriptionDate = submitterPlanProfile == null ? null : submitterPlanProfile.SubscriptionDate,
                            ExpiryDate = DateTime.UtcNow,
                            SubscriptionPackage = "Not purchased",
                        });
                    }
                }
            }

            //Account have 2 or more buyer plans
            if (buyerProfileList.Count >= 2)
            {
                // Two or more buyer enterprises open a fixed-size, non-resizable dialog whose
                // content is the choose-account view model built from a list copy of the buyers.
                Wpf.Ui.Controls.FluentWindow fluentWindow = new()
                {
                    Width = 370,
                    Height = 440,
                    ResizeMode = ResizeMode.NoResize,
                    Title = TranslationSource.Instance["AUC032"],
                    Content = new GPAMainChooseAccountViewModel(buyerProfileList.ToList(), TranslationSource.Instance["AUC032"])
                };
                fluentWindow.ApplyDarkMode();
                // ShowDialog blocks until the window closes. The choice is then read from the
                // GPAAccountSelecterModel singleton rather than from the window.
                fluentWindow.ShowDialog();
                var info = GPAAccountSelecterModel.Instance;
                LogService().Logger.Info($"Login Selection size: {info.ListAccount.Count}");
                LogService().Logger.Info($"Login Selection name: {info.Name}");
                LogService().Logger.Info($"Login Selection type: {info.Type}");
                // The prompt index is reset to -1 whether or not an account was chosen.
                resultPromptProfileTypeIndex = -1;
                // An empty account list returns false here. A negative SelectIndex, meaning no
                // choice was made, returns false after the block.
                if (info.ListAccount.Count == 0) return false;
                if (info.SelectIndex >= 0)
                {
                    var selected = info.ListAccount[info.SelectIndex];
                    // The chosen entry is copied into a new account model, with PreferredStartPage
                    // mapped to DefaultPageType.
                    GPAAccountInfoModel buyerAccountInfo = new()
                    {
                        Industry = selected.Industry,
                        ActiveType = selected.ActiveType,
                        AllowType = selected.AllowType,
                        AuthType = selected.AuthType,
                        DefaultPageType = selected.PreferredStartPage,
                        EnterpriseMemberID = selected.EnterpriseMemberID,
                        EnterpriseUsageCode = selected.EnterpriseUsageCode,
                        Email = selected.Email,
                        ExpiredTime = selected.ExpiredTime,
                        ExtendedType = selected.ExtendedType,
                        IsSso = selected.IsSso,
                        IsTrial = selected.IsTrial,
                        Organization = selected.Organization,
                        LicenseMountedAt = selected.LicenseMountedAt,
                        UserInfoId = selected.UserInfoId,
                        Username = selected.Username,
                        SubscriptionDate = selected.SubscriptionDate,
                        SubscriptionPackage = selected.SubscriptionPackage,
                        ExpiryDate = selected.ExpiryDate,
                    };
                    // The chosen buyer becomes the logged-in account before the menus and settings
                    // are changed.
                    AccountHelper.Instance.SetLoggedInAccount(buyerAccountInfo);
                    // When the hamburger view exists, it closes the login panel, opens the account
                    // panel and hides the submit, sync, dashboard and job menus.
                    if (HamburgerApp != null)
                    {
                        HamburgerApp.IsGPAMainLoginOpen = false;
                        HamburgerApp.IsGPAAccountOpen = true;
                        HamburgerApp.IsSubmitMenuVisible = false;
                        HamburgerApp.IsSyncMenuVisible = false;
                        HamburgerApp.IsDashboardVisible = false;
                        HamburgerApp.IsJobMenuVisible = false;
                    }
                    // BuyerAppIndustrySetupFirst is cleared and the user setting saved back, so
                    // the change lasts beyond this call.
                    var objSetting = GPASettingHelper.Instance.GetUserSetting();
                    objSetting.BuyerAppIndustrySetupFirst = false;
                    GPASettingHelper.Instance.SetUserSetting(objSetting);
                    // An Enterprise start page opens the buyer dashboard, and any other value
                    // opens the plan quota view. Neither task is awaited.
                    switch (selected.PreferredStartPage)
                    {
                        case nameof(GPAAPIWorkflowEndpoints.DashboardTarget.Enterprise):
                            _ = ShowDashboardPageForBuyer(selected.PreferredStartPage, selected.Industry);
                            break;
                        default:
                            _ = GetPlanQuotaEcosystemForBuyerView(selected.Industry);
                            break;
                    }
                    // The chosen industry is recorded as the last login before the method reports
                    // success.
                    UserPreferenceHelper.Instance.SetLastLogin(selected.Industry);
                    return true;
                }
                return false;
            }

            //Account only have buyer plan
            if (buyerProfileList.Count == 1)
            {
                //If cloud (SaaS) account & plan > 1 => select profile
                var submitterPlanStatus = false;
                // Only the first enterprise in the response is checked. If it has no subscribed
                // Submitter profile, the buyer entry is added to submitProfileList.
                if (!accountEnterprises.Data[0].Profiles.Exists(i => i.Type == GPAAPIWorkflowEndpoints.ProfileRoleType.Submitter.ToString() && i.Subscribed))
                {
                    submitterPlanStatus = true;
                    submitProfileList.Add(buyerProfileList[0]);
                }
                // The count is 1 only when the loop added no unsubscribed-Submitter entries. If
                // one was added, the count becomes 2 and the else-if below logs the buyer in
                // directly without a dialog.
                if (submitterPlanStatus == true && submitProfileList.Count == 1)
                {
                    Wpf.Ui.Controls.FluentWindow fluentWindow = new()
                    {
                        Width = 370,
                        Height = 440,
                        ResizeMode = ResizeMode.NoResize,
                        Title = TranslationSource.Instance["AUC032"],
                        Content = new GPAMainChooseAccountViewModel(submitProfileList.Where(i => i.Subscribed == true).ToList(), TranslationSource.Instance["AUC032"])
                    };
                    fluentWindow.ApplyDarkMode();
                    fluentWindow.ShowDialog();
                    var info = GPAAccountSelecterModel.Instance;
                    LogService().Logger.Info($"Login Selection size: {info.ListAccount.Count}");
                    LogService().Logger.Info($"Login Selection name: {info.Name}");
                    LogService().Logger.Info($"Login Selection type: {info.Type}");
                    resultPromptProfileTypeIndex = -1;
                    // As in the multi-buyer case, an empty list or a negative SelectIndex ends
                    // with false.
                    if (info.ListAccount.Count == 0) return false;
                    if (info.SelectIndex >= 0)
                    {
                        var selected = info.ListAccount[info.SelectIndex];
                        GPAAccountInfoModel subMitAccountInfo = new()
                        {
                            Industry = selected.Industry,
                            ActiveType = selected.ActiveType,
                            AllowType = selected.AllowType,
                            AuthType = selected.AuthType,
                            DefaultPageType = selected.PreferredStartPage,
                            EnterpriseMemberID = selected.EnterpriseMemberID,
                            EnterpriseUsageCode = selected.EnterpriseUsageCode,
                            Email = selected.Email,
                            ExpiredTime = selected.ExpiredTime,
                            ExtendedType = selected.ExtendedType,
                            IsSso = selected.IsSso,
                            IsTrial = selected.IsTrial,
                            Organization = selected.Organization,
                            LicenseMountedAt = selected.LicenseMountedAt,
                            UserInfoId = selected.UserInfoId,
                            Username = selected.Username,
                            ExpiryDate = selected.ExpiryDate,
                            SubscriptionDate = selected.SubscriptionDate,
                            SubscriptionPackage = selected.SubscriptionPackage,
                        };
                        AccountHelper.Instance.SetLoggedInAccount(subMitAccountInfo);
                        // This changes only the local copy of the parameter, and nothing after
                        // this point reads it.
                        skipShowBuyNewPlan = true; //Skip visible buy new plan dialog!
                        if (HamburgerApp != null)
                        {
                            HamburgerApp.IsGPAMainLoginOpen = false;
                            HamburgerApp.IsGPAAccountOpen = true;
                            HamburgerApp.IsSubmitMenuVisible = false;
                            HamburgerApp.IsSyncMenuVisible = false;
                            HamburgerApp.IsDashboardVisible = false;
                            HamburgerApp.IsJobMenuVisible = false;
                        }
                        var objSetting = GPASettingHelper.Instance.GetUserSetting();
                        objSetting.BuyerAppIndustrySetupFirst = false;
                        GPASettingHelper.Instance.SetUserSetting(objSetting);
                        switch (selected.PreferredStartPage)
                        {
                            case nameof(GPAAPIWorkflowEndpoints.DashboardTarget.Enterprise):
                                _ = ShowDashboardPageForBuyer(selected.PreferredStartPage, selected.Industry);
                                break;
                            default:
                                _ = GetPlanQuotaEcosystemForBuyerView(selected.Industry);
                                break;
                        }
                        UserPreferenceHelper.Instance.SetLastLogin(selected.Industry);
                        return true;
                    }
                    return false;
                }
                else if (submitterPlanStatus == true)
                {
                    skipShowBuyNewPlan = true; //Skip visible buy new plan dialog!
                    // The single buyer entry is logged in as built in the loop, without a
                    // selection dialog.
                    AccountHelper.Instance.SetLoggedInAccount(buyerProfileList[0]);
                    if (HamburgerApp != null)
                    {
                        HamburgerApp.IsGPAMainLoginOpen = false;
                        HamburgerApp.IsGPAAccountOpen = true;
                        HamburgerApp.IsSubmitMenuVisible = false;
                        HamburgerApp.IsSyncMenuVisible = false;
                        HamburgerApp.IsDashboardVisible = false;
                        HamburgerApp.IsJobMenuVisible = false;
                    }
                    var objSetting = GPASettingHelper.Instance.GetUserSetting();
                    objSetting.BuyerAppIndustrySetupFirst = false;
                    GPASettingHelper.Instance.SetUserSetting(objSetting);
                    // The start page comes from the buyer entry's DefaultPageType. The industry is
                    // taken from the first profile of the first enterprise.
                    switch (buyerProfileList[0].DefaultPageType)
                    {
                        case nameof(GPAAPIWorkflowEndpoints.DashboardTarget.Enterprise):
                            _ = ShowDashboardPageForBuyer(buyerProfileList[0].DefaultPageType, accountEnterprises.Data[0].Profiles[0].Industry);
                            break;
                        default:
                            _ = GetPlanQuotaEcosystemForBuyerView(accountEnterprises.Data[0].Profiles[0].Industry);
                            break;
                    }
                    UserPreferenceHelper.Instance.SetLastLogin(accountEnterprises.Data[0].Profiles[0].Industry);
                    return true;
                }
            }
            // Reached when no enterprise has a subscribed Buyer profile, or when the single
            // buyer's first enterprise already has a subscribed Submitter profile.
            return false;
        }
    }
}
