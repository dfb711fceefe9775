/*
 * Holds one billing plan option for display and derives its payment figures from the plan's prices
 * and the attached item data. The source-generated observable properties raise change callbacks,
 * and setting a non-null ItemDataAPI or a new TotalAmountAPI reruns the VAT and final-amount
 * calculation. InitializeText fills the localized display strings for the current Mode. For
 * monthly and yearly modes it also sets TotalAmountAPI, so FinalAmount and VatAmountCalculated
 * follow from it. Mode and the price fields should therefore be set before InitializeText is
 * called.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.API.Object.TrustedBillings.Normal;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Models.PlanBilling;
using ValleVia.Views.Pages;
using log4net;
using System;
using System.Collections.Generic;
using static log4net.Appender.ColoredConsoleAppender;
using static System.Net.WebRequestMethods;

namespace ValleVia.Models.PlanBillingV2
{
    public partial class GPAPlanInfoV2Model : ObservableObject
    {
        private readonly ILog Logger;
        public GPAPlanInfoV2Model()
        {
            // The logger's name comes from GPAAssemblyHelper applied to this type, and the logger
            // is used by the catch blocks below.
            Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPlanInfoV2Model)));
        }

        public const string TAG_NATURE = "Nature";
        public const string TAG_PRIMARY = "Primary";

        #region Observable Properties
        [ObservableProperty]
        private GPATrustedBillingsItemDataObj _itemDataAPI;
        [ObservableProperty]
        private string _planBillingCycle;
        [ObservableProperty]
        private string _totalAmount;
        [ObservableProperty]
        private string _finalAmount;
        [ObservableProperty]
        private string _discount;
        [ObservableProperty]
        private decimal? _discountAPI;
        [ObservableProperty]
        private decimal? _totalAmountAPI;
        [ObservableProperty]
        private decimal? _finalAmountAPI;
        [ObservableProperty]
        private decimal? _vatAmountCalculated;
        [ObservableProperty]
        private string _totalSignatures;
        [ObservableProperty]
        private string _startDate;
        [ObservableProperty]
        private string _expirationDate;
        [ObservableProperty]
        private string _nextPaymentDate;
        [ObservableProperty]
        private GPAPlanBillingV2Enum.PlanStatus? _planStatus;
        [ObservableProperty]
        private string? _subTextPlanName;
        [ObservableProperty]
        private string? _referralCode;

        #endregion

        #region Properties

        public string Tag { get; set; }

        public GPAPlanBillingV2Enum.PlanPackage Name { get; set; }

        public GPAPlanBillingV2Enum.BillingMode Mode { get; set; }

        public decimal MonthlyPrice { get; set; }

        public decimal YearlyPrice { get; set; }

        public decimal OnDemand { get; set; }

        public string SigningFee { get; set; }

        public int SignaturesPerMonth { get; set; }

        public int SignaturesPerYear { get; set; }

        public string Description { get; set; }

        public string DescriptionPrice { get; set; }

        public string DescriptionStartingWallet { get; set; }

        public List<GPAPlanBillingFeaturesV2Model> Features { get; set; }

        /// <summary>
        /// True only for the PAY_AS_YOU_GO package; other packages report false even when Mode is
        /// ON_DEMAND.
        /// </summary>
        public bool IsPayAsYouGo => Name == GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO;

        #endregion

        public override string ToString()
        {
            // Stays UNKNOWN for any package not listed in the switch below.
            GPAPlanBillingV2Enum.PlanPackageDisplay displayPackage = GPAPlanBillingV2Enum.PlanPackageDisplay.UNKNOWN;

            switch (Name)
            {
                // Several packages share a display name: SMALL shows as BASIC like BASIC, and
                // LARGE shows as PROFESSIONAL like PRO.
                case GPAPlanBillingV2Enum.PlanPackage.BASIC:
                    displayPackage = GPAPlanBillingV2Enum.PlanPackageDisplay.BASIC;
                    break;
                case GPAPlanBillingV2Enum.PlanPackage.PRO:
                    displayPackage = GPAPlanBillingV2Enum.PlanPackageDisplay.PROFESSIONAL;
                    break;
                case GPAPlanBillingV2Enum.PlanPackage.SMALL:
                    displayPackage = GPAPlanBillingV2Enum.PlanPackageDisplay.BASIC;
                    break;
                case GPAPlanBillingV2Enum.PlanPackage.MEDIUM:
                    displayPackage = GPAPlanBillingV2Enum.PlanPackageDisplay.STANDARD;
                    break;
                case GPAPlanBillingV2Enum.PlanPackage.LARGE:
                    displayPackage = GPAPlanBillingV2Enum.PlanPackageDisplay.PROFESSIONAL;
                    break;
                case GPAPlanBillingV2Enum.PlanPackage.EX_LAGRE:
                    displayPackage = GPAPlanBillingV2Enum.PlanPackageDisplay.ENTERPRISE;
                    break;
                case GPAPlanBillingV2Enum.PlanPackage.PAY_AS_YOU_GO:
                    displayPackage = GPAPlanBillingV2Enum.PlanPackageDisplay.ON_DEMAND;
                    break;
            }

            // The -22 alignment left-justifies each label in 22 characters so the colons line up.
            // N0 prints prices with group separators and no decimals, so a MonthlyPrice of 150000
            // shows as 150,000 under a culture that uses commas. A null ItemDataAPI leaves the
            // Line and Industry values empty.
            return $"{"Line",-22}: {ItemDataAPI?.ProductLineId}\n{"Industry",-22}: {ItemDataAPI?.IndustryId}\n" +
                $"--------------------------------------\n{"Package Content",-22}: {displayPackage}\n{"Billing Mode",-22}: {Mode}\n" +
                $"{"Monthly Price",-22}: {MonthlyPrice:N0}\n{"Yearly Price",-22}: {YearlyPrice:N0}\n{"On-Demand Price",-22}: {OnDemand:N0}\n" +
                $"{"Signatures / Month",-22}: {SignaturesPerMonth}\n{"Signatures / Year",-22}: {SignaturesPerYear}\n";
        }
        /// <summary>
        /// Rebuilds the localized texts. Any failure is logged rather than thrown, so the caller's
        /// event dispatch is not broken.
        /// </summary>
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            try
            {
                InitializeText();
            }
            catch (Exception e1)
            {
                Logger.Error(e1);
            }
        }
        public void InitializeText()
        {
            try
            {
                // A Mode not covered here leaves every display property unchanged.
                switch (Mode)
                {
                    case GPAPlanBillingV2Enum.BillingMode.MONTHLY:
                        TotalSignatures = GPAHelper.FormatCommaNumbers(SignaturesPerMonth);
                        // Adds the localized "Signatures" word and the mode's description to the
                        // formatted count, with a trailing space. For example, 1000 per month
                        // becomes "1,000 <Signatures>/<monthly description> ".
                        TotalSignatures = $"{TotalSignatures} {GPALanguagesHelper.Instance.Text["Signatures"]}/{Mode.GetDescription()} ";

                        TotalAmount = GPAHelper.FormatCommaNumbers(MonthlyPrice) ?? "";
                        // The generated setter calls OnTotalAmountAPIChanged only when the value
                        // differs. Setting a new price therefore recalculates the VAT and
                        // FinalAmount, while setting the same price skips the recalculation.
                        TotalAmountAPI = MonthlyPrice;

                        PlanBillingCycle = GPAHelper.FormatCommaNumbers(MonthlyPrice);
                        PlanBillingCycle = $"{PlanBillingCycle} {GPALanguagesHelper.Instance.Text["VND"]}/{Mode.GetDescription()} ";
                        break;
                    case GPAPlanBillingV2Enum.BillingMode.YEARLY:
                        TotalSignatures = GPAHelper.FormatCommaNumbers(SignaturesPerYear);
                        TotalSignatures = $"{TotalSignatures} {GPALanguagesHelper.Instance.Text["Signatures"]}/{Mode.GetDescription()} ";

                        TotalAmount = GPAHelper.FormatCommaNumbers(YearlyPrice) ?? "";
                        TotalAmountAPI = YearlyPrice;

                        PlanBillingCycle = GPAHelper.FormatCommaNumbers(YearlyPrice);
                        PlanBillingCycle = $"{PlanBillingCycle} {GPALanguagesHelper.Instance.Text["VND"]}/{Mode.GetDescription()} ";
                        break;
                    // On-demand plans have no fixed price, so the amounts are left as they were
                    // and only the plan-name suffix is chosen.
                    case GPAPlanBillingV2Enum.BillingMode.ON_DEMAND:

                        var productLineId = ItemDataAPI?.ProductLineId;
                        // The product line is compared with both known lines case-insensitively.
                        // If it matches neither, or is null or empty, SubTextPlanName keeps its
                        // previous value.
                        if (!string.IsNullOrEmpty(productLineId))
                        {
                            if (productLineId.Equals(GPAAPIConstants.TrustedBillingsEndpoints.ProductLine.ENTERPRISE.GetDescription(), StringComparison.OrdinalIgnoreCase))
                            {
                                SubTextPlanName = " - " + GPALanguagesHelper.Instance.Text["PlanBillingForBusinesses"]!;
                            }

                            if (productLineId.Equals(GPAAPIConstants.TrustedBillingsEndpoints.ProductLine.PERSONAL.GetDescription(), StringComparison.OrdinalIgnoreCase))
                            {
                                SubTextPlanName = " - " + GPALanguagesHelper.Instance.Text["PlanBillingForIndividual"]!;
                            }
                        }

                        break;
                }
            }
            catch (Exception e)
            {
                // The exception is swallowed, so the properties may be left partly updated, for
                // example with TotalSignatures set but not the amounts.
                Logger.Error(e);
            }
        }
        private void CalculatePaymentAmounts()
        {
            // A missing item or tax value counts as zero tax, which makes FinalAmount equal to the
            // base amount.
            var taxValue = ItemDataAPI?.TaxValue ?? 0;
            // TaxValue is a percentage. For example, 200000 at a tax value of 10 gives 200000 × 10
            // / 100 = 20000 VAT.
            var vatAmount = (TotalAmountAPI ?? 0) * taxValue / 100m;

            VatAmountCalculated = vatAmount;
            // The addition is lifted over the nullable type. A null TotalAmountAPI makes
            // FinalAmountAPI null even though vatAmount is 0, and that case falls to the "0"
            // branch. Otherwise, the example above gives 220000.
            FinalAmountAPI = TotalAmountAPI + vatAmount;
            if (FinalAmountAPI != null)
            {
                FinalAmount = GPAHelper.FormatCommaNumbers(FinalAmountAPI) ?? "";
            }
            else
            {
                FinalAmount = "0";
            }
        }
        /// <summary>
        /// A null item skips the recalculation, so the last computed amounts stay in place.
        /// </summary>
        partial void OnItemDataAPIChanged(GPATrustedBillingsItemDataObj value)
        {
            if (value is not null)
            {
                CalculatePaymentAmounts();
            }
        }
        /// <summary>
        /// This runs whenever TotalAmountAPI changes, including when it changes to null, and keeps
        /// FinalAmount in step with it.
        /// </summary>
        partial void OnTotalAmountAPIChanged(decimal? value)
        {
            CalculatePaymentAmounts();
        }
    }
}
