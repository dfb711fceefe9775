/*
 * Shows copyable text with a floating tooltip that prompts a click to copy, then swaps it for a
 * confirmation after copying. One ToolTip instance is held in _activeTooltip and shared by all
 * three mouse handlers. MouseEnter builds or reopens it. MouseLeave closes it and drops it, so the
 * next enter builds a fresh one. MouseLeftButtonUp copies the sender's text, either reuses the
 * existing tooltip by rewriting its icon and text or builds a new one, and closes it after three
 * seconds. Brushes come from FindResource, so the three GPANeutral brush keys must be resolvable
 * from this control.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ValleVia.Helpers;
using log4net;
using SymbolIcon = Wpf.Ui.Controls.SymbolIcon;
using SymbolRegular = Wpf.Ui.Controls.SymbolRegular;
using UiTextBlock = Wpf.Ui.Controls.TextBlock;

namespace ValleVia.Views.General;

public partial class GPACopyableTextBlockUControl : UserControl
{
    #region Field(s)

    private ToolTip _activeTooltip;

    /// <summary>
    /// Minimum gap in milliseconds between two accepted MouseEnter events; closer ones are ignored.
    /// </summary>
    private const int DOUBLE_CLICK_THRESHOLD_MS = 300;

    /// <summary>
    /// Starts at MinValue so the first MouseEnter always passes the gap check; it is updated only
    /// on accepted enters.
    /// </summary>
    private DateTime _lastClickTime = DateTime.MinValue;

    #endregion

    #region Shared Logger(s)

    private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPACopyableTextBlockUControl)));

    #endregion

    #region Dependency Properties

    /// <summary>
    /// Text and the two tooltip properties default to empty, "Click to copy" and a fixed icon value
    /// respectively.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(GPACopyableTextBlockUControl), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty TooltipTextProperty =
        DependencyProperty.Register("TooltipText", typeof(string), typeof(GPACopyableTextBlockUControl), new PropertyMetadata("Click to copy"));

    public static readonly DependencyProperty TooltipIconProperty =
        DependencyProperty.Register("TooltipIcon", typeof(SymbolRegular), typeof(GPACopyableTextBlockUControl), new PropertyMetadata((SymbolRegular)61109));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string TooltipText
    {
        get => (string)GetValue(TooltipTextProperty);
        set => SetValue(TooltipTextProperty, value);
    }

    public SymbolRegular TooltipIcon
    {
        get => (SymbolRegular)GetValue(TooltipIconProperty);
        set => SetValue(TooltipIconProperty, value);
    }

    #endregion

    public GPACopyableTextBlockUControl()
    {
        InitializeComponent();
    }

    #region Event Handler(s)

    /// <summary>
    /// Reopens or creates the hint tooltip at the mouse position, anchored to the hovered element.
    /// </summary>
    private void CopyableText_MouseEnter(object sender, MouseEventArgs e)
    {
        if (sender is not FrameworkElement element) return;

        var now = DateTime.Now;
        // Example: with enters at 0 ms and 200 ms, the second is ignored because 200 < 300. An
        // enter at 350 ms is handled and becomes the new reference time.
        if ((now - _lastClickTime).TotalMilliseconds < DOUBLE_CLICK_THRESHOLD_MS) return;

        _lastClickTime = now;

        // A tooltip still held here, such as the one from a click that has not timed out, is
        // reopened as is instead of being rebuilt.
        if (_activeTooltip is not null)
        {
            _activeTooltip.IsOpen = true;
            return;
        }

        // StaysOpen keeps the tooltip visible until a handler closes it. Each FindResource call
        // throws if its brush key cannot be found.
        _activeTooltip = new ToolTip
        {
            Placement = PlacementMode.Mouse,
            StaysOpen = true,
            HasDropShadow = true,
            Background = (Brush)FindResource("GPANeutral900Brush"),
            Foreground = (Brush)FindResource("GPANeutral50Brush"),
            BorderBrush = (Brush)FindResource("GPANeutral600Brush"),
            Padding = new Thickness(8, 0, 8, 0),
            PlacementTarget = element
        };

        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };

        var icon = new SymbolIcon
        {
            Symbol = (SymbolRegular)61109,
            Margin = new Thickness(0, 5, 5, 0),
            FontSize = 14
        };

        var text = new UiTextBlock
        {
            Text = GPALanguagesHelper.Instance.Text["ClickToCopy"],
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 14
        };

        panel.Children.Add(icon);
        panel.Children.Add(text);

        _activeTooltip.Content = panel;
        element.ToolTip = _activeTooltip;
        _activeTooltip.IsOpen = true;
    }

    /// <summary>
    /// Clearing the reference makes the next accepted enter build a new tooltip rather than reuse
    /// this one.
    /// </summary>
    private void CopyableText_MouseLeave(object sender, MouseEventArgs e)
    {
        if (_activeTooltip is not null)
        {
            _activeTooltip.IsOpen = false;
            _activeTooltip = null;
        }
    }

    private async void CopyableText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement element) return;

        // The text is read from the sender and not from the Text property. A UiTextBlock gives its
        // Text, a ContentControl gives its Content as a string, and any other element gives its
        // ToolTip as a string.
        string textToCopy = element switch
        {
            UiTextBlock textBlock => textBlock.Text,
            ContentControl contentControl => contentControl.Content?.ToString() ?? "",
            _ => element.ToolTip?.ToString() ?? ""
        };

        if (string.IsNullOrWhiteSpace(textToCopy)) return;

        Clipboard.SetDataObject(textToCopy);

        // No tooltip is held, for example after MouseLeave. A confirmation tooltip is built below
        // the element.
        if (_activeTooltip is null)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new SymbolIcon
            {
                Symbol = (SymbolRegular)62101,
                Margin = new Thickness(0, 5, 5, 0),
                FontSize = 14
            });
            panel.Children.Add(new UiTextBlock
            {
                Text = GPALanguagesHelper.Instance.Text["Copied"],
                FontSize = 14
            });

            _activeTooltip = new ToolTip
            {
                Placement = PlacementMode.Bottom,
                StaysOpen = true,
                Padding = new Thickness(8, 0, 8, 0),
                HasDropShadow = true,
                Background = (Brush)FindResource("GPANeutral900Brush"),
                Foreground = (Brush)FindResource("GPANeutral50Brush"),
                BorderBrush = (Brush)FindResource("GPANeutral600Brush"),
                PlacementTarget = element,
                Content = panel
            };

            element.ToolTip = _activeTooltip;
        }
        else if (_activeTooltip.Content is StackPanel stack)
        {
            // The existing panel is rewritten in place. Only its first UiTextBlock and first
            // SymbolIcon are changed, and either step is skipped if no such child exists.
            var text = stack.Children.OfType<UiTextBlock>().FirstOrDefault();
            if (text is not null)
            {
                text.Text = GPALanguagesHelper.Instance.Text["Copied"];
                text.FontSize = 14;
            }

            var icon = stack.Children.OfType<SymbolIcon>().FirstOrDefault();
            if (icon is not null)
            {
                icon.Margin = new Thickness(0, 5, 5, 0);
                icon.Symbol = (SymbolRegular)62101;
                icon.FontSize = 14;
            }
        }

        _activeTooltip.StaysOpen = true;
        _activeTooltip.IsOpen = true;

        // The continuation resumes on the UI thread, so the tooltip can be closed directly
        // afterwards.
        await Task.Delay(3000);

        // Whatever tooltip the field holds after the three seconds is closed and cleared. This can
        // be a newer one created by a later enter.
        if (_activeTooltip is not null)
        {
            _activeTooltip.IsOpen = false;
            _activeTooltip = null;
        }
    }

    #endregion
}
