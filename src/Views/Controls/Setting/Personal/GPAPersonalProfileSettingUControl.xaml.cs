/*
 * Code-behind for a XAML user control that builds its markup-declared element tree on
 * construction. It also holds a log4net logger named after the class with its namespace removed.
 */
using ValleVia.Helpers;
using ValleVia.Services;
using log4net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace ValleVia.Views.Controls.Setting.Personal
{
    /// <summary>
    /// Interaction logic for GPAPersonalProfileSettingUControl.xaml
    /// </summary>
    public partial class GPAPersonalProfileSettingUControl : UserControl
    {
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(MethodBase.GetCurrentMethod()!.DeclaringType!));
        
        public GPAPersonalProfileSettingUControl()
        {
            InitializeComponent();
        }
    }
}
