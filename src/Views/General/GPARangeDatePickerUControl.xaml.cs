/*
 * Provides a popup calendar that picks a date range with two clicks and exposes StartDate, EndDate
 * and RangeText as dependency properties that bind two-way by default. The first day click is
 * stored in _firstClick and sets a one-day range. The second click completes the range in
 * whichever order the days were picked, then resets _firstClick. After each click
 * UpdateRangeHighlight marks the day buttons that fall inside the range. UpdateDayButtons passes
 * each button its date again whenever the displayed month changes. The calendar language follows
 * the app language when the control loads, when the popup opens and when GPALanguageService raises
 * a culture change.
 */
using ValleVia.Extensions;
using ValleVia.Helpers;
using ValleVia.Services;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using Calendar = System.Windows.Controls.Calendar;

namespace ValleVia.Views.General;
/// <summary>
/// Interaction logic for GPARangeDatePickerUControl.xaml
/// </summary>
public partial class GPARangeDatePickerUControl : UserControl
{
    public static readonly DependencyProperty StartDateProperty =
        DependencyProperty.Register(
            nameof(StartDate),
            typeof(DateTime?),
            typeof(GPARangeDatePickerUControl),
            new FrameworkPropertyMetadata(
                (object?)null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
            )
        );

    public static readonly DependencyProperty EndDateProperty =
        DependencyProperty.Register(
            nameof(EndDate),
            typeof(DateTime?),
            typeof(GPARangeDatePickerUControl),
            new FrameworkPropertyMetadata(
                (object?)null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
            )
        );

    /// <summary>
    /// Every change to RangeText runs OnRangeTextChanged, which recomputes IsRangeTextValid.
    /// </summary>
    public static readonly DependencyProperty RangeTextProperty =
        DependencyProperty.Register(
            nameof(RangeText),
            typeof(string),
            typeof(GPARangeDatePickerUControl),
            new FrameworkPropertyMetadata(
                string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnRangeTextChanged
            )
        );

    /// <summary>
    /// The default is en-US. The load handler, the popup button and culture-change events replace
    /// it.
    /// </summary>
    public static readonly DependencyProperty LangProperty =
       DependencyProperty.Register(
           nameof(Lang),
           typeof(XmlLanguage),
           typeof(GPARangeDatePickerUControl),
           new PropertyMetadata(XmlLanguage.GetLanguage("en-US"))
       );

    public DateTime? StartDate
    {
        get => (DateTime?)GetValue(StartDateProperty);
        set => SetValue(StartDateProperty, value);
    }

    public DateTime? EndDate
    {
        get => (DateTime?)GetValue(EndDateProperty);
        set => SetValue(EndDateProperty, value);
    }

    public string RangeText
    {
        get => (string)GetValue(RangeTextProperty);
        set => SetValue(RangeTextProperty, value);
    }

    private static void OnRangeTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (GPARangeDatePickerUControl)d;
        control.UpdateRangeFlag();
    }

    public XmlLanguage Lang
    {
        get => (XmlLanguage)GetValue(LangProperty);
        set => SetValue(LangProperty, value);
    }

    /// <summary>
    /// A null value means the next click starts a new range. Otherwise it holds the midnight of the
    /// first clicked day until the second click.
    /// </summary>
    DateTime? _firstClick = null;

    public GPARangeDatePickerUControl()
    {
        InitializeComponent();
        CalendarControl.DataContext = this; // Binding RangeText
        // The control subscribes to a static event, so culture changes reach this instance for as
        // long as the subscription exists.
        GPALanguageService.LanguageCurrentCultureChanged += OnCultureNameChanged;
    }

    /// <summary>
    /// The property is registered read-only, so only this class can set it, through the key.
    /// Bindings can still read it.
    /// </summary>
    private static readonly DependencyPropertyKey IsRangeTextValidPropertyKey =
        DependencyProperty.RegisterReadOnly(
            nameof(IsRangeTextValid),
            typeof(bool),
            typeof(GPARangeDatePickerUControl),
            new PropertyMetadata(false)
        );

    public static readonly DependencyProperty IsRangeTextValidProperty =
        IsRangeTextValidPropertyKey.DependencyProperty;

    public bool IsRangeTextValid
    {
        get => (bool)GetValue(IsRangeTextValidProperty);
        private set => SetValue(IsRangeTextValidPropertyKey, value);
    }

    /// <summary>
    /// An empty or whitespace RangeText, such as " ", gives false. Any other text gives true.
    /// </summary>
    private void UpdateRangeFlag()
        => IsRangeTextValid = !string.IsNullOrWhiteSpace(RangeText);

    private void Calendar_SelectedDatesChangedBak(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not Calendar cal) return;
        if (cal.SelectedDate is not DateTime value) return;

        if (_firstClick == null)
        {
            _firstClick = value;
            StartDate = value;
            EndDate = value;

            if (Mouse.Captured is UIElement el)
            {
                el.ReleaseMouseCapture();
            }
        }
        else
        {
            StartDate = _firstClick;
            EndDate = value;
            _firstClick = null;

            if (Mouse.Captured is UIElement el)
            {
                el.ReleaseMouseCapture();
            }
        }
    }

    private void Calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not Calendar cal) return;
        // The handler returns early when the calendar selection was cleared and SelectedDate is
        // null.
        if (cal.SelectedDate is not DateTime value) return;

        var selStart = value.Date;
        // This covers the whole clicked day. A click on day 10 gives 10 00:00:00 through 10
        // 23:59:59.
        var selEnd = value.Date.AddDays(1).AddSeconds(-1);

        if (_firstClick == null)
        {
            _firstClick = selStart;
            StartDate = selStart;
            EndDate = selEnd;
            UpdateRangeHighlight(cal);

            // The handler releases whatever element holds mouse capture after the click, so the
            // following click reaches the element under the pointer.
            if (Mouse.Captured is UIElement el)
            {
                el.ReleaseMouseCapture();
            }
        }
        else
        {
            // The range is ordered whichever day came first. With a first click on day 10 and a
            // second click on day 5, StartDate becomes day 5 at 00:00:00 and EndDate becomes day
            // 10 at 23:59:59.
            if ((DateTime)_firstClick <= selStart)
            {
                StartDate = (DateTime)_firstClick;
                EndDate = selEnd;
            }
            else
            {
                StartDate = selStart;
                EndDate = ((DateTime)_firstClick).AddDays(1).AddSeconds(-1);
            }

            UpdateRangeHighlight(cal);

            // Setting default on the nullable field makes it null, so the next click starts a new
            // range.
            _firstClick = default;

            if (Mouse.Captured is UIElement el)
            {
                el.ReleaseMouseCapture();
            }
        }
    }

    /// <summary>
    /// The calendar language is refreshed from the app language each time the popup opens.
    /// </summary>
    private void BtnShowCalendar_Click(object sender, RoutedEventArgs e)
    {
        if (GPAHelper.IsVNLang())
        {
            Lang = XmlLanguage.GetLanguage("vi-VN");
            CalendarControl.Language = XmlLanguage.GetLanguage("vi-VN");
        }
        else
        {
            Lang = XmlLanguage.GetLanguage("en-US");
            CalendarControl.Language = XmlLanguage.GetLanguage("en-US");
        }
        CalendarPopup.IsOpen = true;
    }

    private void UpdateRangeText()
    {
        // When both dates are null, RangeText is empty, and IsRangeTextValid becomes false.
        if (StartDate == null && EndDate == null)
        {
            RangeText = string.Empty;
            return;
        }

        // Nếu một trong hai là null → cả hai bằng nhau
        DateTime? start = (StartDate ?? EndDate);
        // If only one date is set, that date is used for both ends of the range.
        DateTime? end = (EndDate ?? StartDate);

        // Nếu bị đảo ngược (EndDate < StartDate) thì swap
        if (start > end)
        {
            (start, end) = (end, start);
        }

        // The slashes are quoted, so the separator stays '/' whatever the current culture's date
        // separator is.
        RangeText = $"{start:dd'/'MM'/'yyyy} - {end:dd'/'MM'/'yyyy}";
    }

    private void CalendarControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is Calendar cal)
        {
            // Moving to another month raises DisplayDateChanged, and each day button is then
            // refreshed with its new date.
            cal.DisplayDateChanged += (s, ev) => UpdateDayButtons(cal);

            UpdateDayButtons(cal);
        }
    }
    private void UpdateDayButtons(Calendar cal)
    {
        foreach (var dayButton in cal.FindVisualChildren<CalendarDayButton>())
        {
            // Only buttons whose DataContext is a DateTime take part. Any others are skipped.
            if (dayButton.DataContext is DateTime date)
            {
                dayButton.SetDate(date);
            }
        }
    }
    private void BtnClearCalendar_Click(object sender, RoutedEventArgs e)
    {
        StartDate = null;
        EndDate = null;

        // Clearing RangeText also sets IsRangeTextValid to false through OnRangeTextChanged.
        RangeText = string.Empty;
    }
    private void RootRangePicker_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            if (GPAHelper.IsVNLang())
            {
                Lang = XmlLanguage.GetLanguage("vi-VN");
                CalendarControl.Language = XmlLanguage.GetLanguage("vi-VN");
            }
            else
            {
                Lang = XmlLanguage.GetLanguage("en-US");
                CalendarControl.Language = XmlLanguage.GetLanguage("en-US");
            }
        }
        catch (Exception)
        {

        }
    }
    private void UpdateRangeHighlight(Calendar cal)
    {
        // clear all
        foreach (var dayButton in cal.FindVisualChildren<CalendarDayButton>())
        {
            // Every button is cleared first, so days from an earlier range never stay marked. If
            // either date is null, the method returns with all buttons cleared.
            dayButton.SetIsInRange(false);
        }

        if (StartDate == null || EndDate == null) return;

        // The comparison uses only the date parts, so an EndDate at 23:59:59 still includes its
        // own day.
        var start = StartDate.Value.Date;
        var end = EndDate.Value.Date;

        foreach (var dayButton in cal.FindVisualChildren<CalendarDayButton>())
        {
            if (dayButton.DataContext is DateTime date)
            {
                bool inRange = date >= start && date <= end;
                dayButton.SetIsInRange(inRange);
            }
        }
    }
    private void OnCultureNameChanged(string cultureName)
    {
        try
        {
            Lang = XmlLanguage.GetLanguage(cultureName);
            CalendarControl.Language = Lang;

            // The template is set to null and then restored, each time followed by ApplyTemplate.
            // This rebuilds the calendar's visual tree so its parts are created again under the
            // new Language.
            var currentTemplate = CalendarControl.Template;
            CalendarControl.Template = null;
            CalendarControl.ApplyTemplate();
            CalendarControl.Template = currentTemplate;
            CalendarControl.ApplyTemplate();
        }
        catch (Exception)
        { }
    }
}
