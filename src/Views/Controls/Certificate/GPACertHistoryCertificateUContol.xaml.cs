/*
 * Code-behind for a WPF user control whose only logic keeps the DataGridCertHistory grid in step
 * with the current language. The constructor subscribes to the shared language service's
 * LanguageChanged event, and the handler passes the grid to GPAHelper.RefreshDataGridColumns,
 * logging any exception instead of letting it escape.
 */
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Languages;
using ValleVia.Services;
using ValleVia.ViewModels.Controls.Certificate;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.Certificate
{
    /// <summary>
    /// Interaction logic for GPACertHistoryCertificateUContol.xaml
    /// </summary>
    public partial class GPACertHistoryCertificateUContol : UserControl
    {
        #region Fields

        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPACertHistoryCertificateUContol)));

        #endregion Fields

        #region Constructors

        public GPACertHistoryCertificateUContol()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent so DataGridCertHistory already exists whenever
            // the event fires.
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }

        #endregion Constructors

        #region Events

        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            // A throw here would otherwise reach whatever raised LanguageChanged.
            try
            {
                GPAHelper.RefreshDataGridColumns(DataGridCertHistory);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion Events
    }
}
