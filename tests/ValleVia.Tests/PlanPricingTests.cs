using ValleVia.Enums;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Controls.PlanBilling.Enterprise;
using ValleVia.ViewModels.Controls.PlanBillingV2.General;

namespace ValleVia.Tests;

public class PlanPricingTests
{
    private static GPAPlanPricingCalculatorTopupSignatureV2ViewModel Calculator(GPAAuthEnum.UserRole role) =>
        new(new GPAPlanBillingSharedDataV2Model { AuthSharedDataModel = new GPAAuthSharedDataModel { CurrentAccount = new GPAAccountInfoModel { UserRole = role } } }, new GPABaseViewModel())
        {
            PricePerSignature = "1,500",
        };

    [Fact]
    public void TopupCalculatorPricesTheSignaturesAndHoldsBackBelowTheAccountsMinimum()
    {
        var personal = Calculator(GPAAuthEnum.UserRole.PERSONAL);

        personal.QuantitySignature = 5;
        Assert.Equal("7,500", personal.TotalAmountCalculatedBySignature);
        Assert.Equal((false, true), (personal.CanContinue, personal.IsWarningQuantitySignature));

        personal.QuantitySignature = 20;
        Assert.True(personal.CanContinue);
        Assert.Equal(30000m, personal.PlanBillingSharedDataV2Model!.SelectedPlanInfo.TotalAmountAPI);
        Assert.Equal("20", personal.PlanBillingSharedDataV2Model.SelectedPlanInfo.TotalSignatures);

        var enterprise = Calculator(GPAAuthEnum.UserRole.ENTERPRISE);
        enterprise.QuantitySignature = 50;
        Assert.Equal(false, enterprise.CanContinue);
        enterprise.QuantitySignature = 100;
        Assert.Equal("150,000", enterprise.TotalAmountCalculatedBySignature);
    }

    [Fact]
    public void EnterprisePackageAmountIsFormattedCountedInSignaturesAndRefusedBelowOne()
    {
        var package = new GPAPlanBillingEnterprisePackageInfoViewModel { TotalAmountText = "250000" };

        Assert.Equal(("250,000", 83L), (package.TotalAmountText, package.SignatureCount));
        Assert.Empty(package.GetErrors(nameof(package.TotalAmountText)).Cast<object>());

        package.TotalAmountText = "2,000";
        Assert.Contains("Invalid amount", package.GetErrors(nameof(package.TotalAmountText)).Cast<object>());
        package.TotalAmountText = "0";
        Assert.Contains("Required", package.GetErrors(nameof(package.TotalAmountText)).Cast<object>());
        // An amount that cannot be read is priced at the first option.
        Assert.Equal("100,000", package.FormattedTotalAmount);
    }
}
