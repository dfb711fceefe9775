/*
 * Observable view-model for one balance-history record whose fields are bindable strings, plus two
 * derived fields (HistoryConsumeActionEnum and BalanceDisplay) recomputed whenever UsedBalance or
 * AddedBalance changes. A non-empty AddedBalance always yields an ADDITION display. UsedBalance
 * yields a SUBTRACTION display only while AddedBalance is still empty. So when both are set, in
 * either order, the addition display is what remains.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using System.Globalization;

namespace ValleVia.Models.Certificates
{
    public partial class GPAConsumeInfoModel : ObservableObject
    {
        #region 公开附加属性 - [绑定属性 - 自动属性更新通知]

        [ObservableProperty]
        private int _numericalOrder = 1;

        [ObservableProperty]
        private string _tag = string.Empty;

        [ObservableProperty]
        private string _id = string.Empty;

        [ObservableProperty]
        private string _createdAt = string.Empty;

        [ObservableProperty]
        private string _type = string.Empty;

        [ObservableProperty]
        private string _typeRemark = string.Empty;

        [ObservableProperty]
        private string _sourceSystemType = string.Empty;

        [ObservableProperty]
        private string _sourceSystemTypeRemark = string.Empty;

        [ObservableProperty]
        private string _quotaDimension = string.Empty;

        [ObservableProperty]
        private string _usedBalance = string.Empty;

        [ObservableProperty]
        private string _remainingBalance = string.Empty;

        [ObservableProperty]
        private string _addedBalance = string.Empty;

        [ObservableProperty]
        private string _quantity = string.Empty;

        [ObservableProperty]
        private string _workflowName = string.Empty;

        [ObservableProperty]
        private string _participantIdentifier = string.Empty;

        [ObservableProperty]
        private string _syncStatus = string.Empty;

        [ObservableProperty]
        private string _syncStatusRemark = string.Empty;

        /// <summary>
        /// Callers are not expected to set this or BalanceDisplay; the two change handlers below
        /// write both.
        /// </summary>
        [ObservableProperty]
        private GPAGUIEnum.HistoryConsumeAction _historyConsumeActionEnum;

        [ObservableProperty]
        private string _balanceDisplay = string.Empty;

        #endregion 公开附加属性 - [绑定属性 - 自动属性更新通知]

        #region 私有成员 - [绑定属性 - 自动属属性更新时的处理方法]

        partial void OnUsedBalanceChanged(string value)
        {
            // Skipped once AddedBalance holds text, so a used amount never overwrites an existing
            // addition display. The amount is parsed with the invariant culture and
            // NumberStyles.Number, so "1,500.5" becomes 1500.5 and non-numeric text throws a
            // FormatException.
            if (!string.IsNullOrEmpty(value) && string.IsNullOrEmpty(AddedBalance))
            {
                //强制将额度转换为Decimal类型
                decimal decimalUsedBalance = decimal.Parse(value!, NumberStyles.Number, CultureInfo.InvariantCulture);

                // The action is set before BalanceDisplay is built because the string's prefix
                // comes from this enum's description.
                HistoryConsumeActionEnum = GPAGUIEnum.HistoryConsumeAction.SUBTRACTION;

                // The result is the action description, the comma-formatted amount, a space and
                // the localized "VND" text.
                BalanceDisplay = $"{HistoryConsumeActionEnum.GetDescription()}{GPAHelper.FormatCommaNumbers(decimalUsedBalance)}" +
                                 $" {GPALanguagesHelper.Instance.Text["VND"]}";

                OnPropertyChanged(nameof(BalanceDisplay));

                OnPropertyChanged(nameof(HistoryConsumeActionEnum));
            }
        }

        partial void OnAddedBalanceChanged(string value)
        {
            // No check on UsedBalance here, so an AddedBalance assigned after UsedBalance replaces
            // a subtraction display with an addition one.
            if (!string.IsNullOrEmpty(value))
            {
                //强制将额度转换为Decimal类型
                decimal decimalAddedBalance = decimal.Parse(value!, NumberStyles.Number, CultureInfo.InvariantCulture);

                HistoryConsumeActionEnum = GPAGUIEnum.HistoryConsumeAction.ADDITION;

                BalanceDisplay = $"{HistoryConsumeActionEnum.GetDescription()}{GPAHelper.FormatCommaNumbers(decimalAddedBalance)}" +
                                 $" {GPALanguagesHelper.Instance.Text["VND"]}";

                OnPropertyChanged(nameof(BalanceDisplay));

                OnPropertyChanged(nameof(HistoryConsumeActionEnum));
            }
        }

        #endregion 私有成员 - [绑定属性 - 自动属属性更新时的处理方法]
    }
}
