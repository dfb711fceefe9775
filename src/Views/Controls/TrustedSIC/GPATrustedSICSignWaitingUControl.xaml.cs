/*
 * Backs a user control with no logic in this class; the constructor loads the compiled XAML and
 * connects its named elements.
 */
using System.Windows;
using System.Windows.Controls;
using Image = System.Windows.Controls.Image;

namespace ValleVia.Views.Controls.TrustedSIC
{
    /// <summary>
    /// Interaction logic for GPATrustedSICSignWaitingUControl.xaml
    /// </summary>
    public partial class GPATrustedSICSignWaitingUControl : UserControl
    {
		public GPATrustedSICSignWaitingUControl()
        {
            InitializeComponent();
        }
    }
}
