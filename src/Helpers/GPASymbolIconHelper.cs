/*
 * Attached properties that drive a WPF-UI SymbolIcon's Filled state and foreground from its
 * surroundings. Two of them bind Filled, once the icon has loaded, to the interaction state of the
 * nearest MenuItem or NavigationViewItem ancestor; the click variant combines several flags
 * through OrConverter. A third gives each icon its own blink-state object, stored in a private
 * attached property, whose timer toggles Filled every three seconds while the icon's foreground is
 * the warning or error brush. IconForeground turns a resource key or colour string into a brush
 * for a SymbolIcon or ProgressBar.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Wpf.Ui.Controls;

namespace ValleVia.Helpers;

public static class GPASymbolIconHelper
{
    public static readonly DependencyProperty AutoFillFromParentHoverProperty =
        DependencyProperty.RegisterAttached(
            "AutoFillFromParentHover",
            typeof(bool),
            typeof(GPASymbolIconHelper),
            new PropertyMetadata(false, OnAutoFillFromParentHoverChanged));

    public static readonly DependencyProperty AutoFillFromParentClickedProperty =
        DependencyProperty.RegisterAttached(
            "AutoFillFromParentClicked",
            typeof(bool),
            typeof(GPASymbolIconHelper),
            new PropertyMetadata(false, OnAutoFillFromParentClickedChanged));

    public static void SetAutoFillFromParentHover(DependencyObject element, bool value) => element.SetValue(AutoFillFromParentHoverProperty, value);
    public static bool GetAutoFillFromParentHover(DependencyObject element) => (bool)element.GetValue(AutoFillFromParentHoverProperty);
    public static void SetAutoFillFromParentClicked(DependencyObject element, bool value) => element.SetValue(AutoFillFromParentClickedProperty, value);
    public static bool GetAutoFillFromParentClicked(DependencyObject element) => (bool)element.GetValue(AutoFillFromParentClickedProperty);

    private static void OnAutoFillFromParentHoverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not SymbolIcon icon)
            return;

        if ((bool)e.NewValue)
        {
            // This handler runs on every Loaded, so the binding is rebuilt each time the icon is
            // loaded again. No binding is made when no matching ancestor exists.
            icon.Loaded += (_, _) =>
            {
                var parent = FindParent(icon);
                if (parent is null)
                    return;

                var binding = new Binding("IsMouseOver")
                {
                    Source = parent,
                    Mode = BindingMode.OneWay
                };

                BindingOperations.SetBinding(icon, SymbolIcon.FilledProperty, binding);
            };
        }
    }

    private static void OnAutoFillFromParentClickedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not SymbolIcon icon)
            return;

        if ((bool)e.NewValue)
        {
            icon.Loaded += (_, _) =>
            {
                var parent = FindParent(icon);
                if (parent is null)
                    return;

                var multi = new MultiBinding
                {
                    Mode = BindingMode.OneWay,
                    Converter = new OrConverter()
                };

                // A property the ancestor does not have yields no bool, and OrConverter ignores
                // non-bool values. Filled is therefore true when any of hover, pressed, checked or
                // active is true on that ancestor.
                multi.Bindings.Add(new Binding("IsMouseOver") { Source = parent });
                multi.Bindings.Add(new Binding("IsPressed") { Source = parent });
                multi.Bindings.Add(new Binding("IsChecked") { Source = parent });
                multi.Bindings.Add(new Binding("IsActive") { Source = parent });

                BindingOperations.SetBinding(icon, SymbolIcon.FilledProperty, multi);
            };
        }
    }

    /// <summary>
    /// Walks the visual parents upward from the icon and returns the first WPF-UI MenuItem, or the
    /// first ancestor whose exact runtime type name is NavigationViewItem. Because that second test
    /// compares names, a derived type with another name does not match.
    /// </summary>
    private static DependencyObject? FindParent(DependencyObject child)
    {
        for (var p = VisualTreeHelper.GetParent(child);
             p != null;
             p = VisualTreeHelper.GetParent(p))
        {
            if (p is Wpf.Ui.Controls.MenuItem ||
                p.GetType().Name == "NavigationViewItem")
                return p;
        }
        return null;
    }

    public static readonly DependencyProperty AutoFillBlinkOnWarningOrErrorProperty =
        DependencyProperty.RegisterAttached(
            "AutoFillBlinkOnWarningOrError",
            typeof(bool),
            typeof(GPASymbolIconHelper),
            new PropertyMetadata(false, OnAutoFillBlinkOnWarningOrErrorChanged));

    /// <summary>
    /// A private slot that holds the per-icon AutoFillBlinkState, so the disable path can find the
    /// state and detach it.
    /// </summary>
    private static readonly DependencyProperty AutoFillBlinkStateProperty =
        DependencyProperty.RegisterAttached(
            "AutoFillBlinkState",
            typeof(AutoFillBlinkState),
            typeof(GPASymbolIconHelper));

    public static void SetAutoFillBlinkOnWarningOrError(DependencyObject element, bool value)
    {
        element.SetValue(AutoFillBlinkOnWarningOrErrorProperty, value);
    }

    public static bool GetAutoFillBlinkOnWarningOrError(DependencyObject element)
    {
        return (bool)element.GetValue(AutoFillBlinkOnWarningOrErrorProperty);
    }

    private static void OnAutoFillBlinkOnWarningOrErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not SymbolIcon icon)
            return;

        bool enabled = (bool)e.NewValue;

        if (enabled)
        {
            // Keeps at most one state object and timer per icon.
            if (icon.GetValue(AutoFillBlinkStateProperty) is AutoFillBlinkState)
            {
                return;
            }

            var state = new AutoFillBlinkState(icon);
            icon.SetValue(AutoFillBlinkStateProperty, state);
            state.Attach();
        }
        else
        {
            if (icon.GetValue(AutoFillBlinkStateProperty) is not AutoFillBlinkState state)
            {
                return;
            }

            // Detach stops the timer, unhooks the handlers and leaves Filled false before the
            // state is dropped from the icon.
            state.Detach();
            icon.ClearValue(AutoFillBlinkStateProperty);
        }
    }

    /// <summary>
    /// Owns one icon's blink timer and event hooks. Each path that stops blinking goes through
    /// SetFilled(false), so the icon is left unfilled.
    /// </summary>
    private sealed class AutoFillBlinkState
    {
        private readonly SymbolIcon _icon;
        private readonly DispatcherTimer _timer;
        private readonly DependencyPropertyDescriptor? _foregroundDescriptor;

        public AutoFillBlinkState(SymbolIcon icon)
        {
            _icon = icon;
            // The timer runs on the icon's dispatcher, so Tick can touch the icon directly. With a
            // 3 s interval, the icon shows filled for 3 s and unfilled for 3 s.
            _timer = new DispatcherTimer(DispatcherPriority.Normal, icon.Dispatcher)
            {
                Interval = TimeSpan.FromSeconds(3)
            };
            _timer.Tick += OnTimerTick;
            // Foreground has no changed event of its own. The descriptor's AddValueChanged reports
            // each change of the icon's Foreground, which starts or stops blinking.
            _foregroundDescriptor = DependencyPropertyDescriptor.FromProperty(
                IconElement.ForegroundProperty, typeof(SymbolIcon));
        }

        public void Attach()
        {
            _icon.Loaded += OnLoaded;
            _icon.Unloaded += OnUnloaded;
            _foregroundDescriptor?.AddValueChanged(_icon, OnForegroundChanged);
            // An icon enabled after it has loaded will not get that Loaded event, so the check is
            // made now.
            if (_icon.IsLoaded)
            {
                RestartOrStop();
            }
        }

        public void Detach()
        {
            _timer.Stop();
            _timer.Tick -= OnTimerTick;
            _icon.Loaded -= OnLoaded;
            _icon.Unloaded -= OnUnloaded;
            _foregroundDescriptor?.RemoveValueChanged(_icon, OnForegroundChanged);
            SetFilled(false);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RestartOrStop();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            StopAndReset();
        }

        private void OnForegroundChanged(object? sender, EventArgs e)
        {
            if (_icon.IsLoaded)
            {
                RestartOrStop();
            }
            else
            {
                StopAndReset();
            }
        }

        private void OnTimerTick(object? sender, EventArgs e)
        {
            // Checked again on each tick: if the foreground is no longer a warning or error brush,
            // blinking stops here and Filled is reset.
            if (!IsWarningOrErrorForeground(_icon))
            {
                StopAndReset();
                return;
            }

            SetFilled(!_icon.Filled);
        }

        private void RestartOrStop()
        {
            // Stopping first restarts the 3 s interval from zero, so each foreground change starts
            // a fresh cycle that begins unfilled.
            _timer.Stop();

            if (!IsWarningOrErrorForeground(_icon))
            {
                SetFilled(false);
                return;
            }

            SetFilled(false);
            _timer.Start();
        }

        private void StopAndReset()
        {
            _timer.Stop();
            SetFilled(false);
        }

        private void SetFilled(bool value)
        {
            // SetCurrentValue changes the effective value without replacing a binding or local
            // value on Filled, so a binding set on Filled elsewhere stays in place.
            _icon.SetCurrentValue(SymbolIcon.FilledProperty, value);
        }
    }

    /// <summary>
    /// Compares by reference with the application-level brushes, so a different brush instance of
    /// the same colour does not count. A missing resource gives null, which matches only an icon
    /// whose Foreground is null.
    /// </summary>
    private static bool IsWarningOrErrorForeground(SymbolIcon icon)
    {
        if (Application.Current == null)
            return false;

        var warningBrush = Application.Current.TryFindResource("GPAStatusWarningBrush") as Brush;
        var errorBrush = Application.Current.TryFindResource("GPAStatusErrorBrush") as Brush;

        return icon.Foreground == warningBrush || icon.Foreground == errorBrush;
    }

    public static readonly DependencyProperty IconForegroundProperty =
        DependencyProperty.RegisterAttached(
            "IconForeground",
            typeof(string),
            typeof(GPASymbolIconHelper),
            new PropertyMetadata(null, OnIconForegroundChanged));

    public static void SetIconForeground(DependencyObject element, string value)
    {
        element.SetValue(IconForegroundProperty, value);
    }

    public static string GetIconForeground(DependencyObject element)
    {
        return (string)element.GetValue(IconForegroundProperty);
    }

    /// <summary>
    /// A value is applied only when it is a string and the target is a SymbolIcon or a WPF
    /// ProgressBar. A value that cannot be resolved leaves the current Foreground unchanged. The
    /// brush is assigned once as a local value, so later changes to the resource are not followed.
    /// </summary>
    private static void OnIconForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // 处理SymbolIcon
        if (d is SymbolIcon icon && e.NewValue is string foregroundValue)
        {
            var brush = ConvertToBrush(icon, foregroundValue);
            if (brush != null)
            {
                icon.Foreground = brush;
            }
        }
        // 处理ProgressBar
        else if (d is System.Windows.Controls.ProgressBar progressBar && e.NewValue is string progressBarForeground)
        {
            var brush = ConvertToBrush(progressBar, progressBarForeground);
            if (brush != null)
            {
                progressBar.Foreground = brush;
            }
        }
    }

    /// <summary>
    /// The string is resolved first as a resource key through the element's resource lookup, then
    /// as a colour string such as Red or #FF0000 through BrushConverter. Blank input or a failed
    /// conversion returns null.
    /// </summary>
    private static Brush? ConvertToBrush(DependencyObject element, string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // 先尝试作为DynamicResource查找
        if (element is FrameworkElement fe)
        {
            var resource = fe.TryFindResource(value);
            if (resource is Brush brush)
            {
                return brush;
            }
        }

        // 否则尝试作为颜色字符串
        try
        {
            return new BrushConverter().ConvertFromString(value) as Brush;
        }
        catch
        {
            return null;
        }
    }
}

/// <summary>
/// Convert returns true when any input is a bool true. Non-bool inputs are skipped, and an empty
/// input set gives false. ConvertBack returns UnsetValue for each source, so no value flows back.
/// </summary>
public class OrConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values.OfType<bool>().Any(v => v);

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => targetTypes.Select(_ => DependencyProperty.UnsetValue).ToArray();
}
