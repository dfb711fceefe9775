using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;

namespace ValleVia.Helpers
{
   /// <summary>
   /// Attached properties that replace an overflowing one-line TextBlock with a continuously
   /// scrolling drawing. Speed is in device-independent pixels per second, with a default of 100.
   /// </summary>
   public static class GPAMarqueeBehaviorHelper
    {
        public static readonly DependencyProperty EnableMarqueeProperty =
            DependencyProperty.RegisterAttached("EnableMarquee", typeof(bool), typeof(GPAMarqueeBehaviorHelper),
                new PropertyMetadata(false, OnEnableChanged));

        public static readonly DependencyProperty MarqueeSpeedProperty =
            DependencyProperty.RegisterAttached("MarqueeSpeed", typeof(double), typeof(GPAMarqueeBehaviorHelper),
                new PropertyMetadata(100.0));

        public static readonly DependencyProperty MarqueeDirectionProperty =
            DependencyProperty.RegisterAttached("MarqueeDirection", typeof(MarqueeDirection), typeof(GPAMarqueeBehaviorHelper),
                new PropertyMetadata(MarqueeDirection.RightToLeft));

        public static bool GetEnableMarquee(DependencyObject obj) => (bool)obj.GetValue(EnableMarqueeProperty);
        public static void SetEnableMarquee(DependencyObject obj, bool value) => obj.SetValue(EnableMarqueeProperty, value);

        public static double GetMarqueeSpeed(DependencyObject obj) => (double)obj.GetValue(MarqueeSpeedProperty);
        public static void SetMarqueeSpeed(DependencyObject obj, double value) => obj.SetValue(MarqueeSpeedProperty, value);

        public static MarqueeDirection GetMarqueeDirection(DependencyObject obj) => (MarqueeDirection)obj.GetValue(MarqueeDirectionProperty);
        public static void SetMarqueeDirection(DependencyObject obj, MarqueeDirection value) => obj.SetValue(MarqueeDirectionProperty, value);

        // Keep a per-TextBlock record of state (offset, running flag, size data)
        private static readonly DependencyProperty StateProperty =
            DependencyProperty.RegisterAttached("State", typeof(State), typeof(GPAMarqueeBehaviorHelper));

        #region Attached Property Handling

        private static State GetState(TextBlock tb) => tb.GetValue(StateProperty) as State;
        private static void SetState(TextBlock tb, State s) => tb.SetValue(StateProperty, s);

        private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBlock tb) return;

            if ((bool)e.NewValue)
            {
                // Start runs on every Loaded. Re-enabling the behaviour while already loaded waits
                // for the next Loaded event.
                tb.Loaded += OnLoaded;
                tb.Unloaded += OnUnloaded;
            }
            else
            {
                tb.Loaded -= OnLoaded;
                tb.Unloaded -= OnUnloaded;
                Stop(tb);
            }
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is TextBlock tb)
                Start(tb);
        }

        private static void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // A TextBlock swapped out by Start has no parent; the host's Unloaded stops it.
            if (sender is TextBlock tb && tb.Parent != null)
                Stop(tb);
        }
        #endregion

        private static void Start(TextBlock tb)
        {
            // Ensure we have measured text
            tb.UpdateLayout();

            string text = tb.Text;
            if (string.IsNullOrWhiteSpace(text))
                return; // nothing to scroll

            double viewWidth = tb.ActualWidth;

            // A width under 5 is treated as not yet laid out. In that case the text stays
            // unchanged and scrolling is not retried.
            if (viewWidth < 5)
                return; // not laid out yet; avoid hiding it

            // Get DPI once
            var dpi = VisualTreeHelper.GetDpi(tb);

            var fmt = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                tb.FlowDirection,
                new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch),
                tb.FontSize,
                tb.Foreground,
                dpi.PixelsPerDip);

            // The trailing-whitespace width is used so a space at the end sets the gap between
            // repeated copies.
            double glyphWidth = fmt.WidthIncludingTrailingWhitespace;
            double lineHeight = fmt.Height;

            // For example, 180 of text in a 200-wide box fits and stays static, while 260 of text
            // in the same box scrolls.
            if (glyphWidth <= viewWidth)
                return; // text fits; no animation needed

            // Temporarily clear original text so that only marquee consumes layout.
            tb.Text = string.Empty;

            // Create the visual marquee host element:
            var drawingVisual = new DrawingVisual();
            var dc = drawingVisual.RenderOpen();

            // Fill the entire DrawingHost with transparency
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, viewWidth, lineHeight));
            dc.Close();


            // Create our dependency-object wrapper for the visual
            var host = new DrawingHost(drawingVisual);
            host.Height = lineHeight;
            host.Width = viewWidth;


            // Inject the visual host in the logical tree where the text block lives.
            host.SnapsToDevicePixels = true;
            host.IsHitTestVisible = false;
            var parentPanel = tb.Parent as Panel;
            // The text is restored and nothing scrolls unless the TextBlock sits directly in a
            // Panel, since only Panel children can be swapped.
            if (parentPanel == null)
            {
                tb.Text = text;
                return;
            }

            int index = parentPanel.Children.IndexOf(tb);
            // The TextBlock is removed from the tree but still read each frame as a font and brush
            // template. Removing it raises Unloaded, which OnUnloaded ignores.
            parentPanel.Children.Remove(tb);
            parentPanel.Children.Insert(index, host);

            // Prepare state
            var state = new State
            {
                TextWidth = glyphWidth,
                ViewWidth = viewWidth,
                Height = lineHeight,
                Speed = GetMarqueeSpeed(tb),
                Direction = GetMarqueeDirection(tb),
                Offset = 0,
                Running = true
            };
            SetState(tb, state);

            // Hook rendering callback
            state.Host = host;
            state.Text = text;
            state.Handler = (_, __) => RenderMarquee(host, text, tb, state);
            CompositionTarget.Rendering += state.Handler;
            host.Unloaded += (_, __) => Stop(tb);
        }
        private static void Stop(TextBlock tb)
        {
            var state = GetState(tb);
            // Once stopped, the TextBlock is put back into the panel with its text; a later
            // Loaded starts it again.
            if (state != null)
            {
                tb.ClearValue(StateProperty);
                state.Running = false;
                CompositionTarget.Rendering -= state.Handler;
                if (state.Host?.Parent is Panel panel)
                {
                    int index = panel.Children.IndexOf(state.Host);
                    panel.Children.RemoveAt(index);
                    panel.Children.Insert(index, tb);
                }
                tb.Text = state.Text;
            }
        }

        private static void RenderMarquee(
            DrawingHost host,
            string text,
            TextBlock template,
            State state)
        {
            if (!state.Running) return;

            // Update offset (smooth pixel delta per frame)
            double deltaPerFrame = state.Speed / 60.0; // assume 60 Hz
            if (state.Direction == MarqueeDirection.RightToLeft)
                state.Offset -= deltaPerFrame;
            else
                state.Offset += deltaPerFrame;

            // Wrap around
            if (state.Offset <= -state.TextWidth)
                state.Offset += state.TextWidth;

            if (state.Offset >= state.TextWidth)
                state.Offset -= state.TextWidth;

            // Create a new DrawingVisual for this frame
            var drawingVisual = new DrawingVisual();
            using (var dc = drawingVisual.RenderOpen())
            {

                // Use the text block's DPI for the FormattedText so that the text is sharp:
                var dpi = VisualTreeHelper.GetDpi(template);

                var fmt = new FormattedText(
                    text,
                    CultureInfo.CurrentCulture,
                    template.FlowDirection,
                    new Typeface(
                        template.FontFamily,
                        template.FontStyle,
                        template.FontWeight,
                        template.FontStretch),
                    template.FontSize,
                    template.Foreground,
                    dpi.PixelsPerDip);

                // Clip to the visible width so it doesn’t bleed outside our object
                dc.PushClip(new RectangleGeometry(new Rect(0, 0, state.ViewWidth, state.Height)));


                // Draw two glyph copies side by side to make a seamless loop.
                double firstX, secondX;
                if (state.Direction == MarqueeDirection.LeftToRight)
                {
                    // The second copy goes on the side the text is moving away from, which fills
                    // the gap behind the first. For a text 300 wide at offset -120, copies are
                    // drawn at -120 and 180.
                    firstX = state.Offset;
                    secondX = state.Offset - state.TextWidth;
                }
                else
                {
                    firstX = state.Offset;
                    secondX = state.Offset + state.TextWidth;
                }
                dc.DrawText(fmt, new Point(firstX, 0));
                dc.DrawText(fmt, new Point(secondX, 0));
                dc.Pop();
            }

            // A new visual is built and drawn every rendered frame while running, and
            // FormattedText is rebuilt from the template each time.
            host.SetVisual(drawingVisual);
        }

        private class State
        {
            public double Offset;
            public double TextWidth;
            public double ViewWidth;
            public double Height;
            public double Speed;
            public MarqueeDirection Direction;
            public bool Running;
            public EventHandler Handler;
            public DrawingHost Host;
            public string Text;
        }

        // Dependency object that simply hosts a Visual (works on .NET 8)
        private class DrawingHost : FrameworkElement
        {
            private Visual _visual;

            public DrawingHost(Visual v)
            {
                _visual = v;
                AddVisualChild(v);
            }

            public void SetVisual(Visual v)
            {
                // The new visual replaces the old one as this element's visual child.
                RemoveVisualChild(_visual);
                _visual = v;
                AddVisualChild(v);
                InvalidateVisual();
            }

            protected override Visual GetVisualChild(int index) => _visual;
            protected override int VisualChildrenCount => 1;
        }
    }
}
