/*
 * Keeps the selected account-type plan in view. When the list finishes loading with an item
 * already selected, it scrolls that item into view. The mouse-down handler catches and logs any
 * exception.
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
/// Interaction logic for GPAListViewAccountTypeBuyPlanUControl.xaml
/// </summary>
public partial class GPAListViewAccountTypeBuyPlanUControl : UserControl
{
    private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAListViewAccountTypeBuyPlanUControl)));

    public GPAListViewAccountTypeBuyPlanUControl()
    {
        InitializeComponent();
    }

    private void LvEnterprise_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        try
        {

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
                // Scrolling is queued at Loaded priority so it runs once layout has settled. The
                // selected item is read again when the callback runs. If nothing is selected,
                // nothing is queued.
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
