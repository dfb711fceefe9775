/*
 * Shared steps for buying a plan and for the notification feed, built on the Workflow and
 * TrustedBillings API calls. Preparing payment fills sharedData with usable banks and preselects
 * the first one. Creating a bill then reads the selected plan and bank from the same sharedData,
 * resolves or creates the billing customer, posts the bill and writes back its id, QR image and
 * payment reference. The accepted create request is cached by key, and the bill remark is built
 * here from plan, role and action. Failures show a system tray hint, except those caused by an
 * expired refresh token.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Newtonsoft.Json;
using ValleVia.API;
using ValleVia.API.Object.Normal.TrustedBillings;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Object.TrustedBillings.Normal;
using ValleVia.API.Response.Normal.TrustedBillings;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Interfaces;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Generals;
using ValleVia.Services;

namespace ValleVia.Helpers
{
    /// <summary>
    /// The plan, bill and invitation steps that several screens share.
    /// </summary>
    public static partial class GPAHelper
    {
        /// <summary>
        /// The logger is named after GPAHelper without its namespace. As a static member of the
        /// partial class, it is visible to every part of GPAHelper.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAHelper)));

        /// <summary>
        /// Adds each pending enterprise invitation to the notifications, once per invitation.
        /// </summary>
        public static async Task CheckAndPushEnterpriseToNotifications()
        {
            // Nothing is added when the call fails or returns null.
            var resp = await GPAAPIManagement.Workflow.Instance.GetEnterpriseInvitationPendingList();
            if (resp?.IsSuccess != true)
                return;

            // Every invitation added in one run gets this single server time, read once before the
            // loop.
            var serverTime = await GetServerTimeAndParseGMT7(GPAHelperEnum.DateTimePattern.DateMonthYearFull, GPAHelperEnum.DateTimeDelimiter.Slash);
            foreach (var invitation in resp.EnterpriseInvitationData)
            {
                // An invitation already listed under the same InvitationId is skipped, so repeated
                // calls add no duplicates. Notifications whose Data has another type never match.
                if (GPANotificationsService.Instance.Notifications.Any(n => n.Data is GPAWorkflowGetEnterpriseInvitationDataObj known && known.InvitationId == invitation.InvitationId))
                    continue;
                GPANotificationsService.Instance.Add(new GPANotificationModel()
                {
                    TitleKey = "NotificationsEnterpriseInviteTitle",
                    SubTitleKey = "NotificationsEnterpriseInviteSubTitle",
                    DateTime = serverTime,
                    Data = invitation,
                    IsNew = true,
                    Type = GPASettingsEnum.NotifiationsType.INVITATION,
                });
            }
        }

        /// <summary>
        /// Fills the payment methods and the agent's active bank accounts, each first one chosen.
        /// False, with a hint, when no bank account can be offered.
        /// </summary>
        public static async Task<bool> PlanPricingPreparePayMethodAndBanks(GPAPlanBillingSharedDataV2Model sharedData, bool isShowLoading = false)
        {
            try
            {
                if (isShowLoading)
                    await ShowLoadingAsync();

                // Accounts come from the server, while the display details come from the language
                // helper's BankInformations, matched by bank code.
                var bankAccountsResp = await GPAAPIManagement.TrustedBillings.Instance.GetBankAccountsAysnc();
                // The list is rebuilt on every call, so banks from an earlier call do not linger.
                sharedData.BankInfos = new();
                // A null response or null Data gives an empty loop and falls through to the
                // no-bank case below.
                foreach (GPATrustedBillingsBankDataObj bank in bankAccountsResp?.Data ?? [])
                {
                    // Accounts without a bank name are skipped, and so are accounts whose Enabled
                    // is false.
                    if (string.IsNullOrEmpty(bank.BankName) || bank.Enabled == false)
                        continue;
                    // An account that has a state is kept only when its upper-cased state equals
                    // the ACTIVE description. An empty state counts as acceptable.
                    if (!string.IsNullOrEmpty(bank.BankAccState) && !bank.BankAccState.ToUpper().Equals(Constants.GPAAPIConstants.TrustedBillingsEndpoints.BankAccState.ACTIVE.GetDescription()))
                        continue;

                    // Both sides are upper-cased, so bank name "vcb" matches code "VCB". A bank
                    // with no local entry is dropped.
                    var paymentInformations = GPALanguagesHelper.Instance.BankInformations?.FirstOrDefault(b => !string.IsNullOrEmpty(b.BankCode) && b.BankCode.ToUpper().Equals(bank.BankName.ToUpper()));
                    if (paymentInformations is null)
                        continue;
                    // The matched local entry receives this account's number, API bank name,
                    // holder and id before it is added.
                    paymentInformations.BankAccountNumber = bank.AccNumber;
                    paymentInformations.BankNameAPI = bank.BankName;
                    paymentInformations.BankBeneficiary = bank.AccHolder;
                    // BankPrefixVA holds a JSON array of strings, and only its first element is
                    // used: ["963"] gives "963". A null value deserializes to null and ends as an
                    // empty string. Malformed JSON throws and lands in the catch.
                    paymentInformations.BankAccountPrefixVAAPI = JsonConvert.DeserializeObject<List<string>>(bank.BankPrefixVA ?? string.Empty)?.FirstOrDefault() ?? string.Empty;
                    paymentInformations.BankAccountIdAPI = bank.Id;
                    sharedData.BankInfos.Add(paymentInformations);
                }

                // With no usable bank the method returns false. The hint is suppressed when the
                // refresh token has expired.
                if (sharedData.BankInfos.Count == 0)
                {
                    if (bankAccountsResp?.IsExpiredRefreshToken != true)
                        ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadBankInfoFailed"], BalloonIcon.Error);
                    return false;
                }

                // The bank list is non-empty here, so First cannot throw. The payment method, by
                // contrast, is null if the language helper offers none.
                sharedData.PaymentMethods = GPALanguagesHelper.Instance.PaymentMethods;
                sharedData.SelectedPaymentMethod = sharedData.PaymentMethods.FirstOrDefault();
                sharedData.SelectedBank = sharedData.BankInfos.First();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxLoadBankInfoFailed"], BalloonIcon.Error);
                return false;
            }
            finally
            {
                // Loading is closed only when this call opened it, including on the early false
                // return and after an exception.
                if (isShowLoading)
                    await CloseLoadingAsync();
            }
        }

        /// <summary>
        /// The current plan as the account's setting profile gives it: one item with the plan's
        /// price and billing id, in ItemProperties. Null when the profile cannot be read.
        /// </summary>
        public static async Task<GPATrustedBillingCurrentPlanDataResp?> GetCurrentTBFromSettingAccountProfileAsync(bool isShowLoading = true)
        {
            // The profile response is dereferenced directly. Only IsSuccess decides between null
            // and a plan.
            var profile = await GPAAPIManagement.Workflow.Instance.GetSettingProfileAsync(isShowLoading);
            if (!profile.IsSuccess)
                return null;

            // Only price and billing id are carried, and the list is stored as JSON text. A price
            // of 99000 with id "b1" gives a one-element JSON array holding both.
            List<GPATrustedBillingsItemDataObj> items = [new() { UnitPrice = profile.ServicePlan.Billing.Price, Id = profile.TBS.BillingId }];
            return new GPATrustedBillingCurrentPlanDataResp { Data = [new() { ItemProperties = JsonConvert.SerializeObject(items) }] };
        }

        /// <summary>
        /// Creates the bill of the selected plan for the account's customer and keeps the request
        /// under "TrustebBillingCreateBillReq" for the payment screen, which re-creates it when
        /// the QR expires. The QR, payment reference and bill id land on sharedData.
        /// </summary>
        public static async Task<bool> PlanPricingCreateBill(GPAPlanBillingSharedDataV2Model sharedData, GPAISelectionCacheService cacheService)
        {
            try
            {
                // Loading is shown unconditionally and closed in the finally on every exit.
                await ShowLoadingAsync();
                var account = sharedData.AuthSharedDataModel?.CurrentAccount;
                bool isEnterprise = account?.IsEnterpriseRole == true;
                // Without a billing customer no bill can be created, so the method stops with a
                // generic error hint.
                string? customerId = await PlanPricingCustomerIdAsync(account);
                if (string.IsNullOrEmpty(customerId))
                {
                    Logger.Error("CAN'T CREATE BILL CAUSE CUSTOMER ID IS NULL OR EMPTY");
                    ShowHintErrorBaseSystemtray();
                    return false;
                }

                // ItemProperties becomes a one-element list of this item, or null when the plan
                // has no item data.
                var item = sharedData.SelectedPlanInfo.ItemDataAPI;
                // IssueDate is one minute before now and DueDate one calendar month after, both as
                // ISO 8601 at offset +0. Missing bank fields are sent as empty strings.
                var createBillReq = new GPATrustedBillingBilllDataObj()
                {
                    CustomerId = customerId,
                    RelatedBillId = sharedData.RelatedBillIdAPI,
                    ItemId = item?.ItemId,
                    ItemProperties = item is null ? null : [item],
                    ReferralCode = sharedData.SelectedPlanInfo.ReferralCode,
                    TotalDue = sharedData.SelectedPlanInfo.FinalAmountAPI,
                    IssueDate = GPADateTimeHelper.ToIso8601Plus0(DateTime.Now.AddMinutes(-1)),
                    DueDate = GPADateTimeHelper.ToIso8601Plus0(DateTime.Now.AddMonths(1)),
                    BankPrefixVA = sharedData.SelectedBank?.BankAccountPrefixVAAPI ?? string.Empty,
                    BankName = sharedData.SelectedBank?.BankNameAPI ?? string.Empty,
                    AccNumber = sharedData.SelectedBank?.BankAccountNumber ?? string.Empty,
                    BankAccountId = sharedData.SelectedBank?.BankAccountIdAPI,
                    Rermark = PlanPricingBillRemark(sharedData, isEnterprise),
                };

                var createBillResp = await GPAAPIManagement.TrustedBillings.Instance.CreateBillAysnc(createBillReq);
                // A success without Data counts as a failure, since the id, QR and reference all
                // come from Data.
                if (createBillResp?.IsSuccess != true || createBillResp.Data is null)
                {
                    if (createBillResp?.IsExpiredRefreshToken != true)
                        ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxGenerateQRFailed"], BalloonIcon.Error);
                    return false;
                }

                // The request is cached only after the server has accepted it, so a later reader
                // never gets a request that failed.
                cacheService.Set("TrustebBillingCreateBillReq", createBillReq);
                sharedData.PlanInvoices.Id = createBillResp.Data.Id;
                // The QR image is generated from QRCodeData. VANumber becomes the payment
                // reference only when a bank is selected.
                sharedData.QrImage = GPAVisualHelper.GenerateQr(createBillResp.Data.QRCodeData);
                if (sharedData.SelectedBank is not null)
                    sharedData.SelectedBank.BankPaymentReference = createBillResp.Data.VANumber;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                ShowHintSystemtray(GPALanguagesHelper.Instance.Text["MsgBoxGenerateQRFailed"], BalloonIcon.Error);
                return false;
            }
            finally
            {
                await CloseLoadingAsync();
            }
        }

        /// <summary>
        /// The billing customer of the account (by tax code for an enterprise, by citizen number
        /// otherwise). A first-time buyer has none yet: it is created from the buyer and invoice
        /// fields Submit wrote onto the account, then read back. Null when neither works.
        /// </summary>
        public static async Task<string?> PlanPricingCustomerIdAsync(GPAAccountInfoModel? account)
        {
            // Exactly one identifier is filled. An enterprise sends its TaxCode with an empty
            // citizen id, and any other account sends its PersonalNumber with an empty tax id. A
            // null account sends both empty.
            bool isEnterprise = account?.IsEnterpriseRole == true;
            string taxId = isEnterprise ? account?.TaxCode ?? string.Empty : string.Empty;
            string citizenId = isEnterprise ? string.Empty : account?.PersonalNumber ?? string.Empty;
            var customerResp = await GPAAPIManagement.TrustedBillings.Instance.GetCustomerAysnc(taxId, citizenId);
            // Stops when the lookup failed, when it found a customer, or when there is no account
            // to build one from, returning whatever Id the response holds. Only a successful
            // lookup without an Id goes on to creation.
            if (customerResp?.IsSuccess != true || !string.IsNullOrEmpty(customerResp.Data?.Id) || account is null)
                return customerResp?.Data?.Id;

            // Fields depend on role. An enterprise uses its company name as both CompanyName and
            // FullName, the buyer's id number as CitizenId, and the invoice email and address. A
            // personal account uses the buyer name, contact email and current address.
            var createResp = await GPAAPIManagement.TrustedBillings.Instance.CreateCustomerAysnc(new GPATrustedBillingCustomerDataObj()
            {
                TaxId = isEnterprise ? taxId : null,
                CompanyName = isEnterprise ? account.CompanyName : null,
                CitizenId = isEnterprise ? account.BuyerIdNumber : citizenId,
                FullName = isEnterprise ? account.CompanyName : account.BuyerFullName,
                BuyerFullName = account.BuyerFullName,
                Email = isEnterprise ? account.InvoiceEmail : account.ContactEmail,
                Address = isEnterprise ? account.InvoiceAddress : account.CurrentAddress,
                PhoneNumber = account.PhoneNumber,
            });
            if (createResp?.IsSuccess != true)
            {
                Logger.Error("CAN'T CREATE TRUSTED BILLINGS CUSTOMER");
                return null;
            }
            // The create response's id is ignored. The customer is looked up again with the same
            // identifiers, and null comes back if that second lookup finds nothing.
            return (await GPAAPIManagement.TrustedBillings.Instance.GetCustomerAysnc(taxId, citizenId))?.Data?.Id;
        }

        /// <summary>
        /// The bill's remark as the payment screen's RefreshQR builds it for the same bill.
        /// </summary>
        private static string PlanPricingBillRemark(GPAPlanBillingSharedDataV2Model sharedData, bool isEnterprise)
        {
            // Plan names fall into five display groups, with BASIC and SMALL sharing one and PRO
            // and LARGE another. Any other name leaves the type empty.
            string planType = sharedData.SelectedPlanInfo.Name switch
            {
                GPAPlanBillingV2Enum.PlanPackage.BASIC or GPAPlanBillingV2Enum.PlanPackage.SMALL => GPAPlanBillingV2Enum.PlanPackageDisplay.BASIC.GetDescription(),
                GPAPlanBillingV2Enum.PlanPackage.PRO or GPAPlanBillingV2Enum.PlanPackage.LARGE => GPAPlanBillingV2Enum.PlanPackageDisplay.PROFESSIONAL.GetDescription(),
                GPAPlanBillingV2Enum.PlanPackage.MEDIUM => GPAPlanBillingV2Enum.PlanPackageDisplay.STANDARD.GetDescription(),
                GPAPlanBillingV2Enum.PlanPackage.EX_LAGRE => GPAPlanBillingV2Enum.PlanPackageDisplay.ENTERPRISE.GetDescription(),
                GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO => GPAPlanBillingV2Enum.PlanPackageDisplay.ON_DEMAND.GetDescription(),
                _ => string.Empty,
            };
            // A top-up is labelled only for personal accounts. Enterprise top-ups and other
            // actions leave the sub-type empty, so the remark then ends with " - ".
            string subType = sharedData.PlanActionShowType switch
            {
                GPAPlanBillingV2Enum.PlanActionShowType.NEW => GPALanguagesHelper.Instance.Text["QRRemarkByNew"],
                GPAPlanBillingV2Enum.PlanActionShowType.TOPUP when !isEnterprise => GPALanguagesHelper.Instance.Text["QRRemarkTopup"],
                _ => string.Empty,
            };
            // The role text comes from the language resources, so the remark follows the display
            // language.
            string role = GPALanguagesHelper.Instance.Text[isEnterprise ? "QRRemarkRoleEnterprise" : "QRRemarkRolePersonal"];
            // Joins the fixed prefix, the plan label, role, plan type, a dash and the sub-type
            // with single spaces.
            return $"AlnoVik Agent {GPALanguagesHelper.Instance.Text["QRRemarkPlan"]} {role} {planType} - {subType}";
        }

        /// <summary>
        /// Deletes a bill that was created but not paid.
        /// </summary>
        public static async Task DeleteBill(string billId)
        {
            // A failed or null delete is only logged as a warning, and the caller gets no result.
            var resp = await GPAAPIManagement.TrustedBillings.Instance.DeleteBillAysnc(billId);
            if (resp?.IsSuccess != true)
                Logger.Warn($"DELETE BILL {billId} FAILED");
        }
    }
}
