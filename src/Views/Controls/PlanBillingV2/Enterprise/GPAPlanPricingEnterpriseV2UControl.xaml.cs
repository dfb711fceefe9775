/*
 * Code-behind for a WPF user control that closes a loading indicator after the control has loaded.
 * On Loaded it waits two seconds and then calls CloseLoadingAsync, imported statically from
 * GPAHelper.
 */
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Languages;
using ValleVia.Services;
using ValleVia.ViewModels.Controls.PlanBillingV2.Enterprise;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static ValleVia.Helpers.GPAHelper;

namespace ValleVia.Views.Controls.PlanBillingV2.Enterprise
{
    /// <summary>
    /// Interaction logic for GPAPlanPricingEnterpriseV2UControl.xaml
    /// </summary>
    public partial class GPAPlanPricingEnterpriseV2UControl : UserControl
    {
        public GPAPlanPricingEnterpriseV2UControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The async void handler lets WPF continue after Loaded returns. Any exception from the
        /// awaited calls is raised on the dispatcher rather than caught here.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Fixed 2000 ms pause before closing the loading indicator, independent of when the
            // content actually finishes.
            await Task.Delay(2000);
            await CloseLoadingAsync();
        }
    }
}
