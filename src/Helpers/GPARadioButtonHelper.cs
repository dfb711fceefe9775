/*
 * When true on a RadioButton, this attached boolean stops a left click on an already checked
 * button from reaching the button, so clicking a checked option again changes nothing. Setting it
 * true subscribes the preview mouse handler, and setting it false removes that handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValleVia.Helpers;

public static class GPARadioButtonHelper
{
    public static readonly DependencyProperty EnabledProperty =
        DependencyProperty.RegisterAttached(
            "NoRecheckAgainEnabled",
            typeof(bool),
            typeof(GPARadioButtonHelper),
            new PropertyMetadata(false, OnNoRecheckAgainEnabledChanged));

    public static void SetNoRecheckAgainEnabled(DependencyObject obj, bool value)
    {
        obj.SetValue(EnabledProperty, value);
    }

    public static bool GetNoRecheckAgainEnabled(DependencyObject obj)
    {
        return (bool)obj.GetValue(EnabledProperty);
    }

    private static void OnNoRecheckAgainEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is RadioButton radio)
        {
            if ((bool)e.NewValue == true)
            {
                radio.PreviewMouseLeftButtonDown += RadioButton_OnPreviewMouseLeftButtonDown;
            }
            else
            {
                radio.PreviewMouseLeftButtonDown -= RadioButton_OnPreviewMouseLeftButtonDown;
            }
        }
    }

    private static void RadioButton_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is RadioButton radio)
        {
            if (radio.IsChecked.GetValueOrDefault())
            {
                // Marking the tunnelling preview event handled stops the click before the button's
                // own click processing runs; unchecked buttons are left alone and check normally.
                e.Handled = true;
            }
        }
    }
}
