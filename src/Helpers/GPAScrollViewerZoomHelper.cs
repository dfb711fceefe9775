/*
 * Adds Ctrl+wheel and Ctrl+key zoom to a ScrollViewer by scaling its content through a
 * ScaleTransform held in the content's LayoutTransform. Turning EnableZoom on hooks Loaded and
 * Unloaded. Loaded installs the transform and the preview wheel and key handlers. On each event
 * those handlers look up the current content again, make sure it has a ScaleTransform, and pass it
 * to the shared zoom logic. Step, MinScale, MaxScale and ResetScale are read from the content
 * element, not from the ScrollViewer, so they only take effect when set on the content.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ValleVia.Helpers;

public static class GPAScrollViewerZoomHelper
{
    /// <summary>
    /// Only the lifecycle handlers are subscribed here, so a viewer that is already loaded when
    /// EnableZoom becomes true gets its zoom handlers at its next Loaded.
    /// </summary>
    private static void OnEnableZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ScrollViewer sv) return;

        if ((bool)e.NewValue)
        {
            sv.Loaded += OnLoaded;
            sv.Unloaded += OnUnloaded;
        }
        else
        {
            sv.Loaded -= OnLoaded;
            sv.Unloaded -= OnUnloaded;
        }
    }
    //  私有与生命周期处理
    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not ScrollViewer sv) return;

        var content = sv.Content;
        // Content that is not a FrameworkElement, such as a plain string, gets no transform and no
        // handlers.
        if (content is FrameworkElement fe)
        {
            EnsureScaleTransform(fe);

            // The handlers are attached once and read the content present when each event arrives.
            sv.PreviewMouseWheel -= OnScrollViewerPreviewMouseWheel;
            sv.PreviewMouseWheel += OnScrollViewerPreviewMouseWheel;
            sv.PreviewKeyDown -= OnScrollViewerPreviewKeyDown;
            sv.PreviewKeyDown += OnScrollViewerPreviewKeyDown;
        }
    }

    private static void OnScrollViewerPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (sender is not ScrollViewer sv || sv.Content is not FrameworkElement fe) return;
        EnsureScaleTransform(fe);
        OnPreviewMouseWheel(fe, e);
    }

    private static void OnScrollViewerPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (sender is not ScrollViewer sv || sv.Content is not FrameworkElement fe) return;
        EnsureScaleTransform(fe);
        OnPreviewKeyDown(fe, e);
    }

    private static void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not ScrollViewer sv) return;

        if (sv.Content is FrameworkElement fe && fe.LayoutTransform is ScaleTransform st)
        {
            // Removing the animations lets ScaleX and ScaleY fall back to their base values, so
            // the values read just before are written back to keep the visible zoom level.
            var x = st.ScaleX;
            var y = st.ScaleY;
            st.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            st.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            st.ScaleX = x;
            st.ScaleY = y;
        }
    }

    /// <summary>
    /// An existing ScaleTransform is left alone. A TransformGroup without one gets a 1:1 scale
    /// appended. A null or identity transform is replaced by a 1:1 scale. Any other transform is
    /// wrapped in a new group followed by the scale, so the earlier transform keeps applying.
    /// </summary>
    private static void EnsureScaleTransform(FrameworkElement fe)
    {
        if (fe.LayoutTransform is ScaleTransform) return;

        if (fe.LayoutTransform is TransformGroup group)
        {
            var st = group.Children.OfType<ScaleTransform>().FirstOrDefault();
            if (st == null)
                group.Children.Add(new ScaleTransform(1, 1));
        }
        else if (fe.LayoutTransform == null || fe.LayoutTransform == Transform.Identity)
        {
            fe.LayoutTransform = new ScaleTransform(1, 1);
        }
        else
        {
            var g = new TransformGroup();
            g.Children.Add(fe.LayoutTransform);
            g.Children.Add(new ScaleTransform(1, 1));
            fe.LayoutTransform = g;
        }

        fe.RenderTransformOrigin = new Point(0, 0);
    }

    /// <summary>
    /// Expects EnsureScaleTransform to have run first: a group without a ScaleTransform throws from
    /// First(), and any other transform type throws InvalidOperationException. In a group, the
    /// first ScaleTransform found is the one that is zoomed.
    /// </summary>
    private static ScaleTransform GetScale(FrameworkElement fe)
    {
        return fe.LayoutTransform switch
        {
            ScaleTransform st => st,
            TransformGroup g => g.Children.OfType<ScaleTransform>().First(),
            _ => throw new InvalidOperationException("ScaleTransform not found")
        };
    }

    private static void OnPreviewKeyDown(FrameworkElement fe, KeyEventArgs e)
    {
        // Only the Control bit is tested, so other modifiers held together with Ctrl do not stop
        // zooming.
        if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control) return;

        var st = GetScale(fe);
        var step = GetStep(fe);
        var min = GetMinScale(fe);
        var max = GetMaxScale(fe);
        var reset = GetResetScale(fe);

        switch (e.Key)
        {
            // 放大（不带 Shift）
            case Key.Add:
            case Key.OemPlus:
                // Zoom steps are computed from ScaleX alone, and Apply sets ScaleY to the same
                // value. With the defaults, 1.0 + 0.1 gives 1.1, clamped to the range 0.5 to 2.0.
                Apply(st, st.ScaleX + step, min, max);
                e.Handled = true;
                break;

            // 缩小（不带 Shift）
            case Key.Subtract:
            case Key.OemMinus:
                Apply(st, st.ScaleX - step, min, max);
                e.Handled = true;
                break;

            // 重置（不带 Shift）
            case Key.D0:
            case Key.NumPad0:
                // Reset animates over 150 ms instead of jumping; with the defaults it returns to
                // 1.0.
                AnimateScale(st, reset, min, max);
                e.Handled = true;
                break;
        }
    }

    private static void OnPreviewMouseWheel(FrameworkElement fe, MouseWheelEventArgs e)
    {
        if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control) return;

        var st = GetScale(fe);
        var step = GetStep(fe);
        var min = GetMinScale(fe);
        var max = GetMaxScale(fe);

        // The wheel moves one step per event regardless of delta size. A positive delta zooms in,
        // and a zero or negative delta zooms out. At 2.0 with the default maximum, one more step
        // in computes 2.1, which is clamped back to 2.0.
        Apply(st, st.ScaleX + (e.Delta > 0 ? step : -step), min, max);
        e.Handled = true;
    }

    /// <summary>
    /// Raised with the ScaleTransform as sender and the new scale each time Apply writes a value of
    /// 1.5 or more, including every further step above that value; reset animations never raise it.
    /// </summary>
    public static event EventHandler<double>? MaxScaleReached;

    private static void Apply(ScaleTransform st, double target, double min, double max)
    {
        // Any animation on ScaleX or ScaleY overrides local values, so it is cleared before the
        // direct assignments below.
        st.BeginAnimation(ScaleTransform.ScaleXProperty, null);
        st.BeginAnimation(ScaleTransform.ScaleYProperty, null);

        // Examples: a target of 2.3 with a maximum of 2.0 gives 2.0, and a target of 0.4 with a
        // minimum of 0.5 gives 0.5. If the clamped value is within 0.0001 of the current ScaleX,
        // nothing is written and no event is raised, so zooming further at a limit does nothing.
        var final = Math.Max(min, Math.Min(max, target));
        if (Math.Abs(final - st.ScaleX) < 0.0001) return;
        st.ScaleX = final;
        st.ScaleY = final;
        if (final >= 1.5)
        {
            MaxScaleReached?.Invoke(st, final);
        }
    }

    private static void AnimateScale(ScaleTransform st, double target, double min, double max)
    {
        st.BeginAnimation(ScaleTransform.ScaleXProperty, null);
        st.BeginAnimation(ScaleTransform.ScaleYProperty, null);

        // The target is clamped the same way as in Apply. Each DoubleAnimation runs from the
        // current value to final and, with its default fill behaviour, keeps holding final after
        // it ends.
        var final = Math.Max(min, Math.Min(max, target));
        var dur = new Duration(TimeSpan.FromMilliseconds(150));

        var ax = new DoubleAnimation(final, dur);
        var ay = new DoubleAnimation(final, dur);

        st.BeginAnimation(ScaleTransform.ScaleXProperty, ax);
        st.BeginAnimation(ScaleTransform.ScaleYProperty, ay);
    }

    public static readonly DependencyProperty EnableZoomProperty =
        DependencyProperty.RegisterAttached("EnableZoom",
            typeof(bool), typeof(GPAScrollViewerZoomHelper),
            new PropertyMetadata(false, OnEnableZoomChanged));

    /// <summary>
    /// The defaults are a step of 0.1, a range of 0.5 to 2.0 and a reset of 1.0, all looked up on
    /// the zoomed content element.
    /// </summary>
    public static readonly DependencyProperty StepProperty =
        DependencyProperty.RegisterAttached("Step",
            typeof(double), typeof(GPAScrollViewerZoomHelper),
            new PropertyMetadata(0.1));

    public static readonly DependencyProperty MinScaleProperty =
        DependencyProperty.RegisterAttached("MinScale",
            typeof(double), typeof(GPAScrollViewerZoomHelper),
            new PropertyMetadata(0.5));

    public static readonly DependencyProperty MaxScaleProperty =
        DependencyProperty.RegisterAttached("MaxScale",
            typeof(double), typeof(GPAScrollViewerZoomHelper),
            new PropertyMetadata(2.0));

    public static readonly DependencyProperty ResetScaleProperty =
        DependencyProperty.RegisterAttached("ResetScale",
            typeof(double), typeof(GPAScrollViewerZoomHelper),
            new PropertyMetadata(1.0));

    public static void SetEnableZoom(DependencyObject d, bool v) => d.SetValue(EnableZoomProperty, v);
    public static bool GetEnableZoom(DependencyObject d) => (bool)d.GetValue(EnableZoomProperty);
    public static void SetStep(DependencyObject d, double v) => d.SetValue(StepProperty, v);
    public static double GetStep(DependencyObject d) => (double)d.GetValue(StepProperty);
    public static void SetMinScale(DependencyObject d, double v) => d.SetValue(MinScaleProperty, v);
    public static double GetMinScale(DependencyObject d) => (double)d.GetValue(MinScaleProperty);
    public static void SetMaxScale(DependencyObject d, double v) => d.SetValue(MaxScaleProperty, v);
    public static double GetMaxScale(DependencyObject d) => (double)d.GetValue(MaxScaleProperty);
    public static void SetResetScale(DependencyObject d, double v) => d.SetValue(ResetScaleProperty, v);
    public static double GetResetScale(DependencyObject d) => (double)d.GetValue(ResetScaleProperty);
}
