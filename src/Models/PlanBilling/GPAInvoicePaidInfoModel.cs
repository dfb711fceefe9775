/*
 * Carries the data for a paid-invoice view as bindable properties, and defines an option that
 * pairs a charge amount with the number of signatures it buys.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;
using ValleVia.Helpers;
using System;

namespace ValleVia.Models.PlanBilling
{
    public partial class GPAInvoicePaidInfoModel : ObservableObject
    {
        [ObservableProperty]
        private int? _invoiceNumber;

        /// <summary>
        /// This initializer runs once per instance, so the creation date is the local time when the
        /// model was built, formatted day-month-year with slashes.
        /// </summary>
        [ObservableProperty]
        private string? _dateCreated = GPADateTimeHelper.Format((DateTime.Now), GPAHelperEnum.DateTimePattern.DateMonthYear, GPAHelperEnum.DateTimeDelimiter.Slash, null);

        [ObservableProperty]
        private GPAPlanInfoModel? _planInfo;

        [ObservableProperty]
        private GPAPlanInfoModel? _selectedPlanInfo;
    }

    public class GPAAmountOption
    {
        public long Amount { get; set; }
        public long Signatures { get; set; }
        public GPAAmountOption(long amount, long perSignature)
        {
            Amount = amount;
            // Integer division truncates, so an amount of 105 at 10 per signature gives 10, and a
            // zero or negative rate gives 0 instead of a division error.
            Signatures = perSignature > 0 ? amount / perSignature : 0;
        }
    }
}
