/*
 * Holds one billing row for display. Invoice name, type, issue date, status and amount are each
 * exposed as a change-notifying property, which the MVVM toolkit attribute generates.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;

namespace ValleVia.Models.PlanBilling
{
    public partial class GPABillingInfoModel : ObservableObject
    {
        /// <summary>
        /// The row number starts at 1, not 0.
        /// </summary>
        [ObservableProperty]
        private int _numericalOrder = 1;

        [ObservableProperty]
        private string? _invoiceName;

        [ObservableProperty]
        private GPAPlanBillingEnum.BillingType? _type;

        [ObservableProperty]
        private string? _issueDate;

        [ObservableProperty]
        private GPAPlanBillingEnum.BillingStatus? _status;

        [ObservableProperty]
        private string? _amount;
    }
}
