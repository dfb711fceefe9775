/*
 * Backs a user control that has no logic of its own in this class; the constructor only loads its
 * XAML.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace ValleVia.Views.Controls.TrustedSIC
{
    /// <summary>
    /// Interaction logic for GPATrustedSICSignInfoUControl.xaml
    /// </summary>
    public partial class GPATrustedSICSignInfoUControl : UserControl
    {
        public GPATrustedSICSignInfoUControl()
        {
            // InitializeComponent builds the element tree from the compiled markup and connects
            // its named elements.
            InitializeComponent();
        }
    }
}
