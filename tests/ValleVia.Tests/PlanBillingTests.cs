using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Controls.PlanBilling;
using ValleVia.Services;
using ValleVia.ViewModels.Controls.PlanBilling.Personal;
using ValleVia.ViewModels.Dialogs.PlanBilling;

namespace ValleVia.Tests;

/// <summary>
/// The first version of plans and billing: the logic below its dashboard and change-plan dialog.
/// </summary>
public class PlanBillingTests
{
    [Fact]
    public void DashboardPageSizeChoiceRepagesTheBillingHistory()
    {
        var bills = new GPAPlanBillingSharedDataModel();
        foreach (var bill in GPAHelper.BillingGenerator.GenerateBillings(12))
            bills.FilteredBillings.Add(bill);
        bills.UpdatePagingBillings();
        Assert.Equal((5, 3), (bills.PagedBillings.Count, bills.TotalPagesBillings));

        // The dashboard's page-size buttons pass the size as text.
        bills.SetPageSizeBillingsCommand.Execute("10");
        Assert.Equal((10, 2), (bills.PagedBillings.Count, bills.TotalPagesBillings));
        bills.NextPageBillingsCommand.Execute(null);
        Assert.Equal(2, bills.PagedBillings.Count);
    }

    [Fact]
    public void ChangePlanDialogConvertsTheBalanceAndAddsTheChosenExtraPackage()
    {
        // Leaving pay-as-you-sign with 1,500,000 VND left, as the package's button fills it in.
        var packages = new GPAPlanBillingPersonalPackageViewModel { IsPayAsSignPlan = true };
        packages.TargetPlanInfo.TotalAmount = "1,500,000";
        packages.SelectedPlanInfo.PlanPackage = GPAAuthEnum.UserRoleLevel.PERSONAL_PROFESSIONAL;
        packages.SelectedPlanInfo.PlanConfirmType = GPAPlanBillingEnum.PlanConfirmType.SWITCH;

        var dialog = new GPAPlanBillingConfirmChangePlanViewModel(new GPANavigationService(), packages);
        Assert.Equal((true, 500, 533), (dialog.IsPayAsSignPlan, dialog.TotalSignaturesCalculated, dialog.TotalSignaturesWithExtra));

        // The extra package chosen in the dialog's list is added to the converted signatures.
        dialog.SelectedAmount = dialog.AmountOptions[1];
        Assert.Equal(566, dialog.TotalSignaturesWithExtra);

        // With no balance given the dialog still opens, with nothing converted.
        packages.TargetPlanInfo.TotalAmount = null;
        Assert.Null(new GPAPlanBillingConfirmChangePlanViewModel(new GPANavigationService(), packages).TotalSignaturesCalculated);
    }
}
