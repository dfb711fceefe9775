/*
 * Loads the invoice details layout from XAML and defines no handlers, so the imported logging and
 * helper namespaces go unused here.
 */
using ValleVia.Enums;
using ValleVia.Helpers;
using log4net;
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.Views.Dialogs.PlanBillingV2
{
    /// <summary>
    /// Interaction logic for GPAPlanBillingInvoiceDetailsV2UControl.xaml
    /// </summary>
    public partial class GPAPlanBillingInvoiceDetailsV2UControl : UserControl
    {
        public GPAPlanBillingInvoiceDetailsV2UControl()
        {
            InitializeComponent();
        }
    }
}
