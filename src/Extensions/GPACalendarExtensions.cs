/*
 * Attached properties for a WPF Calendar. Date and IsInRange only store a value on whatever
 * element they are set on. BindableSelectedDates links the calendar's selection to a bindable
 * collection. Assigning a collection copies its dates into the calendar once. From then on, every
 * selection change on the calendar rewrites the bound collection's contents. Later edits to the
 * collection itself do not reach the calendar; only assigning a different collection re-syncs it.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Extensions;

public static class GPACalendarExtensions
{
    #region Properties
    /// <summary>
    /// Registered without a change callback, so setting Date only stores the value for bindings,
    /// styles or triggers to read.
    /// </summary>
    public static readonly DependencyProperty DateProperty =
        DependencyProperty.RegisterAttached(
            "Date",
            typeof(DateTime?),
            typeof(GPACalendarExtensions),
            new FrameworkPropertyMetadata(null));

    public static void SetDate(this DependencyObject element, DateTime? value) => element.SetValue(DateProperty, value);

    public static DateTime? GetDate(DependencyObject element) => (DateTime?)element.GetValue(DateProperty);


    /// <summary>
    /// Like Date, this has no callback; it defaults to false and only holds a flag.
    /// </summary>
    public static readonly DependencyProperty IsInRangeProperty =
        DependencyProperty.RegisterAttached(
            "IsInRange",
            typeof(bool),
            typeof(GPACalendarExtensions),
            new FrameworkPropertyMetadata(false));

    public static bool GetIsInRange(DependencyObject obj) => (bool)obj.GetValue(IsInRangeProperty);

    public static void SetIsInRange(this DependencyObject obj, bool value) => obj.SetValue(IsInRangeProperty, value);


    /// <summary>
    /// Binds two-way by default, so a XAML binding writes back without stating Mode=TwoWay.
    /// </summary>
    public static readonly DependencyProperty BindableSelectedDatesProperty =
        DependencyProperty.RegisterAttached(
            "BindableSelectedDates",
            typeof(ObservableCollection<DateTime>),
            typeof(GPACalendarExtensions),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnBindableSelectedDatesChanged));

    public static void SetBindableSelectedDates(DependencyObject element, ObservableCollection<DateTime> value) => element.SetValue(BindableSelectedDatesProperty, value);

    public static ObservableCollection<DateTime> GetBindableSelectedDates(DependencyObject element) => (ObservableCollection<DateTime>)element.GetValue(BindableSelectedDatesProperty);
    #endregion

    #region Callbacks
    private static void OnBindableSelectedDatesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // On non-Calendar elements the collection is only stored. The handler is detached first
        // because clearing and refilling SelectedDates would otherwise fire
        // Calendar_SelectedDatesChanged, which would rewrite the new collection while the loop
        // below is still reading it. It is reattached at the end, so reassigning the property
        // never leaves two subscriptions.
        if (d is Calendar calendar)
        {
            // Remove previous handler
            calendar.SelectedDatesChanged -= Calendar_SelectedDatesChanged;

            // Clear existing selection
            calendar.SelectedDates.Clear();

            // Sync from collection to calendar
            if (e.NewValue is ObservableCollection<DateTime> newCollection)
            {
                foreach (DateTime date in newCollection)
                    calendar.SelectedDates.Add(date);
            }

            // Subscribe to calendar changes to update collection
            calendar.SelectedDatesChanged += Calendar_SelectedDatesChanged;
        }
    }

    /// <summary>
    /// Rebuilds the bound collection from the calendar's full SelectedDates instead of applying the
    /// event's added or removed items. If the property was set to null, it returns without doing
    /// anything.
    /// </summary>
    private static void Calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is Calendar calendar)
        {
            ObservableCollection<DateTime>? boundCollection = GetBindableSelectedDates(calendar);
            if (boundCollection == null) return;

            boundCollection.Clear();
            foreach (DateTime date in calendar.SelectedDates)
                boundCollection.Add(date);
        }
    }
    #endregion
}
