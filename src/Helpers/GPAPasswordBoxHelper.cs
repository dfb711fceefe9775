using System.Windows;
using Wpf.Ui.Controls;

namespace ValleVia.Helpers;

/// <summary>
/// WPF-UI PasswordBox does not support Binding password property directly
/// and MVVM Pattern does not allow us to access the control via x:Name directly from the view model.
/// This class tackles that limitation by totally encapsulating the functionality in a self-sufficient helper.
/// </summary>
public static class GPAPasswordBoxHelper
{
    /// <summary>
    /// Holds the password as plain text so a view model can bind to it. A change here is pushed
    /// into the PasswordBox, and typing in the box is pushed back here.
    /// </summary>
    public static readonly DependencyProperty BoundPasswordProperty =
        DependencyProperty.RegisterAttached(
            "BoundPassword",
            typeof(string),
            typeof(GPAPasswordBoxHelper),
            new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

    /// <summary>
    /// Setting this to true makes typing in the box flow back into BoundPassword.
    /// </summary>
    public static readonly DependencyProperty BindPasswordProperty =
        DependencyProperty.RegisterAttached(
            "BindPassword",
            typeof(bool),
            typeof(GPAPasswordBoxHelper),
            new PropertyMetadata(false, OnBindPasswordChanged));

    private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is PasswordBox passwordBox)
        {
            // The handler is detached while the box is written, so setting Password does not raise
            // PasswordChanged and write the same value back to this property.
            passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;

            // A null from the binding is treated as an empty password.
            var newValue = e.NewValue as string ?? string.Empty;

            // Writing only when the text differs avoids a needless reset of the box.
            if (passwordBox.Password != newValue)
            {
                passwordBox.Password = newValue;
            }

            // Reattaching here also turns on box-to-property updates whenever BoundPassword
            // changes, even when BindPassword is false.
            passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
        }
    }

    private static void OnBindPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is PasswordBox passwordBox)
        {
            // Remove old handler if needed
            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;
            }

            // Add new handler if binding enabled
            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
            }
        }
    }

    private static void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (sender is PasswordBox passwordBox)
        {
            // This raises OnBoundPasswordChanged, which finds the value already equal and leaves
            // the box alone.
            SetBoundPassword(passwordBox, passwordBox.Password);
        }
    }

    public static void SetBindPassword(DependencyObject obj, bool value) => obj.SetValue(BindPasswordProperty, value);

    public static bool GetBindPassword(DependencyObject obj) => (bool)obj.GetValue(BindPasswordProperty);

    public static void SetBoundPassword(DependencyObject obj, string value) => obj.SetValue(BoundPasswordProperty, value);

    public static string GetBoundPassword(DependencyObject obj) => (string)obj.GetValue(BoundPasswordProperty);
}
