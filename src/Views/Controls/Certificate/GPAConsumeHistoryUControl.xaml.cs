/*
 * Code-behind for a WPF user control that refreshes the DataGridHistoryConsume grid's columns at
 * two points: when the control loads and whenever the shared language service raises
 * LanguageChanged. Both handlers hand the grid to GPAHelper.RefreshDataGridColumns and log
 * failures through Logger rather than rethrowing. The constructor must run InitializeComponent
 * before subscribing, since the handler reads the grid field that InitializeComponent assigns.
 */
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Languages;
using ValleVia.Services;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;
using System.Windows;
using System;

namespace ValleVia.Views.Controls.Certificate
{
    /// <summary>
    /// Interaction logic for GPAConsumeHistoryUControl.xaml
    /// </summary>
    public partial class GPAConsumeHistoryUControl : UserControl
    {
        #region Fields

        /// <summary>
        /// The log4net logger name comes from GPAAssemblyHelper.RemoveNamespaceFromType applied to
        /// this type.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAConsumeHistoryUControl)));

        #endregion Fields

        #region Constructors

        public GPAConsumeHistoryUControl()
        {
            InitializeComponent();
            GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
        }
        #endregion Constructors

        #region Events

        /// <summary>
        /// Runs the same refresh on load, so the columns match the language already active before
        /// any LanguageChanged arrives.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GPAHelper.RefreshDataGridColumns(DataGridHistoryConsume);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                GPAHelper.RefreshDataGridColumns(DataGridHistoryConsume);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion Events
    }
}
