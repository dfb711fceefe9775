/*
 * Code-behind for the main window. It builds the main view model from a shared auth data model, a
 * navigation service and the dialog-stack service taken from the app's service provider, and makes
 * it the DataContext. It also handles the custom title-bar commands and dragging. Close and
 * minimize requests go through a guard service, which hides the window to the tray instead of
 * exiting unless AllowApplicationExit was called first. Resizing pushes the new width into the
 * current view model and, through a debounce timer, recomputes the width of the company-name
 * marquee and restarts its scrolling animation. The back button on the payment view opens a
 * blocking cancel-payment dialog and, on confirm, runs the parent view model's delete-bill
 * command.
 */
using CommunityToolkit.Mvvm.Messaging;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Controls.Auth;
using ValleVia.Models.Dialogs.Certificate;
using ValleVia.ViewModels.Controls.Auth.Login;
using ValleVia.ViewModels.Controls.Certificate;
using ValleVia.ViewModels.Controls.PlanBillingV2.Enterprise;
using ValleVia.ViewModels.Controls.PlanBillingV2.General;
using ValleVia.ViewModels.Controls.PlanBillingV2.Personal;
using ValleVia.ViewModels.Dialogs;
using ValleVia.ViewModels.General;
using ValleVia.ViewModels.Windows;
using ValleVia.Services;
using ValleVia.Views.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Wpf.Ui.Controls;

namespace ValleVia
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : FluentWindow
    {
        /// <summary>
        /// Logger named from MainWindow's type through GPAAssemblyHelper; handlers below log caught
        /// exceptions here instead of letting them escape the WPF event pipeline.
        /// </summary>
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(MainWindow)));
        /// <summary>
        /// Armed by the Move command and consumed by the next left-button press on the window,
        /// which calls DragMove and then clears the flag and restores the arrow cursor, so one Move
        /// click allows one drag.
        /// </summary>
        private bool _isPendingDrag = false;
        public readonly GPAMainViewModel mainViewModel; // 由於 mainViewModel 在 MainWindow 內部衍生變數為了使用方便直接設定為可讀取
        /// <summary>
        /// Created once in FluentWindow_Loaded; its Tick stops the timer before recomputing, so
        /// each Start leads to a single UpdateCompanyNameMaxWidth call rather than a repeating one.
        /// </summary>
        private DispatcherTimer _resizeDebounceTimer; // 防抖動計時器

        /// <summary>
        /// Subtracted in UpdateCompanyNameMaxWidth together with the measured widths of the
        /// left-side title elements to get the marquee's room.
        /// </summary>
        private const double TitleBarRightReserved = 220.0;    // 右側保留寬度（FontIcon + 三個 Button + 間距）
        /// <summary>
        /// True only while TryHideToTrayAsync runs; it rejects nested hide attempts and makes
        /// FluentWindow_StateChanged skip its minimize handling until the current attempt finishes.
        /// </summary>
        private bool _isHandlingHideToTray;
        /// <summary>
        /// Set only by AllowApplicationExit and never cleared in this class; once true,
        /// FluentWindow_Closing lets the close go through instead of hiding to the tray.
        /// </summary>
        private bool _allowApplicationExit;
        /// <summary>
        /// Updated in FluentWindow_StateChanged only for non-minimized states, so it holds Normal
        /// or Maximized; RestoreWindowAfterBlockedMinimize uses it to bring the window back as it
        /// was before minimizing.
        /// </summary>
        private WindowState _lastVisibleWindowState = WindowState.Normal;

        public MainWindow()
        {
            // If anything here throws, the exception is only logged, leaving mainViewModel null
            // and DataContext unset; the tray paths below reach mainViewModel through
            // null-conditional access.
            try
            {
                InitializeComponent();
                var sharedDataModel = new GPAAuthSharedDataModel();
                var navigationService = new GPANavigationService();
                // When App.ServiceProvider is null, the conditional access passes null to the view
                // model; when it exists but the service is not registered, GetRequiredService
                // throws and the catch below handles it.
                var dialogStackService = App.ServiceProvider?.GetRequiredService<GPAIDialogStackService>();
                mainViewModel = new GPAMainViewModel(sharedDataModel, navigationService, dialogStackService); // 初始化 mainViewModel 以建立指向
                this.DataContext = mainViewModel; // 設定 MainWindow 的 DataContext 為 GPAMainViewModel
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #region 視窗左上接領域 Left Button Title Area

        private void MainLeftCommandRestore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.WindowState == WindowState.Maximized || this.WindowState == WindowState.Minimized)
                {
                    this.WindowState = WindowState.Normal;
                    this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void MainLeftCommandMinimize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void MainLeftCommandMaximize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.WindowState = this.WindowState == WindowState.Normal
                    ? WindowState.Maximized : WindowState.Maximized;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void MainLeftCommandClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close raises Closing, which by default cancels the close and tries to hide to
                // the tray, so this button only exits after AllowApplicationExit.
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }


        private void MainLeftCommandMove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // No drag starts here; the flag and SizeAll cursor wait for the next left-button
                // press handled in FluentWindow_MouseLeftButtonDown.
                _isPendingDrag = true;
                this.Cursor = Cursors.SizeAll;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Walks the visual tree upward starting with d itself and returns the first element of
        /// type T, or null after passing the root; a null d returns null at once.
        /// </summary>
        private static T? FindAncestor<T>(DependencyObject d) where T : DependencyObject
        {
            while (d != null)
            {
                if (d is T t) return t;
                d = VisualTreeHelper.GetParent(d);
            }
            return null;
        }

        /// <summary>
        /// True when the clicked element or any visual ancestor is one of these controls, so
        /// presses on them keep their own behavior instead of becoming a drag or a maximize toggle.
        /// </summary>
        private static bool IsInteractive(DependencyObject d)
        {
            return FindAncestor<System.Windows.Controls.Primitives.ButtonBase>(d) != null   // Button、RepeatButton、ToggleButton
                || FindAncestor<System.Windows.Controls.PasswordBox>(d) != null
                || FindAncestor<System.Windows.Controls.ComboBox>(d) != null
                || FindAncestor<System.Windows.Controls.ListBoxItem>(d) != null
                || FindAncestor<System.Windows.Controls.TreeViewItem>(d) != null
                || FindAncestor<System.Windows.Controls.Slider>(d) != null
                || FindAncestor<System.Windows.Controls.Primitives.ScrollBar>(d) != null
                || FindAncestor<System.Windows.Controls.TabItem>(d) != null
                || FindAncestor<System.Windows.Controls.Primitives.ToggleButton>(d) != null;
        }

        /// <summary>
        /// Runs as a Preview (tunneling) handler, so it sees the press before the children.
        /// Interactive children are left alone. A double-click toggles Maximized and Normal, for
        /// example Normal to Maximized. A single press starts a native drag.
        /// </summary>
        private void DockPaneLeftTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // If OriginalSource is not a DependencyObject, src is null, IsInteractive returns
                // false, and the press is treated as a drag on empty title area.
                var src = e.OriginalSource as DependencyObject;
                if (IsInteractive(src)) return; // 交給圖示、文字的 Click/MouseDoubleClick

                // The window is resolved from the sender, so the handler acts on whatever window
                // hosts the pane.
                var window = Window.GetWindow((DependencyObject)sender);
                if (window == null) return;

                // ClickCount is 2 on the second press of a double-click; the first press of that
                // pair has already gone through the DragMove branch below.
                if (e.ClickCount == 2)
                {
                    window.WindowState = (window.WindowState == WindowState.Maximized)
                        ? WindowState.Normal
                        : WindowState.Maximized;

                    e.Handled = true; // 若你不希望冒泡觸發其他 DoubleClick
                    return;
                }

                try
                {
                    window.DragMove();   // 啟動原生拖曳
                    e.Handled = true;    // 防止事件冒泡造成後續處理
                }
                catch
                {
                    // DragMove 可能因滑鼠已放開而丟例外，忽略即可
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        #endregion

        private void FluentWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Does nothing unless the Move command armed the flag; the finally resets the flag
                // and cursor whether DragMove succeeds or throws.
                if (_isPendingDrag)
                {
                    try
                    {
                        // 嘗試直接拖動窗口（雙重保險）
                        DragMove();
                    }
                    catch
                    {
                        // 忽略異常（如果已經在拖動中觸發）
                    }
                    finally
                    {
                        _isPendingDrag = false;
                        this.Cursor = Cursors.Arrow;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void FluentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The state is forced to Maximized before UpdateMenuItemStates, so the Move,
                // Maximize and Restore buttons start in their maximized configuration.
                this.WindowState = WindowState.Maximized;

                // 初始化選單狀態
                UpdateMenuItemStates();

                // 隨視窗大小變化調整 Pane 狀態
                UpdatePaneState(this.ActualWidth);

                // 初始化防抖動計時器
                if (_resizeDebounceTimer == null)
                {
                    _resizeDebounceTimer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromMilliseconds(100) // 設置防抖動延遲為 100ms
                    };
                    _resizeDebounceTimer.Tick += (s, args) =>
                    {
                        _resizeDebounceTimer.Stop(); // 停止計時器
                        UpdateCompanyNameMaxWidth(); // 執行 UpdateCompanyNameMaxWidth
                    };
                }

                // 只註冊：切換帳號後重算一次
                CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Register<ValleVia.Services.GPAMessageViewModelService>(this, (r, m) =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        switch (m.MessageType)
                        {
                            case GPAMVVMEnum.MessageType.SWITCHED_ACCOUNT:
                                UpdateCompanyNameMaxWidth();
                                break;
                        }
                    });
                });

                // 首次載入先計算一次
                UpdateCompanyNameMaxWidth();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                // In the finally block, so the window focus request runs even when the setup above
                // throws.
                GPAHelper.WindowFocus(true);
            }
        }


        private void FluentWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }


        /// <summary>
        /// Alternative closing handler: every close is cancelled and the window hidden without
        /// consulting the guard service, and the cancel message is always broadcast.
        /// </summary>
        private void FluentWindow_ClosingBak(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // 如果不想完全關閉，只隱藏：
                e.Cancel = true;
                this.Hide();
                WeakReferenceMessenger.Default.Send<GPAMessageViewModelService>(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.GOV_SIGN_CANCLE_BY_APP, new object()));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// The handler is async void, so e.Cancel has to be decided before the first await; WPF
        /// reads it when the handler returns at that await. Cancel is therefore set to true up
        /// front and the hide runs afterwards. This path never completes a close.
        /// </summary>
        private async void FluentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (_allowApplicationExit)
                {
                    e.Cancel = false;
                    return;
                }

                e.Cancel = true;
                // False when the guard blocked the hide, when another hide is in progress, when
                // there is no navigation service, or when an exception occurred; the window then
                // stays visible.
                bool hidden = await TryHideToTrayAsync();
                if (hidden)
                {
                    // The cancel message is sent only when the window was actually hidden, so a
                    // blocked hide leaves the running sign-in flow untouched.
                    WeakReferenceMessenger.Default.Send<GPAMessageViewModelService>(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.GOV_SIGN_CANCLE_BY_APP, new object()));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Move and Maximize are enabled only when not maximized, and Restore only when maximized;
        /// for example, Normal gives Move on, Maximize on and Restore off, and Minimized gives the
        /// same.
        /// </summary>
        private void UpdateMenuItemStates()
        {
            var state = this.WindowState;
            MainLeftCommandMove.IsEnabled = state != WindowState.Maximized;
            MainLeftCommandMaximize.IsEnabled = state != WindowState.Maximized;
            MainLeftCommandRestore.IsEnabled = state == WindowState.Maximized;
        }

        /// <summary>
        /// Alternative state handler that refreshes the menu states and zeroes the margin when
        /// maximized and a composition target exists; it has no tray handling.
        /// </summary>
        private void FluentWindow_StateChangedBak(object? sender, EventArgs e)
        {
            try
            {
                UpdateMenuItemStates();
                // 根據視窗狀態調整 Margin 避免貼齊螢幕
                switch (this.WindowState)
                {
                    case WindowState.Minimized:
                        break;
                    case WindowState.Normal:
                        break;
                    case WindowState.Maximized:
                        var source = PresentationSource.FromVisual(this);
                        if (source?.CompositionTarget != null)
                        {
                            // 將像素轉為裝置無關單位
                            var dpi = source.CompositionTarget.TransformToDevice;
                            Margin = new Thickness(0, 0, 0, 0);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private async void FluentWindow_StateChanged(object? sender, EventArgs e)
        {
            try
            {
                // Menu states are refreshed before the early returns, so they stay correct even
                // when tray handling is skipped.
                UpdateMenuItemStates();

                // State changes caused while TryHideToTrayAsync is running do not start a second
                // minimize-and-hide cycle.
                if (_isHandlingHideToTray)
                    return;

                // Minimizing is turned into hiding to the tray; the minimized state is never
                // stored in _lastVisibleWindowState.
                if (this.WindowState == WindowState.Minimized)
                {
                    await HandleWindowMinimizedAsync();
                    return;
                }

                _lastVisibleWindowState = this.WindowState;

                if (this.WindowState == WindowState.Maximized)
                {
                    var source = PresentationSource.FromVisual(this);
                    if (source?.CompositionTarget != null)
                    {
                        this.Margin = new Thickness(0);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Pane state follows the new width immediately, while the marquee recompute is left to the
        /// timer; before Loaded creates the timer, the null-conditional call skips that part.
        /// </summary>
        private void FluentWindow_SizeChanged(object? sender, SizeChangedEventArgs e)
        {
            try
            {
                UpdatePaneState(e.NewSize.Width); // 大小改變時更新 Pane
                // 重啟防抖動計時器（100ms 後執行 UpdateCompanyNameMaxWidth()）
                _resizeDebounceTimer?.Start();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        private void FluentWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Uses ActualWidth because no size event carries a width here; it lets the newly
                // attached view model receive the current width.
                UpdatePaneState(this.ActualWidth); // 確保初始化時也更新 Pane
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Pushes the window width into the current view model. The login view only records it. The
        /// certificate view also closes its pane at 1000 or less and opens it above that, for
        /// example 1000 closed and 1000.5 open. Other view models, or a DataContext of another
        /// type, are left untouched.
        /// </summary>
        private void UpdatePaneState(double width)
        {
            try
            {
                double scale = GPAZoomBehaviorHelper.GetMaxScale(this);
                if (this.DataContext is GPAMainViewModel mainViewModel)
                {
                    switch (mainViewModel.CurrentViewModel)
                    {
                        case GPAMainLoginViewModel viewModel:
                            viewModel.AppModelBase.WindowWidthChanged = width;
                            break;
                        case GPAMainCertViewModel viewModel:
                            viewModel.AppModelBase.WindowWidthChanged = width;
                            if (width <= 1000.0)
                                viewModel.IsPaneOpen = false;
                            else
                                viewModel.IsPaneOpen = true;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Public so code outside the window can toggle DialogOverlay; Collapsed, unlike Hidden,
        /// also removes the overlay from layout.
        /// </summary>
        public void ShowOverlay()
        {
            DialogOverlay.Visibility = Visibility.Visible;
        }

        public void HideOverlay()
        {
            DialogOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Fits a 1150×600 design size into 95% of the work area and clamps the ratio to the range
        /// 0.5 to 1.0. For a 1920×1040 area this gives 1824/1150≈1.59 and 988/600≈1.65, clamped to
        /// 1.0. For 1024×728 it gives min(0.846, 1.15)=0.846. The window itself is always set to
        /// 1150×600 and centred, and the scale goes to ResetScaleProperty.
        /// </summary>
        private void AdjustWindowSizeAndZoom()
        {
            double screenWidth = SystemParameters.WorkArea.Width;
            double screenHeight = SystemParameters.WorkArea.Height;

            // 計算窗口可用空間的 95%
            double availableWidth = screenWidth * 0.95;
            double availableHeight = screenHeight * 0.95;

            // 計算縮放比例
            double scaleXToFit = availableWidth / 1150.0;
            double scaleYToFit = availableHeight / 600.0;
            double scale = Math.Min(scaleXToFit, scaleYToFit);

            // 限制縮放比例，避免過小或過大
            scale = Math.Max(0.5, Math.Min(1.0, scale));

            // 設置窗口大小和縮放
            this.Width = 1150.0 * 1.0;
            this.Height = 600.0 * 1.0;
            this.Left = (screenWidth - this.Width) / 2;
            this.Top = (screenHeight - this.Height) / 2;
            this.SetValue(GPAZoomBehaviorHelper.ResetScaleProperty, scale);
        }

        /// <summary>
        /// Read only by StartCompanyMarqueeBak; StartCompanyMarquee uses its own 80 px/s value.
        /// </summary>
        private const double MarqueeSpeedPxPerSec = 70;

        // 1) 保留寬度：依你現在畫面上方左側+右側的元件寬度估計（FontIcon、防毒/審核、三個按鈕等）
        //    可依實際畫面微調；建議用常數或保留欄之 ColumnDefinition 精準計算。
        private void UpdateCompanyNameMaxWidth()
        {
            try
            {
                if (CompanyMarqueeHost == null || TitleBar == null) return;

                // 2) 找到兩個元件的寬度
                double maxAvailWidth = TitleBar.ActualWidth;
                double usedWidth = BtnImgBack.ActualWidth + TextBlockAppNameTitle.ActualWidth + TextBlockPersonalNameTitle.ActualWidth + TextBlockPersonalNumerTitle.ActualWidth;

                double availableWidth = maxAvailWidth - usedWidth - TitleBarRightReserved;


                if (availableWidth < 0)
                {
                    availableWidth = 0;
                }

                // 3) 設定 Host 最大寬（限制）、同時同步內容寬以便第二份文字排版
                CompanyMarqueeHost.MaxWidth = availableWidth;
                // Copies the host's Width, not its MaxWidth or ActualWidth; once scrolling starts,
                // StartCompanyMarquee replaces this with 10000.
                CompanyMarqueeContent.Width = CompanyMarqueeHost.Width;

                // 4) 重新啟動滾動動畫（對齊新的可視寬）
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    StartCompanyMarquee();
                }), DispatcherPriority.Loaded);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Alternative marquee: the main text moves from −textWidth to hostWidth, and the clone
        /// follows one text width behind. The time is (textWidth+hostWidth)/70 s; for example, text
        /// 500 and host 300 give 800/70 ≈ 11.4 s per loop.
        /// </summary>
        private void StartCompanyMarqueeBak()
        {
            if (CompanyMarqueeText == null || CompanyMarqueeTextClone == null || CompanyMarqueeHost == null)
                return;

            CompanyMarqueeText.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double textWidth = CompanyMarqueeText.DesiredSize.Width;
            double hostWidth = CompanyMarqueeHost.ActualWidth;

            if (textWidth <= hostWidth)
            {
                // 不需要滾動
                CompanyMarqueeTextClone.Visibility = Visibility.Collapsed;
                CompanyMarqueeText.RenderTransform = Transform.Identity;
                return;
            }

            // 需要滾動
            CompanyMarqueeTextClone.Visibility = Visibility.Visible;
            CompanyMarqueeTextClone.Text = CompanyMarqueeText.Text;

            var transformMain = new TranslateTransform();
            var transformClone = new TranslateTransform();

            CompanyMarqueeText.RenderTransform = transformMain;
            CompanyMarqueeTextClone.RenderTransform = transformClone;

            // 主文字從左往右走，複製文字也往右走
            double startX = -textWidth;
            double endX = hostWidth;

            // 總長度 = textWidth + hostWidth
            double startXClone = startX - textWidth;
            double endXClone = endX - textWidth;
            double totalLength = textWidth + hostWidth;
            // 速度換算成秒數
            var duration = TimeSpan.FromSeconds(totalLength / MarqueeSpeedPxPerSec);

            var animMain = new DoubleAnimation(startX, endX, duration)
            {
                RepeatBehavior = RepeatBehavior.Forever,
                FillBehavior = FillBehavior.HoldEnd
            };

            var animClone = new DoubleAnimation(startXClone, endXClone, duration)
            {
                RepeatBehavior = RepeatBehavior.Forever,
                FillBehavior = FillBehavior.HoldEnd
            };

            transformMain.BeginAnimation(TranslateTransform.XProperty, animMain);
            transformClone.BeginAnimation(TranslateTransform.XProperty, animClone);
        }

        /// <summary>
        /// Measures the text at unbounded size to get its natural width, then chooses between three
        /// cases: host not laid out, text fits (static), or text too long (scroll). When scrolling,
        /// both copies move right by text width plus a 60 px gap per cycle at 80 px/s. The clone
        /// starts one travel length to the left, so it reaches 0 exactly as the main copy wraps.
        /// For example, text 500 gives travel 560 and a 7 s cycle.
        /// </summary>
        private void StartCompanyMarquee()
        {
            try
            {
                // 先移除舊動畫，否則重測量會失準
                CompanyMarqueeText.RenderTransform = null;
                CompanyMarqueeTextClone.RenderTransform = null;

                CompanyMarqueeText.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double textWidth = CompanyMarqueeText.DesiredSize.Width;
                double hostWidth = CompanyMarqueeHost.ActualWidth;

                // 若 Host 尚未佈局（=0），延後再算一次可避免閃爍
                if (hostWidth <= 0)
                {
                    // The text is reset to its origin and the clone hidden; a later call (a timer
                    // tick, an account switch or a resize) recomputes once the host has a width.
                    CompanyMarqueeText.RenderTransform = new TranslateTransform(0, 0);
                    CompanyMarqueeTextClone.Visibility = Visibility.Collapsed;
                    return;
                }

                if (textWidth <= hostWidth)
                {
                    // 不滾動，置中/靠左交由外層 Grid Alignment 控制：這裡維持原位
                    CompanyMarqueeText.RenderTransform = new TranslateTransform(0, 0);
                    CompanyMarqueeTextClone.Visibility = Visibility.Collapsed;
                    return;
                }

                CompanyMarqueeTextClone.Visibility = Visibility.Visible;
                // The clone is made visible before measuring so its own layout is current when
                // both transforms start.
                CompanyMarqueeTextClone.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                // 間距固定 60
                double gap = 60;

                // 速度（這裡是你原本的設計）
                double pixelsPerSecond = 80;

                // Transform
                var transformMain = new TranslateTransform();
                var transformClone = new TranslateTransform();
                CompanyMarqueeText.RenderTransform = transformMain;
                CompanyMarqueeTextClone.RenderTransform = transformClone;

                // 動畫長度（確保流暢、無空白）
                double travelLength = textWidth + gap;

                // 防止 Grid 卡住不讓文字落位
                // 把 Grid 寬度設大一點
                CompanyMarqueeContent.Width = 10000;

                // 動畫時間
                double duration = travelLength / pixelsPerSecond;

                // 動畫 1（往右滑）
                var mainAnimX = new DoubleAnimation
                {
                    From = 0,
                    To = travelLength,
                    Duration = TimeSpan.FromSeconds(duration),
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = null
                };

                // 動畫 2（往右滑）
                var cloneAnimX = new DoubleAnimation
                {
                    From = -travelLength, // 從左側開始
                    To = 0,
                    Duration = TimeSpan.FromSeconds(duration),
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = null
                };

                // 啟動動畫
                transformMain.BeginAnimation(TranslateTransform.XProperty, mainAnimX);
                transformClone.BeginAnimation(TranslateTransform.XProperty, cloneAnimX);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void BtnImgBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is GPAMainViewModel mainViewModel)
                {
                    switch (mainViewModel.CurrentViewModel)
                    {
                        case GPAPlanPricingPaymentV2ViewModel viewModel:
                            var businessDialogActionCertSharedDataModel = new GPADialogActionCertSharedDataModel();
                            businessDialogActionCertSharedDataModel.DialogTitle = "AlnoVik Agent";
                            var businessGPAAuthDialogViewModel = new GPAMainDigalogViewModel(businessDialogActionCertSharedDataModel, mainViewModel.NavigationService, GPAGUIEnum.DialogAction.NONE);
                            businessGPAAuthDialogViewModel.DialogModelBase.WindowTitle = businessDialogActionCertSharedDataModel.DialogTitle;
                            // The dialog is owned by the application's main window and kept
                            // topmost, and it receives the dialog-stack service so it takes part
                            // in dialog stacking.
                            GPAGeneralDialog generalDialog = new GPAGeneralDialog(GPAHelper.GetDialogStackService())
                            {
                                DataContext = businessGPAAuthDialogViewModel,
                                Owner = Application.Current.MainWindow,
                                Topmost = true,
                            };

                            // Starts at NONE and changes only through OnCloseResult, so closing
                            // the dialog without a result leaves NONE and no bill is deleted.
                            GPAGUIEnum.DialogResultType? businessCancelPaymentDialogResultType = GPAGUIEnum.DialogResultType.NONE;
                            var businessCancelPaymentDyinamicViewModel = new GPACancelPaymentViewModel(mainViewModel.NavigationService, GPAGUIEnum.DialogAction.CANCEL_PAYMENT_BUY_PLAN, viewModel)
                            {
                                CloseAction = () => generalDialog.Close(),
                                OnCloseResult = (GPAGUIEnum.DialogResultType r) => businessCancelPaymentDialogResultType = r
                            };
                            businessGPAAuthDialogViewModel.NavigateToDialog(businessCancelPaymentDyinamicViewModel);
                            // ShowDialog blocks until the dialog closes, so the result captured by
                            // the OnCloseResult closure is final when it is read below.
                            generalDialog.ShowDialog(); // 阻塞式顯示

                            // 給 business 頁面呼叫刪除帳單 APi 邏輯
                            if (businessCancelPaymentDialogResultType is { } businessResultType &&
                                businessResultType == GPAGUIEnum.DialogResultType.CONFIRM)
                            {
                                // The delete command runs on whichever parent type matches,
                                // personal or enterprise; if neither matches, a confirm has no
                                // effect here.
                                if (viewModel.ParentViewModel is GPAPlanPricingPersonalSelectedV2ViewModel parentVieModelPersonal)
                                {
                                    parentVieModelPersonal.DeleteBillCommand.Execute(null);
                                }
                                if (viewModel.ParentViewModel is GPAPlanPricingEnterpriseSelectedV2ViewModel parentVieModelEnterprise)
                                {
                                    parentVieModelEnterprise.DeleteBillCommand.Execute(null);
                                }
                            }

                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        private void OnMaxScaleReached(object? sender, double scale)
        {
        }

        /// <summary>
        /// Returns true only when the window was hidden. A call made while another is running
        /// returns false at once. A missing navigation service, a BLOCKED guard result, or any
        /// exception also returns false. For a certificate view, ALLOWED_AFTER_CANCEL_TRUSTED_SIC
        /// first awaits returning the trusted SIC before hiding, and any other result hides
        /// directly.
        /// </summary>
        private async Task<bool> TryHideToTrayAsync()
        {
            if (_isHandlingHideToTray)
                return false;

            // Set before the try so the finally clears it on every exit path, including the early
            // return for a missing navigation service; the re-entry return above sits outside the
            // try and leaves the running call's flag alone.
            _isHandlingHideToTray = true;
            try
            {
                if (mainViewModel?.NavigationService == null)
                    return false;

                var guardResult = await GPAApplicationActionGuardService.Instance.CanExecuteAsync(
                    GPAGUIEnum.ApplicationAction.HIDE_TO_TRAY,
                    mainViewModel.NavigationService);

                if (guardResult == GPAGUIEnum.ApplicationGuardResult.BLOCKED)
                {
                    // On BLOCKED the window is refocused instead of hidden, so the user stays on
                    // the screen that blocked the action.
                    GPAHelper.WindowFocus(true);
                    return false;
                }

                if (guardResult == GPAGUIEnum.ApplicationGuardResult.ALLOWED_AFTER_CANCEL_TRUSTED_SIC
                    && mainViewModel.CurrentViewModel is GPAMainCertViewModel certVM)
                {
                    await certVM.ReturnTrustedSICToManagementAsync();
                }

                this.Hide();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
            finally
            {
                _isHandlingHideToTray = false;
            }
        }

        /// <summary>
        /// One-way switch: it must be called before Close for FluentWindow_Closing to let the
        /// window actually close.
        /// </summary>
        public void AllowApplicationExit()
        {
            _allowApplicationExit = true;
        }

        /// <summary>
        /// Outside the certificate view, or when its guard state is NONE, a minimize simply hides
        /// the window without consulting the guard service. Otherwise the window is first restored,
        /// and the guarded hide then decides whether it disappears; if blocked, it stays restored.
        /// </summary>
        private async Task HandleWindowMinimizedAsync()
        {
            try
            {
                var currentView = mainViewModel?.CurrentViewModel;
                if (currentView is not GPAMainCertViewModel certVM ||
                    certVM.ApplicationGuardState == GPAGUIEnum.ApplicationGuardState.NONE)
                {
                    this.Hide();
                    return;
                }

                RestoreWindowAfterBlockedMinimize();
                await TryHideToTrayAsync();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Falls back to Normal if the stored state is Minimized; Show and Activate bring a hidden
        /// or background window back to the front.
        /// </summary>
        private void RestoreWindowAfterBlockedMinimize()
        {
            this.WindowState = _lastVisibleWindowState == WindowState.Minimized
                ? WindowState.Normal
                : _lastVisibleWindowState;
            this.Show();
            this.Activate();
        }
    }
}
