/*
 * Attached behaviors for DatePicker: a clear button that resets the date, opening the calendar
 * popup when the text box is clicked, and setting the popup calendar's language. The first two
 * wait for Loaded, find named parts in the control template and hook their mouse events. The
 * language properties build a Calendar style derived from a shared resource and assign it as
 * CalendarStyle. CalendarLanguage also hooks CalendarOpened, so that once a style exists, later
 * openings reapply the template and toggle SelectedDate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;

namespace ValleVia.Helpers
{
    public static class GPADatePickerHelper
    {
        #region Clear Button
        public static readonly DependencyProperty EnableClearButtonProperty =
            DependencyProperty.RegisterAttached(
                "EnableClearButton",
                typeof(bool),
                typeof(GPADatePickerHelper),
                new PropertyMetadata(false, OnEnableClearButtonChanged));

        public static void SetEnableClearButton(DependencyObject element, bool value)
            => element.SetValue(EnableClearButtonProperty, value);

        public static bool GetEnableClearButton(DependencyObject element)
            => (bool)element.GetValue(EnableClearButtonProperty);

        private static void OnEnableClearButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DatePicker dp) return;

            // Removing before adding keeps one handler when Loaded fires again, for example when
            // the picker re-enters the visual tree.
            dp.Loaded += (_, _) =>
            {
                if (dp.Template.FindName("PART_ClearButton", dp) is FrameworkElement clearBtn)
                {
                    clearBtn.PreviewMouseLeftButtonDown -= ClearButton_PreviewMouseLeftButtonDown;
                    clearBtn.PreviewMouseLeftButtonDown += ClearButton_PreviewMouseLeftButtonDown;
                }
            };
        }

        private static void ClearButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled in the tunneling phase stops it here, so handlers further
            // along the route do not receive it.
            e.Handled = true;

            if (sender is FrameworkElement btn && btn.TemplatedParent is DatePicker dp)
            {
                // The template's text box is also emptied and its selection collapsed, which
                // covers text that was typed but not yet parsed into a date.
                dp.SelectedDate = null;
                dp.IsDropDownOpen = false;

                // Clear internal TextBox safely
                if (dp.Template.FindName("PART_TextBox", dp) is DatePickerTextBox tb)
                {
                    tb.Text = null;
                    tb.SelectionLength = 0;
                }
            }
        }
        #endregion

        #region Open On TextBox Click
        public static readonly DependencyProperty EnableOpenOnTextBoxClickProperty =
            DependencyProperty.RegisterAttached(
                "EnableOpenOnTextBoxClick",
                typeof(bool),
                typeof(GPADatePickerHelper),
                new PropertyMetadata(false, OnEnableOpenOnTextBoxClickChanged));

        public static void SetEnableOpenOnTextBoxClick(DependencyObject element, bool value)
            => element.SetValue(EnableOpenOnTextBoxClickProperty, value);

        public static bool GetEnableOpenOnTextBoxClick(DependencyObject element)
            => (bool)element.GetValue(EnableOpenOnTextBoxClickProperty);

        private static void OnEnableOpenOnTextBoxClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DatePicker dp) return;

            dp.Loaded += (_, _) =>
            {
                // Uses the same PART_TextBox name as the clear handler.
                if (dp.Template.FindName("PART_TextBox", dp) is DatePickerTextBox tb)
                {
                    tb.PreviewMouseLeftButtonDown -= TextBox_PreviewMouseLeftButtonDown;
                    tb.PreviewMouseLeftButtonDown += TextBox_PreviewMouseLeftButtonDown;
                }
            };
        }

        private static void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DatePickerTextBox tb && tb.TemplatedParent is DatePicker dp)
            {
                // Handling the press keeps the text box from placing a caret; the click only opens
                // the popup.
                e.Handled = true;
                dp.IsDropDownOpen = true;
            }
        }

        #endregion

        #region PopupLanguage
        /// <summary>
        /// Applied once, when the value changes; null or whitespace values are ignored and leave
        /// the current calendar style in place.
        /// </summary>
        public static readonly DependencyProperty PopupLanguageProperty =
            DependencyProperty.RegisterAttached(
                "PopupLanguage",
                typeof(string),
                typeof(GPADatePickerHelper),
                new PropertyMetadata(null, OnPopupLanguageChanged));

        public static void SetPopupLanguage(DependencyObject element, string value)
            => element.SetValue(PopupLanguageProperty, value);

        public static string GetPopupLanguage(DependencyObject element)
            => (string)element.GetValue(PopupLanguageProperty);

        private static void OnPopupLanguageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DatePicker dp) return;

            string lang = e.NewValue as string;
            if (string.IsNullOrWhiteSpace(lang)) return;

            ApplyCalendarLanguage(dp, lang);
        }
        #endregion

        #region CalendarLanguage

        /// <summary>
        /// Unlike PopupLanguage, this also hooks CalendarOpened and passes the new value on even
        /// when it is null.
        /// </summary>
        public static readonly DependencyProperty CalendarLanguageProperty =
            DependencyProperty.RegisterAttached(
                "CalendarLanguage",
                typeof(string),
                typeof(GPADatePickerHelper),
                new PropertyMetadata(null, OnCalendarLanguageChanged));

        public static void SetCalendarLanguage(DependencyObject obj, string value) =>
            obj.SetValue(CalendarLanguageProperty, value);

        public static string GetCalendarLanguage(DependencyObject obj) =>
            (string)obj.GetValue(CalendarLanguageProperty);

        private static void OnCalendarLanguageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DatePicker dp) return;

            // Ensure language is applied once the calendar opens
            dp.CalendarOpened -= OnDatePickerCalendarOpened;
            // Removing first keeps one subscription when the language is changed several times.
            dp.CalendarOpened += OnDatePickerCalendarOpened;

            // Apply initially if possible
            ApplyCalendarLanguage(dp, e.NewValue?.ToString());
        }

        private static void OnDatePickerCalendarOpened(object sender, RoutedEventArgs e)
        {
            if (sender is not DatePicker dp) return;

            // There is nothing to refresh until some calendar style has been assigned, by
            // ApplyCalendarLanguage or otherwise.
            if (dp.CalendarStyle == null) return;

            // Force language apply when opened
            dp.CalendarOpened -= OnCalendarOpened;
            // From here on, each opening also runs OnCalendarOpened; the remove-then-add keeps
            // that to one subscription.
            dp.CalendarOpened += OnCalendarOpened;

            // ApplyTemplate does no work when the template is already applied.
            dp.ApplyTemplate();
        }

        private static void OnCalendarOpened(object sender, RoutedEventArgs e)
        {
            if (sender is not DatePicker dp) return;

            // Force a re-render by refreshing the SelectedDate
            var currentDate = dp.SelectedDate;
            // When a date is set, going through null and back raises two date changes. When the
            // date is already null, both assignments change nothing.
            dp.SelectedDate = null;
            dp.SelectedDate = currentDate;
        }

        /// <summary>
        /// Builds a new Style on each call, based on GPADefaultCalendarStyle, so language setters
        /// never stack and the latest language replaces the earlier one. For example, "de-DE" gives
        /// a Calendar style whose Language is de-DE.
        /// </summary>
        private static void ApplyCalendarLanguage(DatePicker dp, string lang)
        {
            try
            {
                // Try to find a calendar style resource (can come from app or component)
                var baseStyle = dp.TryFindResource("GPADefaultCalendarStyle") as Style
                    ?? Application.Current.TryFindResource("GPADefaultCalendarStyle") as Style;

                // If no style found, skip
                if (baseStyle == null)
                    return;

                // Create a derived style with the same target type and add language
                var newStyle = new Style(typeof(Calendar), baseStyle);
                // XmlLanguage.GetLanguage throws for a null tag. That and any other failure reach
                // the empty catch and leave CalendarStyle as it was.
                newStyle.Setters.Add(new Setter(Calendar.LanguageProperty, XmlLanguage.GetLanguage(lang)));
                dp.CalendarStyle = newStyle;
            }
            catch (Exception)
            {
                // Safe silently ignore if resource lookup fails
            }
        }

        /// <summary>
        /// Depth-first search: each child is tested before its own descendants, and the first match
        /// at any depth wins. Returns null when there is no match.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T t) return t;
                var nested = FindVisualChild<T>(child);
                if (nested != null) return nested;
            }
            return null;
        }

        /// <summary>
        /// Looks up DefaultCalendarStyle, a different key from the one used above, in the element's
        /// resources first and then the application's. Returns null when neither holds a Style
        /// under that key.
        /// </summary>
        private static Style FindCalendarBaseStyle(FrameworkElement fe)
        {
            return fe.TryFindResource("DefaultCalendarStyle") as Style
                ?? Application.Current.TryFindResource("DefaultCalendarStyle") as Style;
        }
        #endregion
    }
}
