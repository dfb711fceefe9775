/*
 * Code-behind with no logic beyond building the control from its XAML. The class names no base
 * type here, so it takes the base declared by the XAML-generated part of the partial class.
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
    /// Interaction logic for GPAPlanPricingPlanDetailPayAsGoToNormallUControl.xaml
    /// </summary>
    public partial class GPAPlanPricingPlanDetailPayAsGoToNormallUControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML-defined content and must run before anything uses it.
        /// </summary>
        public GPAPlanPricingPlanDetailPayAsGoToNormallUControl()
        {
            InitializeComponent();
        }
    }
}
