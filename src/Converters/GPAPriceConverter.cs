/*
 * Formats either a plan's price or its signature allowance for the chosen billing mode as a
 * whole-number string. The first value must be a BillingMode and the second a GPAPlanInfoV2Model;
 * any other input gives an empty string. The "SignaturePer" parameter switches from prices to
 * signature counts.
 */
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.PlanBillingV2;
using log4net;
using System;
using System.Globalization;
using System.Windows.Data;
using static ValleVia.Enums.GPAPlanBillingV2Enum;

namespace ValleVia.Converters
{
    public class GPAPriceConverter : IMultiValueConverter
    {
        private readonly string PARAM_CONVERT_SIGNATURE_PER = "SignaturePer";

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAPriceConverter)));
       

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2)
                return "";

            var paramConvert = parameter as string;

            // Exact, case-sensitive match; any other parameter, or none, selects price mode.
            bool flagConvertPerSignature = paramConvert == PARAM_CONVERT_SIGNATURE_PER;


            if (values[1] is GPAPlanInfoV2Model plan)
            {
                // A valid plan with no usable billing mode still shows nothing, rather than a
                // zero.
                if (values[0] is not BillingMode billingMode)
                    return "";

                decimal value = 0m;

                if (flagConvertPerSignature)
                {
                    // On-demand reads plan.OnDemand in both modes, so price and signature text are
                    // the same for it.
                    value = billingMode switch
                    {
                        BillingMode.MONTHLY => (decimal)plan.SignaturesPerMonth,
                        BillingMode.YEARLY => (decimal)plan.SignaturesPerYear,
                        BillingMode.ON_DEMAND => plan.OnDemand,
                        _ => 0m
                    };

                    // N0 drops decimals and adds group separators from the current thread culture,
                    // e.g. 1234567.4 shows as "1,234,567" under en-US.
                    return $"{value:N0}";
                }
                else
                {
                    value = billingMode switch
                    {
                        BillingMode.MONTHLY => plan.MonthlyPrice,
                        BillingMode.YEARLY => plan.YearlyPrice,
                        BillingMode.ON_DEMAND => plan.OnDemand,
                        _ => 0m
                    };

                    return $"{value:N0}";

                }
            }
            // Reached when the second value is not a plan, for instance before its binding
            // resolves.
            return "";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
