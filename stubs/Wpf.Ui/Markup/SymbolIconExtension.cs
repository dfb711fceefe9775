// Stand-in for the WPF-UI library (Wpf.Ui.Markup): {ui:SymbolIcon Name} makes a SymbolIcon.
using System.Windows.Markup;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Markup;

[MarkupExtensionReturnType(typeof(SymbolIcon))]
public class SymbolIconExtension : MarkupExtension
{
    public SymbolIconExtension(SymbolRegular symbol) => Symbol = symbol;

    [ConstructorArgument("symbol")]
    public SymbolRegular Symbol { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider) => new SymbolIcon(Symbol);
}
