/*
 * Picks a Brush for a multi-binding based on what the first bound value is. When the first value
 * is a personal pricing view model and the second is a plan, the view model's GetAction result
 * chooses among the upgrade, downgrade, switch and default brushes. Otherwise the runtime type of
 * the first value (Appearance, HistoryConsumeAction, BalanceType or TrustedSICSignStatus) selects
 * a status brush, and anything else gets DefaultBrush. Each brush is a settable property seeded
 * from an application resource when the converter is constructed, so XAML can override any of them
 * per instance.
 */
using ValleVia.Enums;
using ValleVia.Models.PlanBillingV2;
using ValleVia.ViewModels.Controls.PlanBillingV2.Personal;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.Converters
{
    public class
        GPAActionToBrushConverter : IMultiValueConverter
    {
        public object
            Convert (object [] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The plan lookup needs both bound values. If the view model is present but the second
            // value is not a GPAPlanInfoV2Model, control falls through to the enum type tests
            // below, which a view model does not satisfy, so the result is DefaultBrush.
            if (values.Length >= 2)
            {
                GPAPlanPricingPersonalV2ViewModel? personalPlansViewModel =
                    values [0] as GPAPlanPricingPersonalV2ViewModel;
                if (personalPlansViewModel != null)
                {
                    GPAPlanInfoV2Model? plan = values [1] as GPAPlanInfoV2Model;
                    if (plan != null)
                    {
                        // Only UPGRADE, DOWNGRADE and SWITCH get their own brush, so SWITCH_BLUE,
                        // SWITCH_TO_MONTH, SWITCH_TO_YEAR, CURRENT and every other action fall to
                        // DefaultBrush.
                        GPAPlanBillingV2Enum.PlanActionChooseType action = personalPlansViewModel.GetAction (plan);
                        return action switch
                        {
                            GPAPlanBillingV2Enum.PlanActionChooseType.UPGRADE => UpgradeBrush,
                            GPAPlanBillingV2Enum.PlanActionChooseType.DOWNGRADE => DowngradeBrush,
                            GPAPlanBillingV2Enum.PlanActionChooseType.SWITCH => SwitchBillingBrush,
                            _ => DefaultBrush,
                        };
                    }
                }
            }
            // From here on only values[0] is inspected, and each branch returns, so at most one of
            // these type tests decides the result.
            if (values [0] is Appearance appearance)
            {
                // SECONDARY maps to StatusStandardBrush, and any Appearance value outside the
                // listed members gets the info brush.
                return appearance switch
                {
                    Appearance.DEFAULT => StatusDefaultBrush,
                    Appearance.INFO => StatusInfoBrush,
                    Appearance.SUCCESS => StatusSuccessBrush,
                    Appearance.WARN => StatusWarnBrush,
                    Appearance.ERROR => StatusErrorBrush,
                    Appearance.SECONDARY => StatusStandardBrush,
                    _ => StatusInfoBrush,
                };
            }
            else if (values [0] is HistoryConsumeAction historyConsumeAction)
            {
                return historyConsumeAction switch
                {
                    HistoryConsumeAction.ADDITION => StatusSuccessBrush,
                    HistoryConsumeAction.SUBTRACTION => StatusErrorBrush,
                    _ => StatusInfoBrush,
                };
            }
            else if (values [0] is BalanceType balanceCurrently)
            {
                // Balance levels use the background variants; for example, BalanceType.LOW returns
                // StatusWarnBackgroundBrush, which is seeded from the
                // GPAStatusBackgroundWarningBrush resource.
                return balanceCurrently switch
                {
                    BalanceType.NORMAL => StatusDefaultBackgroundBrush,
                    BalanceType.LOW => StatusWarnBackgroundBrush,
                    BalanceType.ZERO => StatusErrorBackgroundBrush,
                    _ => StatusInfoBrush,
                };
            }
            else if (values [0] is TrustedSICSignStatus trustedSICSignStatusSPDModel)
            {
                return trustedSICSignStatusSPDModel switch
                {
                    TrustedSICSignStatus.COMLETED => StatusSuccessBrush,
                    TrustedSICSignStatus.FAILED => StatusErrorBrush,
                    _ => StatusInfoBrush,
                };
            }
            // Reached when values[0] matches none of the types above, including when it is null.
            return DefaultBrush;
        }

        /// <summary>
        /// Converting back throws NotImplementedException, so this converter only works in bindings
        /// that never write back to the source.
        /// </summary>
        public object [] ConvertBack (object value, Type [] targetTypes, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException ();
        }

        /// <summary>
        /// Each initializer calls TryFindResource at construction. That call yields null when the
        /// key is absent, and the as-cast yields null when the resource is not a Brush, so either
        /// way the property stays null until set. Upgrade and downgrade start from the same
        /// resource key, so they look alike unless one is overridden.
        /// </summary>
        public Brush?
            UpgradeBrush { get; set; } = Application.Current.TryFindResource ("GPAPrimary500Brush") as Brush;

        public Brush? DowngradeBrush { get; set; } =
            Application.Current.TryFindResource ("GPAPrimary500Brush") as Brush;

        public Brush? SwitchBillingBrush { get; set; } =
            Application.Current.TryFindResource ("GPANeutral900Brush") as Brush;

        public Brush? DefaultBrush { get; set; } = Application.Current.TryFindResource ("GPANeutral900Brush") as Brush;
        public Brush? StatusDefaultBrush { get; set; } = Application.Current.TryFindResource ("GPANeutral50Brush") as Brush;

        public Brush? StatusSuccessBrush { get; set; } =
            Application.Current.TryFindResource ("GPAStatusSuccessBrush") as Brush;

        public Brush? StatusErrorBrush { get; set; } = Application.Current.TryFindResource ("GPAStatusErrorBrush") as Brush;
        public Brush? StatusWarnBrush { get; set; } = Application.Current.TryFindResource ("GPAStatusWarningBrush") as Brush;
        public Brush? StatusInfoBrush { get; set; } = Application.Current.TryFindResource ("GPAStatusInfoBrush") as Brush;
        public Brush? StatusStandardBrush { get; set; } = Application.Current.TryFindResource ("GPAStatusStandardBrush") as Brush;

        public Brush? StatusNotifyBackgroundBrush { get; set; } =
            Application.Current.TryFindResource ("GPANotifyBackgroundBrush") as Brush;

        public Brush?
            StatusDefaultBackgroundBrush { get; set; } = Application.Current.TryFindResource ("GPANeutral800Brush") as Brush;

        public Brush?
            StatusSuccessBackgroundBrush { get; set; } =
                Application.Current.TryFindResource ("GPAStatusBackgroundSuccess") as Brush;

        public Brush?
            StatusErrorBackgroundBrush { get; set; } =
                Application.Current.TryFindResource ("GPAStatusBackgroundErrorBrush") as Brush;

        public Brush?
            StatusWarnBackgroundBrush { get; set; } =
                Application.Current.TryFindResource ("GPAStatusBackgroundWarningBrush") as Brush;

        public Brush?
            StatusInfoBackgroundBrush { get; set; } = Application.Current.TryFindResource ("GPAStatusBackgroundInfo") as Brush;

        public Brush? StatusStandardBackgroundBrush { get; set; } =
            Application.Current.TryFindResource ("GPAStatusBackgroundStandard") as Brush;
    }
}
