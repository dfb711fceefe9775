/*
 * Defines an attached boolean property. When it changes to true on a UserControl, the control gets
 * a handler that also runs for already-handled events and marks Validation.Error events raised by
 * the control itself as handled, so they stop bubbling to ancestors. Errors from child elements
 * pass through.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace ValleVia.Helpers
{
    public static class GPAValidationHelper
    {
        public static readonly DependencyProperty SuppressValidationProperty = DependencyProperty.RegisterAttached("SuppressValidation", typeof(bool), typeof(GPAValidationHelper), new PropertyMetadata(false, OnChanged));

        public static bool GetSuppressValidation(DependencyObject obj) => (bool)obj.GetValue(SuppressValidationProperty);

        public static void SetSuppressValidation(DependencyObject obj, bool value) => obj.SetValue(SuppressValidationProperty, value);

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Other element types, and changes to false, add nothing.
            if (d is UserControl uc && (bool)e.NewValue)
            {
                uc.AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>((s, args) =>
                {
                    if (args.Source == uc) args.Handled = true;
                }), true);
            }
        }
    }
}
