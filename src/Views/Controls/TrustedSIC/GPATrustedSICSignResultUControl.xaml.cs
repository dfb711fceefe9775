/*
 * Backs a user control whose constructor only loads the compiled XAML, building its element tree
 * and named elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.TrustedSIC
{
    /// <summary>
    /// Interaction logic for GPATrustedSICSignResultUControl.xaml
    /// </summary>
    public partial class GPATrustedSICSignResultUControl : UserControl
    {
        public GPATrustedSICSignResultUControl()
        {
            InitializeComponent();
        }
    }
}
