/*
 * Observable bank transfer details, all held as nullable strings, the amount included, so no
 * parsing or checking happens here.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;
using log4net;

namespace ValleVia.Models.Auth
{
    public partial class GPAPaymentInfoModel : ObservableObject
    {
        [ObservableProperty]
        private string? _bankName;
        [ObservableProperty]
        private string? _accountBankNumber;
        [ObservableProperty]
        private string? _beneficiary;
        [ObservableProperty]
        private string? _content;
        [ObservableProperty]
        private string? _amount;
    }
}
