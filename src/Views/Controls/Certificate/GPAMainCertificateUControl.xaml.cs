/*
 * Code-behind for a certificate area built around a NavigationView, keeping item highlight state
 * in step with navigation and routing a few clicks. On navigation, every menu item is made
 * inactive and the one whose TargetPageType matches the page type is activated, while footer items
 * are made inactive on both selection and navigation. Preview mouse handlers stop presses on an
 * already active item and send wallet icon presses to the view model's command. Most handlers
 * catch any exception and write it to the class logger instead of letting it reach the dispatcher.
 */
using ValleVia.ViewModels.Controls.Certificate;
using log4net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValleVia.Helpers;
using Wpf.Ui.Controls;

namespace ValleVia.Views.Controls.Certificate
{
    /// <summary>
    /// Interaction logic for GPAMainCertificateUControl.xaml
    /// </summary>
    public partial class GPAMainCertificateUControl : UserControl
    {
        /// <summary>
        /// The logger is named from this type through GPAAssemblyHelper.RemoveNamespaceFromType,
        /// and every catch block in the class writes to it.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAMainCertificateUControl)));

        /// <summary>
        /// An empty, collapsed NavigationViewItem tagged "DummyItem", built once in the
        /// constructor.
        /// </summary>
        private NavigationViewItem _dummyItem;

        public GPAMainCertificateUControl()
        {
            try
            {
                InitializeComponent();

                // Built after InitializeComponent inside the same try, so a failure while loading
                // the XAML leaves this field null and is only logged.
                _dummyItem = new NavigationViewItem
                {
                    Content = string.Empty,
                    Visibility = Visibility.Collapsed,
                    Tag = "DummyItem"
                };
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
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// When the new selection is a NavigationViewItem, every footer item is made inactive;
        /// other selections change nothing.
        /// </summary>
        private void CertNavView_SelectionChanged(NavigationView sender, RoutedEventArgs args)
        {
            NavigationView navigationView = sender;

            try
            {
                if (sender == null)
                {
                    return;
                }

                if (sender.SelectedItem is NavigationViewItem navItem)
                {
                    // A null Tag becomes an empty string.
                    string tag = navItem.Tag?.ToString() ?? string.Empty;

                    foreach (NavigationViewItem item in navigationView.FooterMenuItems.OfType<NavigationViewItem>())
                    {
                        item.IsActive = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Menu items and footer items are reset in two separate passes, so footer state never
        /// depends on the menu item matched.
        /// </summary>
        private void CertNavView_Navigated(NavigationView sender, NavigatedEventArgs args)
        {
            NavigationView navigationView = sender;

            try
            {
                if (sender == null)
                {
                    return;
                }

                foreach (var item in navigationView.MenuItems.OfType<NavigationViewItem>())
                {
                    item.IsActive = false;
                }

                // Matching compares TargetPageType with the navigated page type; when nothing matches,
                // every menu item stays inactive.
                NavigationViewItem matchedMenuItem = navigationView.MenuItems.OfType<NavigationViewItem>()
                                                .FirstOrDefault(i => args.Page != null && i.TargetPageType == args.Page.GetType());

                if (matchedMenuItem != null)
                {
                    matchedMenuItem.IsActive = true;
                }

                // All footer items end up inactive after every navigation.
                foreach (var item in navigationView.FooterMenuItems.OfType<NavigationViewItem>())
                {
                    item.IsActive = false;
                }
                
                NavigationViewItem matchedFooterMenuItem = navigationView.FooterMenuItems.OfType<NavigationViewItem>()
                                                                  .FirstOrDefault(i => i.TargetPageType == args.GetType());

                if (matchedFooterMenuItem != null)
                {
                    matchedFooterMenuItem.IsActive = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void CertNavView_PaneOpened(NavigationView sender, RoutedEventArgs args)
        {
            try
            {
                if (sender == null)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void CertNavView_PaneClosed(NavigationView sender, RoutedEventArgs args)
        {
            try
            {
                if (sender == null)
                {
                    return;
                }                
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Marking the tunnelling press as handled stops it before the item acts on it, so pressing
        /// the current item does not navigate to it again; presses on inactive items pass through.
        /// </summary>
        private void NaviItemHistoryCert_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is NavigationViewItem navigationViewItem)
            {
                if (navigationViewItem.IsActive)
                {
                    e.Handled = true;
                }
            }
        }

        private void CerNaviTiemPlanSignatures_Click(object sender, RoutedEventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// The wallet icon sits inside the plan footer item and runs the item's guarded
        /// plan-and-billing command itself; the press is then handled, so the item does not run it
        /// again. With no matching DataContext nothing happens.
        /// </summary>
        private void WalletIcon_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                GPAMainCertViewModel viewModel = this.DataContext as GPAMainCertViewModel; // là nơi bạn cấu hình thực thể lớp GPAMainCertViewModel cho UserControl này
                viewModel?.NavigatePlanAndBillingV2Command.Execute(null);
                // Handled is true only when the command ran; with no matching view model the press
                // is left unhandled and continues to the footer item.
                e.Handled = viewModel != null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
