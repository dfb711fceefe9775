/*
 * Defines the attached WPF property CustomAppearance, typed as the Appearance enum with a default
 * of Appearance.DEFAULT. The Get and Set accessors read and write it on any DependencyObject.
 * AsAppearance returns its argument unchanged.
 */
using System.Windows;
using static ValleVia.Enums.GPAGUIEnum;

namespace ValleVia.Helpers;

public static class GPAAppearanceHelper
{
    public static Appearance AsAppearance(Appearance appearance)
    {
        return appearance;
    }

    public static readonly DependencyProperty CustomAppearanceProperty = DependencyProperty
        .RegisterAttached("CustomAppearance", typeof(Appearance), typeof(GPAAppearanceHelper), new PropertyMetadata(Appearance.DEFAULT));

    public static void SetCustomAppearance(DependencyObject element, Appearance value) =>
        element.SetValue(CustomAppearanceProperty, value);

    public static Appearance GetCustomAppearance(DependencyObject element) =>
        (Appearance)element.GetValue(CustomAppearanceProperty);
}
