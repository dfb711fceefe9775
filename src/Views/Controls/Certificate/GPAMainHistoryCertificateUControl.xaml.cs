/*
 * Code-behind for the certificate history view. Its only logic keeps the NavigationView highlight
 * matched to the page that was navigated to. Any exception is written to a log4net logger named
 * after the type instead of being rethrown.
 */
using Wpf.Ui.Controls;

namespace ValleVia.Views.Controls.Certificate
{
    /// <summary>
    /// Interaction logic for GPAMainHistoryCertificateUControl.xaml
    /// </summary>
    public partial class GPAMainHistoryCertificateUControl : System.Windows.Controls.UserControl
    {
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(ValleVia.Helpers.GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAMainHistoryCertificateUControl)));

        public GPAMainHistoryCertificateUControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears every menu item, then activates the one whose TargetPageType equals the
        /// navigated page's type; with no match none stays active.
        /// </summary>
        private void NavViewHistoryCert_Navigated(NavigationView sender, NavigatedEventArgs args)
        {
            NavigationView navigationView = sender;

            try
            {
                // A null sender returns at once, before any item is changed.
                if (sender == null)
                {
                    return;
                }

                foreach (var item in navigationView.MenuItems.OfType<NavigationViewItem>())
                {
                    item.IsActive = false;
                }

                // A null args.Page makes the predicate false for every item, so after the reset
                // above no item is active.
                NavigationViewItem matchedMenuItem = navigationView.MenuItems.OfType<NavigationViewItem>()
                                                .FirstOrDefault(i => args.Page != null && i.TargetPageType == args.Page.GetType());

                if (matchedMenuItem != null)
                {
                    matchedMenuItem.IsActive = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
