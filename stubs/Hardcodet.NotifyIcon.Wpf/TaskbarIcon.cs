// Stand-in for Hardcodet.NotifyIcon.Wpf (Hardcodet.Wpf.TaskbarNotification): the tray icon on top of
// Windows Forms' NotifyIcon, with only the members ValleVia calls.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification;

public enum BalloonIcon { None, Info, Warning, Error }

/// <summary>An icon in the notification area: the context menu opens on a right click, a double
/// click runs <see cref="DoubleClickCommand"/>, and balloons show beside it.</summary>
public class TaskbarIcon : FrameworkElement, IDisposable
{
    public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(
        nameof(IconSource), typeof(ImageSource), typeof(TaskbarIcon),
        new PropertyMetadata(null, (d, e) => ((TaskbarIcon)d).SetIcon(e.NewValue as ImageSource)));
    public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(
        nameof(ToolTipText), typeof(string), typeof(TaskbarIcon),
        new PropertyMetadata(string.Empty, (d, e) => ((TaskbarIcon)d)._notifyIcon.Text = e.NewValue as string ?? string.Empty));
    /// <summary>
    /// TrayToolTip is only stored here, and the stub shows only ToolTipText. Hardcodet shows this
    /// element as the tooltip while the pointer rests on the icon.
    /// </summary>
    public static readonly DependencyProperty TrayToolTipProperty = DependencyProperty.Register(
        nameof(TrayToolTip), typeof(UIElement), typeof(TaskbarIcon), new PropertyMetadata(null));
    public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.Register(
        nameof(DoubleClickCommand), typeof(ICommand), typeof(TaskbarIcon), new PropertyMetadata(null));

    private readonly System.Windows.Forms.NotifyIcon _notifyIcon = new();
    private Popup? _balloon;
    private DispatcherTimer? _balloonTimer;

    public TaskbarIcon()
    {
        _notifyIcon.MouseUp += (_, e) =>
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right && ContextMenu is { } menu)
            {
                menu.Placement = PlacementMode.MousePoint;
                menu.IsOpen = true;
            }
        };
        _notifyIcon.MouseDoubleClick += (_, _) =>
        {
            if (DoubleClickCommand?.CanExecute(null) == true)
                DoubleClickCommand.Execute(null);
        };
    }

    public ImageSource? IconSource { get => (ImageSource?)GetValue(IconSourceProperty); set => SetValue(IconSourceProperty, value); }
    public string ToolTipText { get => (string)GetValue(ToolTipTextProperty); set => SetValue(ToolTipTextProperty, value); }
    public UIElement? TrayToolTip { get => (UIElement?)GetValue(TrayToolTipProperty); set => SetValue(TrayToolTipProperty, value); }
    public ICommand? DoubleClickCommand { get => (ICommand?)GetValue(DoubleClickCommandProperty); set => SetValue(DoubleClickCommandProperty, value); }

    public void ShowBalloonTip(string title, string message, BalloonIcon symbol) =>
        _notifyIcon.ShowBalloonTip(5000, title, message, symbol switch
        {
            BalloonIcon.Info => System.Windows.Forms.ToolTipIcon.Info,
            BalloonIcon.Warning => System.Windows.Forms.ToolTipIcon.Warning,
            BalloonIcon.Error => System.Windows.Forms.ToolTipIcon.Error,
            _ => System.Windows.Forms.ToolTipIcon.None,
        });

    /// <summary>Shows <paramref name="balloon"/> above the notification area; it closes after
    /// <paramref name="timeout"/> milliseconds, or stays when that is null.</summary>
    public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
    {
        CloseBalloon();
        // The balloon is pinned to the lower-right corner of the work area, measured at its
        // desired size. Hardcodet places it at the tray's own location.
        var area = SystemParameters.WorkArea;
        balloon.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
        _balloon = new Popup
        {
            Child = balloon,
            PopupAnimation = animation,
            AllowsTransparency = true,
            Placement = PlacementMode.AbsolutePoint,
            HorizontalOffset = area.Right - balloon.DesiredSize.Width,
            VerticalOffset = area.Bottom - balloon.DesiredSize.Height,
            IsOpen = true,
        };
        if (timeout is int ms)
        {
            _balloonTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
            _balloonTimer.Tick += (_, _) => CloseBalloon();
            _balloonTimer.Start();
        }
    }

    public void CloseBalloon()
    {
        _balloonTimer?.Stop();
        _balloonTimer = null;
        if (_balloon is null)
            return;
        _balloon.IsOpen = false;
        _balloon.Child = null;
        _balloon = null;
    }

    public void Dispose()
    {
        CloseBalloon();
        _notifyIcon.Visible = false;
        _notifyIcon.Dispose();
    }

    private void SetIcon(ImageSource? source)
    {
        // Here the tray icon is visible only while a resource-backed icon is set. Hardcodet
        // instead ties the icon's presence to the element's Visibility.
        if (source is null || !Uri.TryCreate(source.ToString(), UriKind.Absolute, out var uri))
        {
            _notifyIcon.Visible = false;
            return;
        }
        using var stream = System.Windows.Application.GetResourceStream(uri)?.Stream;
        _notifyIcon.Icon = stream is null ? null : new System.Drawing.Icon(stream);
        _notifyIcon.Visible = _notifyIcon.Icon is not null;
    }
}
