/*
 * Adds an attached EnableClearButton flag for ComboBox. When the flag changes, the box's next
 * Loaded event looks up a template part named PART_ClearButton and wires its Click to reset the
 * selection and text. The template must supply a Button by that name, or nothing is wired.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Helpers
{
    public static class GPAComboBoxHelper
    {
        #region Clear Button
        public static readonly DependencyProperty EnableClearButtonProperty =
            DependencyProperty.RegisterAttached(
                "EnableClearButton",
                typeof(bool),
                typeof(GPAComboBoxHelper),
                new PropertyMetadata(false, OnEnableClearButtonChanged));

        public static void SetEnableClearButton(DependencyObject element, bool value)
            => element.SetValue(EnableClearButtonProperty, value);

        public static bool GetEnableClearButton(DependencyObject element)
            => (bool)element.GetValue(EnableClearButtonProperty);

        private static void OnEnableClearButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ComboBox comboBox)
            {
                // Template parts exist only once the template is applied, hence the wait for
                // Loaded. Loaded can fire more than once, so the handler is removed before it is
                // added, keeping a single subscription.
                comboBox.Loaded += (s, _) =>
                {
                    if (comboBox.Template.FindName("PART_ClearButton", comboBox) is Button btn)
                    {
                        btn.Click -= ClearButton_Click;
                        btn.Click += ClearButton_Click;
                    }
                };
            }
        }

        private static void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.TemplatedParent is ComboBox comboBox)
            {
                // All three are reset: index and item for the selection, and Text for an editable
                // box that may still hold typed text.
                comboBox.SelectedIndex = -1;
                comboBox.SelectedItem = null;
                comboBox.Text = string.Empty;
            }
            else if (sender is Wpf.Ui.Controls.Button ui_btn && ui_btn.TemplatedParent is ComboBox ui_comboBox)
            {
                // Same reset when the sender is the Wpf.Ui button type.
                ui_comboBox.SelectedIndex = -1;
                ui_comboBox.SelectedItem = null;
                ui_comboBox.Text = string.Empty;
            }
        }
        #endregion
    }
}
