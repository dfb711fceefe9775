/*
 * Markup extension that yields a Brush from the first source that is set. A DirectBrush wins, then
 * an enum colour, then HexOrResource. A HexOrResource starting with '#' is parsed as a colour; any
 * other text is looked up as an application resource. If nothing resolves, it returns a
 * transparent brush.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using ValleVia.Enums;

namespace ValleVia.Extensions;

[MarkupExtensionReturnType(typeof(Brush))]
public class GPAColorExtension : MarkupExtension
{
    public GPAGUIEnum.HexColorCode? GPAColorCodeHex { get; set; }
    public string? HexOrResource { get; set; }
    public Brush? DirectBrush { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // Direct brush takes priority
        if (DirectBrush != null)
            return DirectBrush;

        // Using predefined enum
        if (GPAColorCodeHex is not null)
        {
            string hex = GPAColorCodeHex.Value.GetDescription();  // get hex string inside enum attribute
            return (SolidColorBrush)new BrushConverter().ConvertFromString(hex)!;
        }

        // Try raw hex or application resource fallback
        if (!string.IsNullOrWhiteSpace(HexOrResource))
        {
            if (HexOrResource.StartsWith("#"))
            {
                return (SolidColorBrush)new BrushConverter().ConvertFromString(HexOrResource)!;
            }

            // A resource that is missing or is not a Brush falls through to the transparent
            // default.
            if (Application.Current.TryFindResource(HexOrResource) is Brush resourced)
                return resourced;
        }

        // Default fallback (prevents crashing)
        return Brushes.Transparent;
    }
}
