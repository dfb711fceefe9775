using ValleVia.Helpers;
using ValleVia.Services;
using System;
using System.Windows.Controls;

namespace ValleVia.Views.Controls.PlanBilling;

public partial class GPAMainPlanBillingUControl : UserControl
{
    /// <summary>
    /// Hosts the billing history grid and keeps its column headers in the current language for as
    /// long as the language service raises LanguageChanged.
    /// </summary>
    public GPAMainPlanBillingUControl()
    {
        InitializeComponent();

        // Subscribe to language change event
        GPALanguageService.Instance.LanguageChanged += OnLanguageChanged;
    }

    private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        // Refresh column headers on first load to ensure correct language.
        GPAHelper.RefreshDataGridColumns(DataGridHistoryBillings);
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // Refresh DataGrid column headers when language changes.
        try
        {
            // An exception here is written to debug output and swallowed, so a failed header
            // refresh never escapes the event handler.
            GPAHelper.RefreshDataGridColumns(DataGridHistoryBillings);
        }
        catch (Exception ex)
        {
            // Log any language refresh errors.
            System.Diagnostics.Debug.WriteLine($"Error refreshing DataGrid columns in main ucontrol: {ex.Message}");
        }
    }
}
