/*
 * Switches the WPF application between a dark and a light resource dictionary, either by explicit
 * choice or by following the operating system theme through a watcher object, and stores the
 * choice in the INI session section. SetDarkTheme, SetLightTheme and EnableSystemThemeWatcher
 * update the selected kind and apply the dictionary through ApplyDarkThemeOnly or
 * ApplyLightThemeOnly. They then save the choice and raise ThemeKindChanged. ApplyTheme swaps the
 * merged dictionary, records the effective kind, re-applies templates and raises ThemeChanged,
 * after which RefreshTrayMenu rebuilds the tray menu and tooltip. All state is static and shared,
 * and _lock is taken only inside EnableSystemThemeWatcher and DisableSystemThemeWatcher.
 */
using ValleVia.Enums;
using ValleVia.Helpers;
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ValleVia.Constants;

namespace ValleVia.Services
{
    public class GPAThemeManagerService
    {
        /// <summary>
        /// ThemeChanged fires after every successful dictionary swap, including swaps driven by the
        /// OS watcher. ThemeKindChanged fires only when a setter or EnableSystemThemeWatcher moves
        /// the selection to a different kind.
        /// </summary>
        public static event Action? ThemeChanged;
        public static event Action<GPAGUIEnum.ThemeKind>? ThemeKindChanged;
        /// <summary>
        /// ApplyTheme searches for this substring to find and remove the theme dictionary that is
        /// currently merged, so every theme URI passed to it must contain it; both paths below do.
        /// </summary>
        public const string PREFIX_PATH_THEME = "/Themes/";
        public const string PATH_THEME_DARK = "Resources/Themes/GPADarkTheme.xaml";
        public const string PATH_THEME_LIGHT = "Resources/Themes/GPALightTheme.xaml";
        private static readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAThemeManagerService)));
        private static readonly object _lock = new();
        /// <summary>
        /// _currentThemeKind is the selection: null until the first setter runs, and SYSTEM while
        /// following the OS. _effectiveThemeKind is the dictionary actually merged, and ApplyTheme
        /// only ever sets it to DARK or LIGHT.
        /// </summary>
        private static GPAGUIEnum.ThemeKind? _currentThemeKind;
        private static GPAGUIEnum.ThemeKind _effectiveThemeKind;
        public static GPAGUIEnum.ThemeKind? CurrentThemeKind => _currentThemeKind;
        public static GPAGUIEnum.ThemeKind EffectiveThemeKind => _effectiveThemeKind;
        private static GPASystemThemeWatcherService? _systemThemeWatcher;
        /// <summary>
        /// The cancellation source, the popup and the in-flight flag are shared by the tray hover
        /// handlers below and are not guarded by _lock.
        /// </summary>
        private static CancellationTokenSource? _openPopupCts;
        private static Popup _trayPopup = new Popup();
        private static bool _isOpeningTrayPopup = false;

        /// <summary>
        /// Reads the saved theme name and applies it, and is meant to run at startup. The three
        /// recognised names are applied with isInit true, so the value is set in memory without
        /// starting an asynchronous save. An empty or unrecognised value falls back to dark with
        /// isInit false, so that fallback is saved. Any exception is logged and the current theme
        /// stays as it is.
        /// </summary>
        public static void Initialize()
        {
            try
            {
                var themeToUseFromIni = GPAIniService.Instance.GetValue(GPAIniConstants.AppSession.KEY_SESSION, GPAIniConstants.AppSession.Key.THEME);
                if (String.IsNullOrEmpty(themeToUseFromIni))
                {
                    Logger.Error("THEME FROM INI IS NULL. USE DEFAULT DARK THEME.");
                    SetDarkTheme();
                    return;
                }

                // Matching is exact and case-sensitive, so a stored "dark" in lowercase takes the
                // default branch and ends as Dark.
                switch (themeToUseFromIni)
                {
                    case "Light":
                        SetLightTheme(true);
                        break;
                    case "Dark":
                        SetDarkTheme(true);
                        break;
                    case "System":
                        EnableSystemThemeWatcher(true);
                        break;
                    default:
                        Logger.Error($"THEME FROM INI IS INVALID: {themeToUseFromIni}. USE DEFAULT DARK THEME.");
                        SetDarkTheme();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Maps the kind to the same three strings Initialize matches, so a saved value reads back
        /// as the same selection. Any other enum value throws, and the calling setter catches and
        /// logs it after the theme has already been applied. Outside initialization SaveAsync is
        /// started but not awaited.
        /// </summary>
        private static void SaveThemeKindToIni(GPAGUIEnum.ThemeKind themeKind, Boolean isInit)
        {
            var themeValue = themeKind switch
            {
                GPAGUIEnum.ThemeKind.DARK => "Dark",
                GPAGUIEnum.ThemeKind.LIGHT => "Light",
                GPAGUIEnum.ThemeKind.SYSTEM => "System",
                _ => throw new ArgumentOutOfRangeException(nameof(themeKind), themeKind, "Unsupported theme kind.")
            };

            GPAIniService.Instance.SetValue(GPAIniConstants.AppSession.KEY_SESSION, GPAIniConstants.AppSession.Key.THEME, themeValue);

            if (!isInit)
            {
                GPAIniService.Instance.SaveAsync();
            }
        }

        /// <summary>
        /// Switches to following the OS theme. Under the lock it returns early when SYSTEM is
        /// already selected with a live watcher, creates and subscribes the watcher at most once,
        /// and reads the current OS setting. isChanged makes ThemeKindChanged fire only on a real
        /// switch to SYSTEM, while the INI value is written on every call that gets past the early
        /// return.
        /// </summary>
        public static void EnableSystemThemeWatcher(Boolean isInit = false)
        {
            try
            {
                bool isDark;
                bool isChanged;
                lock (_lock)
                {
                    // Both conditions are needed: if DisableSystemThemeWatcher was called directly
                    // while SYSTEM stayed selected, this call gets past the check and recreates
                    // the watcher.
                    if (_currentThemeKind == GPAGUIEnum.ThemeKind.SYSTEM && _systemThemeWatcher != null)
                    {
                        return;
                    }

                    isChanged = _currentThemeKind != GPAGUIEnum.ThemeKind.SYSTEM;
                    if (_systemThemeWatcher == null)
                    {
                        _systemThemeWatcher = new GPASystemThemeWatcherService();
                        _systemThemeWatcher.SystemThemeChanged += OnSystemThemeChanged;
                    }

                    _currentThemeKind = GPAGUIEnum.ThemeKind.SYSTEM;
                    isDark = _systemThemeWatcher.IsDarkTheme();
                }

                Logger.Debug($"[THEME-SYSTEM-DETECT] " +
                    $"IsDark={isDark}, " +
                    $"Selected={_currentThemeKind}, " +
                    $"EffectiveBefore={_effectiveThemeKind}");

                if (isDark)
                {
                    ApplyDarkThemeOnly();
                }
                else
                {
                    ApplyLightThemeOnly();
                }

                // A ThemeChanged handler raised inside ApplyTheme may have selected another kind.
                // In that case the newer selection owns the INI value and event, and this call
                // stops here.
                if (_currentThemeKind != GPAGUIEnum.ThemeKind.SYSTEM)
                {
                    return;
                }

                SaveThemeKindToIni(GPAGUIEnum.ThemeKind.SYSTEM, isInit);
                if (isChanged)
                {
                    ThemeKindChanged?.Invoke(GPAGUIEnum.ThemeKind.SYSTEM);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Unsubscribes, disposes and clears the watcher so that EnableSystemThemeWatcher creates a
        /// fresh one next time. It leaves _currentThemeKind unchanged, because the setters that
        /// call it assign their own kind afterwards. With no watcher it does nothing.
        /// </summary>
        public static void DisableSystemThemeWatcher()
        {
            try
            {
                lock (_lock)
                {
                    if (_systemThemeWatcher == null)
                    {
                        return;
                    }

                    _systemThemeWatcher.SystemThemeChanged -= OnSystemThemeChanged;
                    _systemThemeWatcher.Dispose();
                    _systemThemeWatcher = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Re-applies the matching dictionary only while SYSTEM is still selected, so a
        /// notification that arrives after a switch to an explicit theme is ignored. It neither
        /// saves nor raises ThemeKindChanged, because the selection stays SYSTEM; only ThemeChanged
        /// fires, through ApplyTheme.
        /// </summary>
        private static void OnSystemThemeChanged(Boolean isDark)
        {
            try
            {
                if (_currentThemeKind != GPAGUIEnum.ThemeKind.SYSTEM)
                {
                    return;
                }

                if (isDark)
                {
                    ApplyDarkThemeOnly();
                }
                else
                {
                    ApplyLightThemeOnly();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Applies a dictionary and rebuilds the tray visuals without touching the selection, the
        /// INI value or ThemeKindChanged. The explicit path and the OS path share these two
        /// helpers.
        /// </summary>
        private static void ApplyDarkThemeOnly()
        {
            ApplyTheme(new Uri(PATH_THEME_DARK, UriKind.Relative));
            RefreshTrayMenu();
        }

        private static void ApplyLightThemeOnly()
        {
            ApplyTheme(new Uri(PATH_THEME_LIGHT, UriKind.Relative));
            RefreshTrayMenu();
        }

        /// <summary>
        /// Removes the first merged dictionary whose Source contains the theme prefix and adds a
        /// new dictionary for themeUri. The effective kind is read from the file name in the new
        /// Source. A URI naming neither theme file is still merged, but it leaves
        /// _effectiveThemeKind unchanged and logs a warning. Any exception is logged, and
        /// ThemeChanged is then not raised.
        /// </summary>
        public static void ApplyTheme(Uri themeUri)
        {
            try
            {
                // The comparison is case-insensitive on OriginalString, and dictionaries without a
                // Source are skipped.
                var existing = Application.Current.Resources.MergedDictionaries
                    .FirstOrDefault(d => d.Source != null && d.Source.OriginalString.Contains(PREFIX_PATH_THEME, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                {
                    Application.Current.Resources.MergedDictionaries.Remove(existing);
                }

                var dict = new ResourceDictionary { Source = themeUri };
                Application.Current.Resources.MergedDictionaries.Add(dict);
                var source = dict.Source?.OriginalString ?? string.Empty;
                if (source.Contains("GPALightTheme.xaml", StringComparison.OrdinalIgnoreCase))
                {
                    _effectiveThemeKind = GPAGUIEnum.ThemeKind.LIGHT;
                }
                else if (source.Contains("GPADarkTheme.xaml", StringComparison.OrdinalIgnoreCase))
                {
                    _effectiveThemeKind = GPAGUIEnum.ThemeKind.DARK;
                }
                else
                {
                    Logger.Warn($"[THEME-APPLY] CANNOT DETERMINE EFFECTIVE THEME SOURCE={source}");
                }

                // Calls ApplyTemplate on every MenuItem and TaskbarIcon found in each open
                // window's visual tree. FindVisualChildren yields descendants only, so a window
                // that is itself one of these types is not included.
                foreach (Window window in Application.Current.Windows)
                {
                    foreach (Object obj in FindVisualChildren<MenuItem>(window))
                    {
                        ((FrameworkElement)obj).ApplyTemplate();
                    }

                    foreach (Object obj in FindVisualChildren<TaskbarIcon>(window))
                    {
                        ((FrameworkElement)obj).ApplyTemplate();
                    }
                }

                // Raised only after the dictionary is merged and the template pass completes, so
                // subscribers see the new resources.
                ThemeChanged?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Selects the dark theme explicitly. The watcher is disposed first, even when dark is
        /// already selected, so the OS theme no longer drives the UI. A repeat call returns without
        /// re-applying, saving or raising events. isInit true, passed by Initialize, skips the
        /// asynchronous INI save.
        /// </summary>
        public static void SetDarkTheme(Boolean isInit = false)
        {
            try
            {
                DisableSystemThemeWatcher();

                if (_currentThemeKind == GPAGUIEnum.ThemeKind.DARK)
                {
                    return;
                }

                _currentThemeKind = GPAGUIEnum.ThemeKind.DARK;
                ApplyDarkThemeOnly();

                // ApplyTheme raises ThemeChanged, and a handler may have selected another kind. If
                // so, this call leaves saving and notification to that newer selection.
                if (_currentThemeKind != GPAGUIEnum.ThemeKind.DARK)
                {
                    return;
                }

                SaveThemeKindToIni(GPAGUIEnum.ThemeKind.DARK, isInit);
                ThemeKindChanged?.Invoke(GPAGUIEnum.ThemeKind.DARK);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Mirrors SetDarkTheme for the light dictionary, with the same order: dispose the watcher,
        /// return early on a repeat call, apply, re-check, save, notify.
        /// </summary>
        public static void SetLightTheme(Boolean isInit = false)
        {
            try
            {
                DisableSystemThemeWatcher();

                if (_currentThemeKind == GPAGUIEnum.ThemeKind.LIGHT)
                {
                    return;
                }

                _currentThemeKind = GPAGUIEnum.ThemeKind.LIGHT;
                ApplyLightThemeOnly();

                if (_currentThemeKind != GPAGUIEnum.ThemeKind.LIGHT)
                {
                    return;
                }

                SaveThemeKindToIni(GPAGUIEnum.ThemeKind.LIGHT, isInit);
                ThemeKindChanged?.Invoke(GPAGUIEnum.ThemeKind.LIGHT);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Rebuilds the tray icon's context menu and tooltip after each dictionary swap. The icon
        /// is the application resource "AppTray", and if it is absent nothing happens. Each call
        /// loads the tray style dictionary anew and takes its menu. That menu keeps the old menu's
        /// DataContext, or takes the icon's own DataContext when the old menu had none.
        /// </summary>
        private static void RefreshTrayMenu()
        {
            try
            {
                var taskbarIcon = Application.Current.Resources["AppTray"] as TaskbarIcon;
                if (taskbarIcon != null)
                {
                    var oldContextMenu = taskbarIcon.ContextMenu;
                    var oldDataContext = oldContextMenu?.DataContext;
                    var updatedResources = new ResourceDictionary
                    {
                        Source = new Uri("pack://application:,,,/Resources/Styles/GPAMenuItemSystemTrayStyle.xaml", UriKind.Absolute)
                    };

                    // If the key is missing or is not a ContextMenu, the previous menu stays
                    // attached.
                    var newContextMenu = updatedResources["GPATrayContextMenu"] as ContextMenu;
                    if (newContextMenu != null)
                    {
                        newContextMenu.DataContext = oldDataContext ?? taskbarIcon.DataContext;
                        taskbarIcon.ContextMenu = newContextMenu;
                    }

                    // The tooltip is cleared before the lookup, so if "GPATrayToolTip" is missing
                    // the icon ends up with no tray tooltip.
                    taskbarIcon.TrayToolTip = null;
                    var trayTooltip = Application.Current.Resources["GPATrayToolTip"] as ToolTip;
                    if (trayTooltip != null)
                    {
                        trayTooltip.SetResourceReference(Control.ForegroundProperty, "WindowForeground");
                        trayTooltip.SetResourceReference(Control.BackgroundProperty, "GPANeutral900Brush");
                        trayTooltip.SetResourceReference(Control.BorderBrushProperty, "GPABorderLoginBrush");

                        // The visible label is a rounded Border around this TextBlock. Both take
                        // colours and fonts through SetResourceReference, so they follow later
                        // dictionary swaps the way DynamicResource does.
                        var textBlock = new TextBlock
                        {
                            Text = "GoPaperless Agent",
                            TextAlignment = TextAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(0, 0, 0, -3),
                        };
                        textBlock.SetResourceReference(TextBlock.ForegroundProperty, "WindowForeground");
                        textBlock.SetResourceReference(TextBlock.FontFamilyProperty, "Font.Primary");
                        textBlock.SetResourceReference(TextBlock.FontSizeProperty, "FontSize.Caption");

                        var border = new Border
                        {
                            Padding = new Thickness(10),
                            BorderThickness = new Thickness(1),
                            CornerRadius = new CornerRadius(6),
                            Child = textBlock,
                        };
                        border.SetResourceReference(Border.BackgroundProperty, "WindowBackground");
                        border.SetResourceReference(Border.BorderBrushProperty, "GPABorderLoginBrush");

                        trayTooltip.Content = border;
                        trayTooltip.VerticalContentAlignment = VerticalAlignment.Center;
                        trayTooltip.Padding = new Thickness(10);
                        trayTooltip.Background = Brushes.Transparent;
                        trayTooltip.BorderBrush = Brushes.Transparent;
                        trayTooltip.BorderThickness = new Thickness(0);
                        // With OverridesDefaultStyle and a template that is only a
                        // ContentPresenter, the ToolTip draws none of its own chrome, and only the
                        // Border content is shown.
                        trayTooltip.OverridesDefaultStyle = true;
                        trayTooltip.Template = new ControlTemplate(typeof(ToolTip))
                        {
                            VisualTree = new FrameworkElementFactory(typeof(ContentPresenter))
                        };

                        taskbarIcon.TrayToolTip = trayTooltip;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// After a 500 ms delay, shows the shared popup at the mouse with the same label. The guard
        /// passes only while StaysOpen is false. Setting it to true blocks later calls from
        /// rebuilding the popup until TrayToolTipClose resets it.
        /// </summary>
        private static async void TrayToolTipOpen(object sender, RoutedEventArgs e)
        {
            if (!_trayPopup.StaysOpen)
            {
                await Task.Delay(500);
                var textBlock = new TextBlock
                {
                    Text = "GoPaperless Agent",
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 0, -3),
                };
                textBlock.SetResourceReference(TextBlock.ForegroundProperty, "WindowForeground");
                textBlock.SetResourceReference(TextBlock.FontFamilyProperty, "Font.Primary");
                textBlock.SetResourceReference(TextBlock.FontSizeProperty, "FontSize.Caption");

                var border = new Border
                {
                    Padding = new Thickness(10),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Child = textBlock,
                };
                border.SetResourceReference(Border.BackgroundProperty, "WindowBackground");
                border.SetResourceReference(Border.BorderBrushProperty, "GPABorderLoginBrush");

                _trayPopup.Placement = PlacementMode.Mouse;
                _trayPopup.AllowsTransparency = true;
                _trayPopup.StaysOpen = true;
                _trayPopup.PopupAnimation = PopupAnimation.Fade;
                _trayPopup.Child = border;
                _trayPopup.IsOpen = true;

                Logger.Debug(">>> TOOLTIP OPEND");
            }
        }

        /// <summary>
        /// Resets StaysOpen so that the next TrayToolTipOpen passes its guard, then hides the
        /// popup.
        /// </summary>
        private static void TrayToolTipClose(object sender, RoutedEventArgs e)
        {
            _trayPopup.StaysOpen = false;
            _trayPopup.IsOpen = false;

            Logger.Debug(">>> TOOLTIP CLOSED");
        }

        /// <summary>
        /// Opens the same popup once the pointer has stayed over the tray for one second.
        /// _isOpeningTrayPopup stops a second wait from starting while one is pending, and
        /// _openPopupCts lets HideTrayPopup cancel the wait.
        /// </summary>
        private static async void TrayMouseMove(object sender, RoutedEventArgs e)
        {
            if (_trayPopup == null) return;

            // Nếu popup đang mở thì không cần làm gì
            if (_trayPopup.IsOpen)
            {
                return;
            }

            // Nếu đang trong quá trình chờ mở popup thì bỏ qua
            if (_isOpeningTrayPopup)
            {
                return;
            }

            _isOpeningTrayPopup = true;

            // Hủy delay cũ nếu user mouse move liên tục
            _openPopupCts?.Cancel();
            _openPopupCts = new CancellationTokenSource();
            var token = _openPopupCts.Token;

            try
            {
                // A cancel during the delay throws TaskCanceledException, which is caught below.
                // The explicit check covers a cancel that arrives just after the delay completes.
                await Task.Delay(1000, token);
                if (token.IsCancellationRequested) return;

                // IsOpen is checked again inside the dispatcher call, because another handler may
                // have opened the popup during the one-second wait.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (_trayPopup.IsOpen)
                    {
                        return;
                    }

                    var textBlock = new TextBlock
                    {
                        Text = "GoPaperless Agent",
                        TextAlignment = TextAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, 0, 0, -3),
                    };
                    textBlock.SetResourceReference(TextBlock.ForegroundProperty, "WindowForeground");
                    textBlock.SetResourceReference(TextBlock.FontFamilyProperty, "Font.Primary");
                    textBlock.SetResourceReference(TextBlock.FontSizeProperty, "FontSize.Caption");

                    var border = new Border
                    {
                        Padding = new Thickness(10),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(6),
                        Child = textBlock,
                    };
                    border.SetResourceReference(Border.BackgroundProperty, "WindowBackground");
                    border.SetResourceReference(Border.BorderBrushProperty, "GPABorderLoginBrush");

                    // Measuring with unlimited space gives the border's natural size before it is
                    // shown, which the offsets below need.
                    border.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                    double width = border.DesiredSize.Width;
                    double height = border.DesiredSize.Height;

                    _trayPopup.Placement = PlacementMode.MousePoint;
                    _trayPopup.AllowsTransparency = true;

                    // This centres the popup horizontally on the pointer and places it 20 units
                    // above it. For a border measuring 140 by 36 the offsets are -70 and -56.
                    _trayPopup.HorizontalOffset = -(width / 2);
                    _trayPopup.VerticalOffset = -(height + 20);
                    _trayPopup.StaysOpen = true;
                    _trayPopup.PopupAnimation = PopupAnimation.Fade;
                    _trayPopup.Child = border;
                    _trayPopup.IsOpen = true;
                });
            }
            catch (TaskCanceledException)
            {
                // user di chuột nhanh qua -> không mở
            }
            finally
            {
                // The flag is cleared on every exit, including cancellation, so the next mouse
                // move can schedule a new open.
                _isOpeningTrayPopup = false;
            }
        }

        /// <summary>
        /// Cancels any pending open, clears the in-flight flag and hides the popup. StaysOpen is
        /// left as it is, so TrayToolTipOpen stays blocked until TrayToolTipClose runs.
        /// </summary>
        private static void HideTrayPopup(object sender, RoutedEventArgs e)
        {
            _openPopupCts?.Cancel();
            _isOpeningTrayPopup = false;

            if (_trayPopup != null)
            {
                _trayPopup.IsOpen = false;
            }
        }

        // Helper method
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject? depObj) where T : DependencyObject
        {
            // Walks the visual tree depth-first in pre-order and yields every descendant of type
            // T, including matches nested inside other matches, but not the root. A null root
            // yields nothing, and each tree level adds one nested iterator.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child is T t)
                    {
                        yield return t;
                    }

                    foreach (var childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
