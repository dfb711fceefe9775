/*
 * Adds Ctrl+mouse-wheel and Ctrl+plus/minus/0 zooming to an element by driving a ScaleTransform
 * inside its LayoutTransform. Setting EnableZoom to true hooks Loaded and Unloaded. Loaded
 * attaches input and window handlers and stores each delegate in a private attached property, so
 * DetachHandlers can remove exactly those delegates later. Every scale change is clamped between
 * MinScale and a maximum worked out from the host window's size, and the new scale is reported
 * through the shared static MaxScaleReached event.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ValleVia.Helpers;

public static class GPAZoomBehaviorHelper
{
    #region Events
    /// <summary>
    /// One static event for all zoom-enabled elements. The sender is the ScaleTransform and the
    /// argument is the new scale. Ctrl+0 raises it twice: once from AnimateScale with the clamped
    /// value, then once with the unclamped ResetScale.
    /// </summary>
    public static event EventHandler<double>? MaxScaleReached;
    #endregion

    #region Properties
    /// <summary>
    /// The callback only runs on a real change, so setting true twice does not subscribe Loaded
    /// twice.
    /// </summary>
    public static readonly DependencyProperty EnableZoomProperty = DependencyProperty.RegisterAttached(
        "EnableZoom",
        typeof(bool),
        typeof(GPAZoomBehaviorHelper),
        new PropertyMetadata(false, OnEnableZoomChanged));

    public static void SetEnableZoom(DependencyObject d, bool v) => d.SetValue(EnableZoomProperty, v);
    public static bool GetEnableZoom(DependencyObject d) => (bool)d.GetValue(EnableZoomProperty);

    /// <summary>
    /// Amount added or removed per key press or wheel notch; with the default, 1.0 becomes 1.1.
    /// </summary>
    public static readonly DependencyProperty StepProperty = DependencyProperty.RegisterAttached(
        "Step",
        typeof(double),
        typeof(GPAZoomBehaviorHelper),
        new PropertyMetadata(0.1));

    public static void SetStep(DependencyObject d, double v) => d.SetValue(StepProperty, v);
    public static double GetStep(DependencyObject d) => (double)d.GetValue(StepProperty);

    public static readonly DependencyProperty MinScaleProperty = DependencyProperty.RegisterAttached(
        "MinScale",
        typeof(double),
        typeof(GPAZoomBehaviorHelper),
        new PropertyMetadata(0.5));

    public static void SetMinScale(DependencyObject d, double v) => d.SetValue(MinScaleProperty, v);
    public static double GetMinScale(DependencyObject d) => (double)d.GetValue(MinScaleProperty);

    public static readonly DependencyProperty MaxScaleProperty = DependencyProperty.RegisterAttached(
        "MaxScale",
        typeof(double),
        typeof(GPAZoomBehaviorHelper),
        new PropertyMetadata(2.0));

    public static void SetMaxScale(DependencyObject d, double v) => d.SetValue(MaxScaleProperty, v);
    public static double GetMaxScale(DependencyObject d) => (double)d.GetValue(MaxScaleProperty);

    /// <summary>
    /// Target of Ctrl+0. It is still clamped to MinScale and the dynamic maximum before being
    /// animated.
    /// </summary>
    public static readonly DependencyProperty ResetScaleProperty = DependencyProperty.RegisterAttached(
        "ResetScale",
        typeof(double),
        typeof(GPAZoomBehaviorHelper),
        new PropertyMetadata(1.0));

    public static void SetResetScale(DependencyObject d, double v) => d.SetValue(ResetScaleProperty, v);
    public static double GetResetScale(DependencyObject d) => (double)d.GetValue(ResetScaleProperty);

    /// <summary>
    /// The handlers are lambdas that capture the element, so the same delegate instance has to be
    /// kept here; a newly built lambda would not match when removing it.
    /// </summary>
    private static readonly DependencyProperty KeyHandlerProperty = DependencyProperty.RegisterAttached(
        "KeyHandler",
        typeof(KeyEventHandler),
        typeof(GPAZoomBehaviorHelper));

    private static readonly DependencyProperty WheelHandlerProperty = DependencyProperty.RegisterAttached(
        "WheelHandler",
        typeof(MouseWheelEventHandler),
        typeof(GPAZoomBehaviorHelper));

    private static readonly DependencyProperty HostWindowProperty = DependencyProperty.RegisterAttached(
        "HostWindow",
        typeof(Window),
        typeof(GPAZoomBehaviorHelper));

    private static readonly DependencyProperty StateChangedHandlerProperty = DependencyProperty.RegisterAttached(
        "StateChangedHandler",
        typeof(EventHandler),
        typeof(GPAZoomBehaviorHelper));

    private static readonly DependencyProperty SizeChangedHandlerProperty = DependencyProperty.RegisterAttached(
        "SizeChangedHandler",
        typeof(SizeChangedEventHandler),
        typeof(GPAZoomBehaviorHelper));
    #endregion

    private static void OnEnableZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement fe) return;

        if ((bool)e.NewValue)
        {
            fe.Loaded += OnLoaded;
            fe.Unloaded += OnUnloaded;
            // Called here as well as in OnLoaded, so a ScaleTransform already exists before the
            // first load.
            EnsureScaleTransform(fe);
        }
        else
        {
            // EnableZoom is already false at this point, so DetachHandlers also clears Step,
            // MinScale, MaxScale and ResetScale.
            DetachHandlers(fe);
            fe.Loaded -= OnLoaded;
            fe.Unloaded -= OnUnloaded;
        }
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        FrameworkElement fe = (FrameworkElement)sender;
        EnsureScaleTransform(fe);

        MouseWheelEventHandler wheel = (_, args) => OnPreviewMouseWheel(fe, args);
        // handledEventsToo is true, so Ctrl+wheel still zooms when a child has already marked the
        // wheel event handled.
        fe.AddHandler(Mouse.PreviewMouseWheelEvent, wheel, true);
        fe.SetValue(WheelHandlerProperty, wheel);

        // Keys are caught at window level, so the shortcuts work wherever focus is inside that
        // window. Without a window, only wheel zoom is wired and resizing does no re-clamping.
        Window? win = Window.GetWindow(fe);
        if (win != null)
        {
            KeyEventHandler key = (_, args) => OnPreviewKeyDown(fe, args);
            win.AddHandler(Keyboard.PreviewKeyDownEvent, key, true);
            fe.SetValue(KeyHandlerProperty, key);
            fe.SetValue(HostWindowProperty, win);

            // Maximizing or restoring the window changes the dynamic maximum. For example, if the
            // maximum drops to 1.3 while the scale is 1.6, the scale animates down to 1.3.
            EventHandler stateChanged = (_, args) =>
            {
                ScaleTransform st = GetScale(fe);
                double current = st.ScaleX;
                double min = GetMinScale(fe);
                double dynamicMax = GetDynamicMaxScale(fe);

                // Clamp to valid range
                double clamped = Math.Max(min, Math.Min(dynamicMax, current));

                // The small tolerance avoids starting an animation when the scale is already
                // within range.
                if (Math.Abs(clamped - current) > 0.001)
                    AnimateScale(st, clamped, min, dynamicMax);
            };
            win.StateChanged += stateChanged;
            fe.SetValue(StateChangedHandlerProperty, stateChanged);

            // Same re-clamping as for state changes, run on every resize of the window.
            SizeChangedEventHandler sizeChanged = (_, args) =>
            {
                ScaleTransform st = GetScale(fe);
                double current = st.ScaleX;
                double min = GetMinScale(fe);
                double dynamicMax = GetDynamicMaxScale(fe);

                double clamped = Math.Max(min, Math.Min(dynamicMax, current));

                if (Math.Abs(clamped - current) > 0.001)
                    AnimateScale(st, clamped, min, dynamicMax);
            };
            win.SizeChanged += sizeChanged;
            fe.SetValue(SizeChangedHandlerProperty, sizeChanged);
        }
    }

    /// <summary>
    /// Loaded attaches the handlers again if the element is loaded once more.
    /// </summary>
    private static void OnUnloaded(object sender, RoutedEventArgs e)
        => DetachHandlers((FrameworkElement)sender);

    /// <summary>
    /// Removes every stored handler, clears the stored delegates and window, and stops running
    /// scale animations so their held end value no longer masks the scale.
    /// </summary>
    private static void DetachHandlers(FrameworkElement fe)
    {
        if (fe.GetValue(WheelHandlerProperty) is MouseWheelEventHandler wheel)
        {
            fe.RemoveHandler(Mouse.PreviewMouseWheelEvent, wheel);
            fe.ClearValue(WheelHandlerProperty);
        }
        if (fe.GetValue(HostWindowProperty) is Window win)
        {
            if (fe.GetValue(KeyHandlerProperty) is KeyEventHandler key)
            {
                win.RemoveHandler(Keyboard.PreviewKeyDownEvent, key);
                fe.ClearValue(KeyHandlerProperty);
            }

            if (fe.GetValue(StateChangedHandlerProperty) is EventHandler stateChanged)
            {
                win.StateChanged -= stateChanged;
                fe.ClearValue(StateChangedHandlerProperty);
            }

            if (fe.GetValue(SizeChangedHandlerProperty) is SizeChangedEventHandler sizeChanged)
            {
                win.SizeChanged -= sizeChanged;
                fe.ClearValue(SizeChangedHandlerProperty);
            }

            fe.ClearValue(HostWindowProperty);
        }

        // Stop animations and reset
        if (fe.LayoutTransform is ScaleTransform st)
        {
            // Passing null drops the animation clock, so later direct assignments are no longer
            // overridden; the scale it held is kept as the base value.
            var x = st.ScaleX;
            var y = st.ScaleY;
            st.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            st.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            st.ScaleX = x;
            st.ScaleY = y;
        }
        else if (fe.LayoutTransform is TransformGroup tg)
        {
            // A ScaleTransform inside a group gets the same treatment.
            foreach (var scale in tg.Children.OfType<ScaleTransform>())
            {
                var x = scale.ScaleX;
                var y = scale.ScaleY;
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                scale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                scale.ScaleX = x;
                scale.ScaleY = y;
            }
        }

        // Only clear our zoom-related properties
        if (!GetEnableZoom(fe))
        {
            fe.ClearValue(StepProperty);
            // Skipped on Unloaded, so Step, MinScale, MaxScale and ResetScale set locally on
            // the element survive if the element is loaded again.
            fe.ClearValue(MinScaleProperty);
            fe.ClearValue(MaxScaleProperty);
            fe.ClearValue(ResetScaleProperty);
        }
    }

    /// <summary>
    /// Makes sure GetScale can find a ScaleTransform. An existing group keeps only its first
    /// ScaleTransform, or gets a 1.0 one if it has none. An empty or identity transform is
    /// replaced. Any other transform, such as a rotation, is wrapped into a group with the scale
    /// added after it.
    /// </summary>
    private static void EnsureScaleTransform(FrameworkElement fe)
    {
        if (fe.LayoutTransform is ScaleTransform)
            return;

        // Handle existing TransformGroup (e.g., Skew/Rotate)
        if (fe.LayoutTransform is TransformGroup tg)
        {
            // If existing group has multiple ScaleTransforms, keep only one
            List<ScaleTransform> scales = tg.Children.OfType<ScaleTransform>().ToList();
            ScaleTransform? keep = scales.FirstOrDefault();

            // The list is a copy, so removing from the group's children while iterating it is
            // allowed.
            foreach (var st in scales)
                if (st != keep)
                    tg.Children.Remove(st);

            if (keep == null)
                tg.Children.Add(new ScaleTransform(1.0, 1.0));

            return;
        }

        // If no transform, set a new ScaleTransform
        if (fe.LayoutTransform == null || fe.LayoutTransform == Transform.Identity)
        {
            fe.LayoutTransform = new ScaleTransform(1.0, 1.0);
            return;
        }

        // Otherwise, wrap existing into a TransformGroup
        TransformGroup newGroup = new TransformGroup();
        newGroup.Children.Add(fe.LayoutTransform);
        newGroup.Children.Add(new ScaleTransform(1.0, 1.0));
        fe.LayoutTransform = newGroup;
    }

    /// <summary>
    /// Returns the first ScaleTransform of a group, which is the one EnsureScaleTransform keeps. It
    /// throws if the transform was replaced by one without a scale.
    /// </summary>
    private static ScaleTransform GetScale(FrameworkElement fe)
    {
        return fe.LayoutTransform switch
        {
            ScaleTransform scale => scale,
            TransformGroup tg => tg.Children.OfType<ScaleTransform>().First(),
            _ => throw new InvalidOperationException("ScaleTransform not found")
        };
    }

    /// <summary>
    /// Only ScaleX is read, and both axes always get the same value. Plus and minus apply at once;
    /// 0 animates back to ResetScale.
    /// </summary>
    private static void OnPreviewKeyDown(FrameworkElement fe, KeyEventArgs e)
    {
        if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control) return;

        ScaleTransform st = GetScale(fe);
        double step = GetStep(fe);
        double min = GetMinScale(fe);
        double dynamicMax = GetDynamicMaxScale(fe);
        double reset = GetResetScale(fe);

        if (e.Key == Key.OemPlus || e.Key == Key.Add)
        {
            Apply(st, st.ScaleX + step, min, dynamicMax);
            e.Handled = true;
        }
        else if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
        {
            Apply(st, st.ScaleX - step, min, dynamicMax);
            e.Handled = true;
        }
        else if (e.Key == Key.D0 || e.Key == Key.NumPad0)
        {
            AnimateScale(st, reset, min, dynamicMax);
            MaxScaleReached?.Invoke(st, reset);
            e.Handled = true;
        }
    }

    private static void OnPreviewMouseWheel(FrameworkElement fe, MouseWheelEventArgs e)
    {
        if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control) return;

        ScaleTransform st = GetScale(fe);
        double step = GetStep(fe);
        double min = GetMinScale(fe);
        double dynamicMax = GetDynamicMaxScale(fe);

        // Only the sign of Delta counts, so one notch (Delta 120) or a bigger delta both move by
        // exactly one step.
        Apply(st, st.ScaleX + (e.Delta > 0 ? step : -step), min, dynamicMax);
        e.Handled = true;
    }

    /// <summary>
    /// Running animations are cleared first, because an active or held animation overrides any
    /// value set directly. For example, with max 2.0, step 0.1 and scale 1.95, the target 2.05
    /// clamps to 2.0, is applied and reported. Another press clamps to 2.0 again and returns within
    /// the 0.0001 tolerance without raising the event.
    /// </summary>
    private static void Apply(ScaleTransform st, double target, double min, double max)
    {
        st.BeginAnimation(ScaleTransform.ScaleXProperty, null);
        st.BeginAnimation(ScaleTransform.ScaleYProperty, null);

        double clamped = Math.Max(min, Math.Min(max, target));
        if (Math.Abs(clamped - st.ScaleX) < 0.0001) return;

        st.ScaleX = clamped;
        st.ScaleY = clamped;

        MaxScaleReached?.Invoke(st, clamped);
    }

    /// <summary>
    /// Animates both axes to the clamped target over 150 ms. With the default hold-end behaviour,
    /// the end value stays on screen until the animation is cleared, which is why Apply and
    /// DetachHandlers clear it. The infinite default max means no upper clamp when a caller leaves
    /// it out.
    /// </summary>
    private static void AnimateScale(ScaleTransform st, double target, double min, double max = double.PositiveInfinity)
    {
        // Stop any active animation on this transform before starting a new one
        st.BeginAnimation(ScaleTransform.ScaleXProperty, null);
        st.BeginAnimation(ScaleTransform.ScaleYProperty, null);

        double clamped = Math.Max(min, Math.Min(max, target));

        Duration dur = new Duration(TimeSpan.FromMilliseconds(150));

        DoubleAnimation animX = new DoubleAnimation(clamped, dur);
        DoubleAnimation animY = new DoubleAnimation(clamped, dur);

        st.BeginAnimation(ScaleTransform.ScaleXProperty, animX);
        st.BeginAnimation(ScaleTransform.ScaleYProperty, animY);

        MaxScaleReached?.Invoke(st, clamped);
    }

    /// <summary>
    /// Largest uniform scale at which the element's unscaled size fits the window, plus 15 percent.
    /// For example, a 1200×800 window and a 600×500 element give min(2.0, 1.6) × 1.15 = 1.84. It
    /// returns 2.0 when there is no window or any size is not positive.
    /// </summary>
    private static double GetDynamicMaxScale(FrameworkElement fe)
    {
        var window = Window.GetWindow(fe);
        if (window == null) return 2.0;

        // Logical size of the window
        double winWidth = window.ActualWidth;
        double winHeight = window.ActualHeight;

        // Logical size of the element (natural size)
        double scale = GetScale(fe).ScaleX;
        // DesiredSize includes the layout transform, so dividing by the current scale recovers the
        // natural size. ActualWidth is used when no desired size has been measured yet.
        double elemWidth = fe.DesiredSize.Width > 0 ? fe.DesiredSize.Width / scale : fe.ActualWidth;
        double elemHeight = fe.DesiredSize.Height > 0 ? fe.DesiredSize.Height / scale : fe.ActualHeight;

        if (elemWidth <= 0 || elemHeight <= 0 || winWidth <= 0 || winHeight <= 0)
            return 2.0;

        double maxScaleX = winWidth / elemWidth;
        double maxScaleY = winHeight / elemHeight;
        double maxScale = Math.Min(maxScaleX, maxScaleY);

        return maxScale * 1.15;
    }
}
