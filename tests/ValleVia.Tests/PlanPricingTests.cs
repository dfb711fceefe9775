/*
 * Tests the pricing logic behind the plans screens. The top-up calculator turns a signature count
 * into an amount at a per-signature price and enforces a per-role minimum. An enterprise package
 * amount is formatted and validated. A customer record is created against the billing API that
 * LocalServer serves. Plan-detail and top-up view models write the chosen amount and bill item
 * onto one shared GPAPlanBillingSharedDataV2Model, so most tests assert on that model's
 * SelectedPlanInfo after a selection rather than on the view models.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using ValleVia.API;
using ValleVia.API.Object.TrustedBillings.Normal;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Models.Dialogs.PlanBilling;
using ValleVia.Models.PlanBillingV2;
using ValleVia.Services;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBilling.Enterprise;
using ValleVia.ViewModels.Controls.PlanBillingV2.General;
using ValleVia.ViewModels.Controls.PlanBillingV2.General.PlanDetail;
using ValleVia.ViewModels.Dialogs.PlanBillingV2;

namespace ValleVia.Tests;

public class PlanPricingTests
{
    /// <summary>
    /// Builds a calculator for one role at a price of 1,500 per signature, given as grouped text.
    /// The role sets the minimum count: 10 for personal, and for enterprise more than 50 and at
    /// most 100, as the assertions show.
    /// </summary>
    private static GPAPlanPricingCalculatorTopupSignatureV2ViewModel Calculator(GPAAuthEnum.UserRole role) =>
        new(new GPAPlanBillingSharedDataV2Model { AuthSharedDataModel = new GPAAuthSharedDataModel { CurrentAccount = new GPAAccountInfoModel { UserRole = role } } }, new GPABaseViewModel())
        {
            PricePerSignature = "1,500",
        };

    [Fact]
    public void TopupCalculatorPricesTheSignaturesAndHoldsBackBelowTheAccountsMinimum()
    {
        var personal = Calculator(GPAAuthEnum.UserRole.PERSONAL);

        // 5 × 1,500 = 7,500: the total is computed even under the personal minimum, while the
        // warning is raised and CanContinue stays false.
        personal.QuantitySignature = 5;
        Assert.Equal("7,500", personal.TotalAmountCalculatedBySignature);
        Assert.Equal((false, true), (personal.CanContinue, personal.IsWarningQuantitySignature));

        // At 20 the count clears the minimum, and the choice is written through to the shared
        // plan: 20 × 1,500 = 30000 as a decimal amount, and the count as text.
        personal.QuantitySignature = 20;
        Assert.True(personal.CanContinue);
        Assert.Equal(30000m, personal.PlanBillingSharedDataV2Model!.SelectedPlanInfo.TotalAmountAPI);
        Assert.Equal("20", personal.PlanBillingSharedDataV2Model.SelectedPlanInfo.TotalSignatures);

        // The custom choice starts at the minimum, priced, and lets the buyer go on.
        personal.InitializeAmountSignatureOptions();
        // InitializeAmountSignatureOptions must run first to fill the option list. Single then
        // fails unless exactly one option is marked custom.
        personal.SelectedAmountSignatureOption = personal.AmountSignatureOpttions.Single(o => o.IsCustomize);
        Assert.Equal((10, true, 15000m), (personal.QuantitySignature, personal.CanContinue, personal.PlanBillingSharedDataV2Model.SelectedPlanInfo.TotalAmountAPI));

        var enterprise = Calculator(GPAAuthEnum.UserRole.ENTERPRISE);
        enterprise.QuantitySignature = 50;
        // 50 would clear the personal minimum but is refused for an enterprise account. 100 then
        // passes and is priced at 100 × 1,500 = 150,000.
        Assert.Equal(false, enterprise.CanContinue);
        enterprise.QuantitySignature = 100;
        Assert.Equal("150,000", enterprise.TotalAmountCalculatedBySignature);
    }

    [Fact]
    public void EnterprisePackageAmountIsFormattedCountedInSignaturesAndRefusedBelowOne()
    {
        // Setting the raw text reformats it with group separators and derives a whole signature
        // count: 250000 becomes "250,000" and 83.
        var package = new GPAPlanBillingEnterprisePackageInfoViewModel { TotalAmountText = "250000" };

        Assert.Equal(("250,000", 83L), (package.TotalAmountText, package.SignatureCount));
        Assert.Empty(package.GetErrors(nameof(package.TotalAmountText)).Cast<object>());

        package.TotalAmountText = "2,000";
        // A non-zero amount outside the accepted range gives "Invalid amount", while zero is
        // treated like a missing value and gives "Required". GetErrors returns a non-generic
        // sequence, hence Cast<object>.
        Assert.Contains("Invalid amount", package.GetErrors(nameof(package.TotalAmountText)).Cast<object>());
        package.TotalAmountText = "0";
        Assert.Contains("Required", package.GetErrors(nameof(package.TotalAmountText)).Cast<object>());
        // An amount that cannot be read is priced at the first option.
        Assert.Equal("100,000", package.FormattedTotalAmount);
    }

    /// <summary>
    /// The handler models a buyer unknown to billing. get-customer answers 404 with a code until
    /// create-customer has been called, and afterwards returns the id in the body and in headers.
    /// </summary>
    [Fact]
    public async Task AFirstTimeBuyerIsCreatedAsACustomerFromTheBuyerFieldsBeforeTheBill()
    {
        // The billing client's constructor reads the WPF application's services, which cannot load
        // here: its singleton is given an instance built without it.
        var lazy = typeof(GPAAPIManagement.TrustedBillings).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        // Reaches into the private Lazy behind the billing client's singleton. If no value exists
        // yet, the value is set to an object built without running any constructor and the state
        // is cleared, so the Lazy then hands back that object. A Lazy already created by an
        // earlier test is left as it is.
        if (!((Lazy<GPAAPIManagement.TrustedBillings>)lazy).IsValueCreated)
        {
            typeof(Lazy<GPAAPIManagement.TrustedBillings>).GetField("_value", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(lazy, RuntimeHelpers.GetUninitializedObject(typeof(GPAAPIManagement.TrustedBillings)));
            typeof(Lazy<GPAAPIManagement.TrustedBillings>).GetField("_state", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(lazy, null);
        }
        var created = false;
        LocalServer.Reset(request =>
        {
            // Routes by path prefix, with each section's name first because LocalServer ends every
            // section's base URL with it. Any other path gets an empty 404.
            if (request.PathAndQuery.StartsWith("/workflow/info"))
                return (200, "{\"server_timestamp\":\"2026-12-13T10:00:00.000Z\"}", null);
            if (request.PathAndQuery.StartsWith("/trusted-billings/create-customer"))
            {
                created = true;
                return (200, "{}", null);
            }
            if (request.PathAndQuery.StartsWith("/trusted-billings/get-customer"))
                return created
                    ? (200, "{\"data\":{\"id\":\"cus-9\"}}", new() { ["x-customer-id"] = "cus-9", ["x-customer-group-id"] = "g-1" })
                    : (404, "{\"code\":\"412601013\"}", null);
            return (404, string.Empty, null);
        });
        // A token expiring decades ahead, so it never counts as expired during the test.
        await ApiClientTests.SignInAsync(LocalServer.Jwt(DateTimeOffset.UtcNow.AddYears(50)));

        // What the personal selected-plan screen's Submit writes onto the account.
        var customerId = await GPAHelper.PlanPricingCustomerIdAsync(new GPAAccountInfoModel
        {
            UserRole = GPAAuthEnum.UserRole.PERSONAL,
            PersonalNumber = "001090000001",
            BuyerFullName = "Nguyen An",
            ContactEmail = "an@example.com",
            CurrentAddress = "1 Le Loi, Hue",
        });

        // The customer id exists only after creation, so this result shows the lookup ran again
        // after create-customer.
        Assert.Equal("cus-9", customerId);
        var body = JObject.Parse(LocalServer.Single("/trusted-billings/create-customer").Body);
        Assert.Equal(("001090000001", "Nguyen An", "an@example.com", "1 Le Loi, Hue"),
            ((string?)body["citizen_id"], (string?)body["buyer_full_name"], (string?)body["email"], (string?)body["address"]));
        // Every lookup, before and after creation, identifies the buyer by citizen id in a header.
        // Assert.All passes on an empty match, but the returned id already proves at least one
        // lookup.
        Assert.All(LocalServer.Requests.Where(r => r.PathAndQuery.StartsWith("/trusted-billings/get-customer")), r => Assert.Equal("001090000001", r.Headers["x-citizen-id"]));
    }

    [Fact]
    public void ANewPayAsYouGoPlanOffersItsSignaturePresetsPricedAtTheOnDemandRate()
    {
        var shared = new GPAPlanBillingSharedDataV2Model
        {
            AuthSharedDataModel = new GPAAuthSharedDataModel { CurrentAccount = new GPAAccountInfoModel { UserRole = GPAAuthEnum.UserRole.PERSONAL } },
            SelectedPlanInfo = new GPAPlanInfoV2Model { Name = GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO, OnDemand = 1500 },
        };

        // Building the plan-detail view model for a new pay-as-you-go plan creates its calculator.
        // The presets are 10, 20, 50 and 100 signatures plus a last option with 0. Picking 20
        // prices it at OnDemand: 20 × 1500 = 30000.
        var calculator = new GPAPlanPricingPlanDetailNewViewModel(new GPANavigationService(), new GPABaseViewModel(), shared).TopupSignatureV2ViewModel;

        Assert.Equal(new long[] { 10, 20, 50, 100, 0 }, calculator.AmountSignatureOpttions!.Select(o => o.Signatures));
        calculator.SelectedAmountSignatureOption = calculator.AmountSignatureOpttions![1];
        Assert.Equal(30000m, shared.SelectedPlanInfo.TotalAmountAPI);
    }

    [Fact]
    public void AChangeToPayAsYouGoBillsTheAmountChosenInItsSection()
    {
        // TaxValue 10 shows in the final amount as a tenth on top: 500,000 becomes 550,000 and
        // 1,000,000 becomes 1,100,000.
        var item = new GPATrustedBillingsItemDataObj { TaxValue = 10 };
        var shared = new GPAPlanBillingSharedDataV2Model
        {
            AuthSharedDataModel = new GPAAuthSharedDataModel { CurrentAccount = new GPAAccountInfoModel { UserRole = GPAAuthEnum.UserRole.PERSONAL } },
            SelectedPlanInfo = new GPAPlanInfoV2Model { Name = GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO, OnDemand = 1500 },
            AmountOpttions = [new(500000, item), new(1000000, item)],
        };
        // The catalog preselects the first amount.
        shared.SelectedAmountOption = shared.AmountOpttions[0];

        var section = new GPAPlanPricingPlanDetailNormalToPayAsGoViewModel(new GPANavigationService(), new GPABaseViewModel(), shared);
        // Constructing the section already writes the preselected amount through to the shared
        // plan, before any choice is made in it.
        Assert.Equal(550000m, shared.SelectedPlanInfo.FinalAmountAPI);
        // The section's calculator lists the shared AmountOpttions, so index 1 is the 1,000,000
        // option. Choosing it replaces both the final amount and the bill item.
        section.TopupSignatureV2ViewModel!.SelectedAmountOption = section.TopupSignatureV2ViewModel.AmountOpttions![1];

        // The bill's total due and item.
        Assert.Equal((1100000m, item), (shared.SelectedPlanInfo.FinalAmountAPI, shared.SelectedPlanInfo.ItemDataAPI));
    }

    [Fact]
    public void ATopupBillsTheAmountChosenInItsDialogWhenItsRenewalOpens()
    {
        // Two distinct item objects let the final check tell by reference which option ended up on
        // the plan.
        var (first, chosen) = (new GPATrustedBillingsItemDataObj(), new GPATrustedBillingsItemDataObj());
        var account = new GPAAccountInfoModel { UserRole = GPAAuthEnum.UserRole.PERSONAL };
        var shared = account.PlanBillingSharedDataV2Model;
        shared.AuthSharedDataModel = new GPAAuthSharedDataModel { CurrentAccount = account };
        shared.PlanInfo = new GPAPlanInfoV2Model { Name = GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO, OnDemand = 1500 };
        shared.AmountOpttions = [new(500000, first), new(1000000, chosen)];
        shared.SelectedAmountOption = shared.AmountOpttions[0];
        // What the overview's Top up does before it opens the dialog.
        shared.SelectedPlanInfo = account.PlanBillingSharedDataV2Model.PlanInfo;

        // The dialog carries its own price of 2,000 per signature, unlike the plan's OnDemand of
        // 1500. The bill still takes the amount chosen from the option list.
        var topup = new GPAPlanBillingTopupV2ViewModel(new GPANavigationService(),
            new GPADialogPlanBillingSharedDataModel { PricePerSignature = "2,000", AuthSharedDataModel = shared.AuthSharedDataModel, PlanBillingSharedDataV2Model = shared }, new GPABaseViewModel());
        topup.TopupSignatureV2ViewModel.SelectedAmountOption = topup.TopupSignatureV2ViewModel.AmountOpttions![1];
        // Confirm writes the dialog's choice onto the shared plan. The renewal view model built
        // next must keep that choice rather than reset it to the first option.
        topup.Confirm();
        // The plans hub opens the selected plan's renewal with the plan the dialog priced.
        shared.PlanActionShowType = GPAPlanBillingV2Enum.PlanActionShowType.RENEW;
        // Built only for what its constructor does to shared; the instance is not kept.
        new GPAPlanPricingPlanDetailRenewViewModel(new GPANavigationService(), new GPABaseViewModel(), shared);

        // chosen.Price shows that the option's amount is also written onto its item object.
        Assert.Equal((1000000m, chosen, 1000000m), (shared.SelectedPlanInfo.TotalAmountAPI, shared.SelectedPlanInfo.ItemDataAPI, chosen.Price));
    }
}
