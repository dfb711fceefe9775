/*
 * Shows personal and enterprise account types in two lists, LvPersonal and LvEnterprise. Pressing
 * the mouse on either list clears the other list's selection, so a mouse pick leaves a choice in
 * only one list. When the enterprise list loads with a selection, the selected item is scrolled
 * into view. Each handler catches and logs its own exceptions.
 */
using ValleVia.Constants;
using ValleVia.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ValleVia.Views.General.ChooseAccountType;

/// <summary>
/// Interaction logic for GPAListViewAccountTypeUControl.xaml
/// </summary>
public partial class GPAListViewAccountTypeUControl : UserControl
{
    private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAListViewAccountTypeUControl)));

    public GPAListViewAccountTypeUControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// This is a Preview (tunnelling) handler, so the enterprise selection is cleared before the
    /// personal list processes the click and selects its new item.
    /// </summary>
    private void LvPersonal_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (LvEnterprise != null && LvEnterprise.SelectedItem != null)
            {
                LvEnterprise.UnselectAll();
            }

        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }

    }

    /// <summary>
    /// This mirrors the personal handler: the personal selection is cleared before the enterprise
    /// list takes the click.
    /// </summary>
    private void LvEnterprise_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (LvPersonal != null && LvPersonal.SelectedItem != null)
            {
                LvPersonal.UnselectAll();
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }

    }

    private void LvEnterprise_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // Đợi ListView load xong rồi mới scroll
            if (sender is ListView lv && lv?.SelectedItem != null)
            {
                // The callback is deferred to Loaded priority so the scroll runs after layout.
                // Calling ScrollIntoView earlier may find the item not yet realised.
                lv.Dispatcher.BeginInvoke(() =>
                {
                    lv.ScrollIntoView(lv.SelectedItem);
                }, DispatcherPriority.Loaded);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }

    }
}
