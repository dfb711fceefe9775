/*
 * Loads the control's XAML layout through InitializeComponent and adds no handlers, fields or
 * state of its own.
 */
using System.Windows.Controls;

namespace ValleVia.Views.Dialogs.PlanBillingV2
{
    /// <summary>
    /// Interaction logic for GPAPlanBillinglEditV2UControl.xaml
    /// </summary>
    public partial class GPAPlanBillinglEditV2UControl : UserControl
    {
        public GPAPlanBillinglEditV2UControl()
        {
            this.InitializeComponent();
        }
    }
}
