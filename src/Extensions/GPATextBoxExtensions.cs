/*
 * IsFocused attached property that gives keyboard focus to any UIElement when set to true. Setting
 * it to false does nothing. Because only a change fires the callback, focusing again needs the
 * value to go to false and back to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Extensions;

public static class GPATextBoxExtensions
{
    #region Properties
    public static readonly DependencyProperty IsFocusedProperty =
        DependencyProperty.RegisterAttached(
            "IsFocused",
            typeof(bool),
            typeof(GPATextBoxExtensions),
            new UIPropertyMetadata(false, OnIsFocusedChanged));

    public static bool GetIsFocused(DependencyObject obj) => (bool)obj.GetValue(IsFocusedProperty);

    public static void SetIsFocused(DependencyObject obj, bool value) => obj.SetValue(IsFocusedProperty, value);
    #endregion

    #region Callbacks
    private static void OnIsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The Focus call is queued at Input priority instead of run at once, so it happens after
        // the element has finished loading.
        if (d is UIElement textBox && (bool)e.NewValue)
        {
            // Use Dispatcher to set focus only after the control is fully initialized
            textBox.Dispatcher.BeginInvoke(
                new Action(() => textBox.Focus()),
                System.Windows.Threading.DispatcherPriority.Input);
        }
    }
    #endregion
}
