/*
 * Code-behind for the signing history view. It rebuilds the history DataGrid's columns through
 * GPAHelper.RefreshDataGridColumns on load and again whenever the shared language service raises
 * LanguageChanged. It also opens a button's context menu when the button is clicked. Every handler
 * logs exceptions instead of rethrowing them.
 */
using ValleVia.Helpers;
using ValleVia.Services;
using log4net;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.Certificate
{
    /// <summary>
    /// Interaction logic for GPASigningHistorryCertificateUControl.xaml
    /// </summary>
    public partial class GPASigningHistorryCertificateUControl : UserControl
    {
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPASigningHistorryCertificateUControl)));

        public GPASigningHistorryCertificateUControl()
        {
            InitializeComponent();
            // The handler is attached to the singleton service in the constructor, so column
            // refreshes follow each language change for as long as this control stays subscribed.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        private void BtnOptionsInvitation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;

                if (btn != null)
                {
                    // A button with no ContextMenu throws here, and the catch below only logs it.
                    btn.ContextMenu.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first refresh runs on Loaded, after the grid is built, so the columns match
                // the language in effect at that moment.
                GPAHelper.RefreshDataGridColumns(DataGridHistorySigning);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            try
            {
                GPAHelper.RefreshDataGridColumns(DataGridHistorySigning);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
