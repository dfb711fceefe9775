/*
 * Decides whether a plan's action control is enabled. When values[0] is a personal or enterprise
 * pricing view model and values[1] is a plan, the result is true for every action except CURRENT;
 * for example, UPGRADE and SELECT both give true.
 */
using ValleVia.Enums;
using ValleVia.Models.PlanBillingV2;
using ValleVia.ViewModels.Controls.PlanBillingV2.Enterprise;
using ValleVia.ViewModels.Controls.PlanBillingV2.Personal;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ValleVia.Converters
{
    public class
        GPAActionToEnabledConverter : IMultiValueConverter
    {
        public object
            Convert (object [] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The personal view model is tested before the enterprise one, and both branches
            // compare against the same CURRENT value.
            if ((values [0] is GPAPlanPricingPersonalV2ViewModel personalViewModel && values [1] is GPAPlanInfoV2Model personalPlanInfo))
                return
                    (personalViewModel.GetAction (personalPlanInfo) !=
                     GPAPlanBillingV2Enum.PlanActionChooseType.CURRENT);
            else if ((values [0] is GPAPlanPricingEnterpriseV2ViewModel enterpriseViewModel && values [1] is GPAPlanInfoV2Model enterprisePlanInfo))
                return
                    (enterpriseViewModel.GetAction (enterprisePlanInfo) !=
                     GPAPlanBillingV2Enum.PlanActionChooseType.CURRENT);
            return GPAPlanBillingV2Enum.PlanActionChooseType.SELECT;
        }

        /// <summary>
        /// ConvertBack throws, so bindings must not write back through this converter.
        /// </summary>
        public object [] ConvertBack (object value, Type [] targetTypes, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException ();
        }
    }
}
