/*
 * Code-behind for a loading control that loads its XAML layout. It also declares a static logger
 * named after the type.
 */
using System.Windows.Controls;
using ValleVia.Helpers;
using log4net;

namespace ValleVia.Views.General;

public partial class GPALoadingUControl : UserControl
{
    #region Shared Logger(s)

    private static readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPALoadingUControl)));

    #endregion

    public GPALoadingUControl()
    {
        InitializeComponent();
    }
}
