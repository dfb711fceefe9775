/*
 * Maps a ControlAppearance set as an attached property on a WPF UI TextBox to a named brush in the
 * application resources, then applies it as the text foreground. All the work happens in the
 * change callback, so a brush is applied only when the value actually changes; a TextBox left at
 * the default Primary keeps its own foreground.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Wpf.Ui.Controls;
using TextBox = Wpf.Ui.Controls.TextBox;

namespace ValleVia.Helpers
{
    public class GPATextBoxAppearanceHelper
    {
        public static readonly DependencyProperty AppearanceProperty =
            DependencyProperty.RegisterAttached(
                "Appearance",
                typeof(ControlAppearance),
                typeof(GPATextBoxAppearanceHelper),
                new PropertyMetadata(ControlAppearance.Primary, OnAppearanceChanged)
            );

        public static ControlAppearance GetAppearance(TextBox obj)
            => (ControlAppearance)obj.GetValue(AppearanceProperty);

        public static void SetAppearance(TextBox obj, ControlAppearance value)
            => obj.SetValue(AppearanceProperty, value);

        /// <summary>
        /// Returns early for any target that isn't the WPF UI TextBox, so attaching it elsewhere
        /// has no effect.
        /// </summary>
        private static void OnAppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBox tb)
                return;

            ControlAppearance appearance = (ControlAppearance)e.NewValue;

            // Any value not listed falls back to the primary text brush key.
            string key = appearance switch
            {
                ControlAppearance.Primary => "TextFillColorPrimaryBrush",
                ControlAppearance.Secondary => "TextFillColorSecondaryBrush",
                ControlAppearance.Info => "ControlFillColorInfoBrush", // bluish
                ControlAppearance.Dark => "ControlFillColorDarkBrush", // darkish
                ControlAppearance.Light => "ControlFillColorLightBrush", // lightish
                ControlAppearance.Danger => "ControlFillColorDangerBrush", // red
                ControlAppearance.Success => "ControlFillColorSuccessBrush", // green
                ControlAppearance.Caution => "ControlFillColorCautionBrush", // yellow
                ControlAppearance.Transparent => "ControlFillColorTransparentBrush", // trans
                _ => "TextFillColorPrimaryBrush"
            };

            // The lookup covers only application-level resources; if the key is missing or doesn't
            // hold a Brush, the existing Foreground is kept.
            if (Application.Current.Resources[key] is Brush brush)
                tb.Foreground = brush;
        }

    }
}
