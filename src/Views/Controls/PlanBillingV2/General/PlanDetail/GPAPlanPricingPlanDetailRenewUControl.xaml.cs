/*
 * Code-behind with no logic of its own. The constructor builds the control from its XAML, and the
 * base type comes from the XAML-generated part of this partial class.
 */
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Languages;
using ValleVia.Services;
using ValleVia.ViewModels.Controls.PlanBillingV2.General.PlanDetail;
using log4net;
using Microsoft.Extensions.DependencyInjection;

namespace ValleVia.Views.Controls.PlanBillingV2.General.PlanDetail
{
    /// <summary>
    /// Interaction logic for GPAPlanPricingPlanDetailRenewUControl.xaml
    /// </summary>
    public partial class GPAPlanPricingPlanDetailRenewUControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML-defined content before the control is used.
        /// </summary>
        public GPAPlanPricingPlanDetailRenewUControl()
        {
            InitializeComponent();
        }
    }
}
