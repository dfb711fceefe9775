/*
 * Code-behind for an enterprise invitation ListView that, once the list loads, scrolls its
 * already-selected item into view. The scroll is posted to the dispatcher rather than run at once,
 * and any exception is logged through the class's logger.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ValleVia.Views.Dialogs.Auth;

/// <summary>
/// Interaction logic for GPAEnterpriseInvitationUControl.xaml
/// </summary>
public partial class GPAEnterpriseInvitationUControl : UserControl
{
    private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(Helpers.GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAEnterpriseInvitationUControl)));
    public GPAEnterpriseInvitationUControl()
    {
        InitializeComponent();
    }

    private void LvEnterpriseInvitation_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is ListView lv)
            {
                if (lv.SelectedItem != null)
                {
                    // Posting at Loaded priority lets layout finish first, so ScrollIntoView has
                    // item containers to work with; SelectedItem is read again when the callback
                    // runs.
                    lv.Dispatcher.BeginInvoke(
                        DispatcherPriority.Loaded,
                        new Action(() => lv.ScrollIntoView(lv.SelectedItem))
                    );
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    private void LvEnterpriseInvitation_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }
}
