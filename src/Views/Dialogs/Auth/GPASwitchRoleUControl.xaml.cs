/*
 * Keeps the personal and enterprise role lists mutually exclusive. A mouse press on one list
 * clears any selection in the other. Preview (tunnelling) events are used, so the clearing runs
 * before the pressed list handles the click and selects the new item. When the enterprise list
 * loads, an entry that is already selected is scrolled into view. Each handler logs exceptions
 * instead of letting them escape the UI event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValleVia.Helpers;
using Wpf.Ui.Controls;

namespace ValleVia.Views.Dialogs.Auth
{
    /// <summary>
    /// Interaction logic for GPASwitchRoleUControl.xaml
    /// </summary>
    public partial class GPASwitchRoleUControl : UserControl
    {
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPASwitchRoleUControl)));

        public GPASwitchRoleUControl()
        {
            InitializeComponent();
        }

        private void LvPersonal_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // If the enterprise list has no selection, there is nothing to clear and the call
                // is skipped.
                if (LvEnterprise != null && LvEnterprise.SelectedItem != null)
                {
                    LvEnterprise.UnselectAll();
                }
            }
            catch (Exception ex) { 
                Logger.Error(ex); 
            }       
        }

        /// <summary>
        /// This handler reacts to any mouse button, while the personal list's handler reacts only
        /// to the left button.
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
            catch (Exception ex) { 
                Logger.Error(ex); 
            }
        }

        private void LvEnterprise_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var lv = sender as System.Windows.Controls.ListView;
             
                // Item containers may not be generated yet when Loaded fires, so the scroll is
                // queued at Loaded priority rather than run at once.
                if (lv?.SelectedItem != null)
                {
                    // Ensure container is realized, then bring it into view
                    lv.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        lv.ScrollIntoView(lv.SelectedItem);
                    }), System.Windows.Threading.DispatcherPriority.Loaded);
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
