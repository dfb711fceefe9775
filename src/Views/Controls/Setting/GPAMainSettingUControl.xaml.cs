/*
 * Code-behind for a settings screen built around a NavigationView. After each navigation it clears
 * the active flag on every menu and footer item. It then marks as active the first item in each
 * list whose TargetPageType equals the type of the page just shown. Failures while building the
 * control or syncing the selection are logged instead of thrown.
 */
using ValleVia.Helpers;
using ValleVia.Services;
using System.Collections.Concurrent;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace ValleVia.Views.Controls.Setting
{
    /// <summary>
    /// Interaction logic for GPAMainSettingUControl.xaml
    /// </summary>
    public partial class GPAMainSettingUControl : UserControl
    {
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(MethodBase.GetCurrentMethod()!.DeclaringType!));

        public GPAMainSettingUControl()
        {
            try
            {
                // An exception while loading the markup is logged and swallowed, so construction
                // still returns the control.
                InitializeComponent();
            }
            catch (Exception oEx)
            {
                Logger.Error(oEx);
            }
        }

        private void SettingNavView_Navigated(NavigationView sender, NavigatedEventArgs args)
        {
            try
            {
                if (sender == null)
                    return;

                NavigationView navigationView = sender;
                // This is null when args.Page is null. In that case only an item whose
                // TargetPageType is also null would match and be marked active.
                Type? pageType = args.Page?.GetType();

                // Clear selection from all MenuItems
                foreach (var menuItem in navigationView.MenuItems.OfType<NavigationViewItem>())
                {
                    // Clearing every item first leaves at most one main menu item active once the
                    // match below is applied.
                    menuItem.IsActive = false;
                }

                // FirstOrDefault takes only the first item whose page type matches. If two items
                // target the same page, the later one stays inactive.
                var selectedItem = navigationView.MenuItems.OfType<NavigationViewItem>()
                    .FirstOrDefault(i => i.TargetPageType == pageType);

                if (selectedItem != null)
                {
                    selectedItem.IsActive = true;
                }

                // Clear selection from all FooterMenuItems
                foreach (var footerItem in navigationView.FooterMenuItems.OfType<NavigationViewItem>())
                {
                    footerItem.IsActive = false;
                }

                var selectedFooterItem = navigationView.FooterMenuItems.OfType<NavigationViewItem>()
                    .FirstOrDefault(i => i.TargetPageType == pageType);

                if (selectedFooterItem != null)
                {
                    selectedFooterItem.IsActive = true;
                }
            }
            catch (Exception oEx)
            {
                Logger.Error(oEx);
            }
        }

        private void SettingNavView_PaneClosed(NavigationView sender, RoutedEventArgs args)
        {
        }

        private void SettingNavView_PaneOpened(NavigationView sender, RoutedEventArgs args)
        {
        }

        private void SettingNavView_SelectionChanged(NavigationView sender, RoutedEventArgs args)
        {
            try
            {
                if (sender.SelectedItem is NavigationViewItem item)
                {
                    string tag = item.Tag?.ToString() ?? string.Empty;
                }
            }
            catch (Exception oEx)
            {
                Logger.Error(oEx);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

            }
            catch (Exception oEx)
            {
                Logger.Error(oEx);
            }
        }
    }
}
