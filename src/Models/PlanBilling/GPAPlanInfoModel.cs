/*
 * Holds one plan's billing details as bindable state: the CommunityToolkit generator turns each
 * `[ObservableProperty]` field into a property that raises change notifications. `DisplayPlanType`
 * is computed from `PlanType`, not stored, so the class raises its notification from two places.
 * One is when `PlanType` changes. The other is when the shared language service signals a switch,
 * so bound views re-read the description text. New instances start with status `ACTIVE` and
 * confirm type `CREATE`.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Services;

namespace ValleVia.Models.PlanBilling
{
    public partial class GPAPlanInfoModel : ObservableObject
    {
        [ObservableProperty]
        private GPAAuthEnum.UserRoleLevel _planPackage;

        [ObservableProperty]
        private string? _planBillingCycle;

        [ObservableProperty]
        private string? _startDate;

        [ObservableProperty]
        private string? _expirationDate;

        [ObservableProperty]
        private string? _nextPaymentDate;

        [ObservableProperty]
        private GPAPlanBillingEnum.PlanStatus? _planStatus = GPAPlanBillingEnum.PlanStatus.ACTIVE;

        [ObservableProperty] 
        private GPAPlanBillingEnum.PlanType? _planType;

        [ObservableProperty]
        private GPAPlanBillingEnum.PlanConfirmType? _planConfirmType = GPAPlanBillingEnum.PlanConfirmType.CREATE;

        [ObservableProperty]
        private string? _totalAmount;

        [ObservableProperty]
        private string? _totalSignatures;

        [ObservableProperty]
        private long? _signaturesCalculated;

        [ObservableProperty]
        private string? _amountCalculated;

        [ObservableProperty] 
        private string? _convertedSignatures;

        public GPAPlanInfoModel()
        {
            // Subscribe to language changes
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Handle language change events
        /// </summary>
        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            // Anything a listener throws while handling this notification is swallowed here, so it
            // does not propagate back into the language service's event raising.
            try
            {
                // Notify that DisplayPlanType has changed
                OnPropertyChanged(nameof(DisplayPlanType));
            }
            catch (Exception)
            {
                // Silent fail
            }
        }

        /// <summary>
        /// The generated `PlanType` setter calls this hook after the value changes. Without it,
        /// views bound to `DisplayPlanType` would keep the old text, because that property has no
        /// field of its own.
        /// </summary>
        partial void OnPlanTypeChanged(GPAPlanBillingEnum.PlanType? value)
        {
            OnPropertyChanged(nameof(DisplayPlanType));
        }

        public string DisplayPlanType
        {
            get
            {
                // Each of the six listed plan types returns its own description. A null
                // `PlanType`, or any other value, falls through to an empty string, so the view
                // shows nothing rather than failing.
                switch (PlanType)
                {
                    case GPAPlanBillingEnum.PlanType.MONTHLY:
                        return GPAPlanBillingEnum.PlanType.MONTHLY.GetDescription();
                    case GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY:
                        return GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY.GetDescription();
                    case GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY_PAYMENT:
                        return GPAPlanBillingEnum.PlanType.MONTHLY_DISPLAY_PAYMENT.GetDescription();
                    case GPAPlanBillingEnum.PlanType.ANNUALLY:
                        return GPAPlanBillingEnum.PlanType.ANNUALLY.GetDescription();
                    case GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY:
                        return GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY.GetDescription();
                    case GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY_PAYMENT:
                        return GPAPlanBillingEnum.PlanType.ANNUALLY_DISPLAY_PAYMENT.GetDescription();
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
