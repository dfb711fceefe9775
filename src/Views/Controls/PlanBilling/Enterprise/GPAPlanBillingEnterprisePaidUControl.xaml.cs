/*
 * Code-behind that only loads the control's XAML content in its constructor; the class holds no
 * state and handles no events.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBilling.Enterprise
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingEnterprisePaidUControl.xaml
    /// </summary>
    public partial class GPAPlanBillingEnterprisePaidUControl : UserControl
    {
        public GPAPlanBillingEnterprisePaidUControl()
        {
            InitializeComponent();
        }
    }
}
