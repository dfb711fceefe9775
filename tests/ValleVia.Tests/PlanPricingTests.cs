using ValleVia.Enums;
using ValleVia.Models.Auth;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.ViewModels.Bases;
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
}
