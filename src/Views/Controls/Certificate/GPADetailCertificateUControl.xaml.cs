/*
 * Code-behind for a certificate detail view: it clears the search box, opens the more-actions menu
 * on a left click, forwards menu clicks to commands on a GPADetailsCertViewModel found in
 * DataContext, and lets users copy text by clicking it. Hovering a copyable element swaps in a
 * styled tooltip held in _activeTooltip, while the element's own tooltip waits in
 * _originalTooltip. The enter, click and leave handlers therefore share that state and must run in
 * that order for the original tooltip to be restored. AdjustLayout switches the search header
 * between one row and two by measuring its parts, and keeps the current shape in _isWrapped so the
 * button animation plays only on a change. The button and menu-item handlers catch exceptions and
 * log them instead of letting them propagate.
 */
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using ValleVia.Helpers;
using ValleVia.ViewModels.Controls.Certificate;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ValleVia.Views.Controls.Certificate
{
    public partial class GPADetailCertificateUControl : System.Windows.Controls.UserControl
    {
        #region Logger
        /// <summary>
        /// The logger name comes from this control's type passed through the helper, so log entries
        /// carry the class name without its namespace.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPADetailCertificateUControl)));
        #endregion

        /// <summary>
        /// The copy tooltip for the element under the pointer. It exists only between a MouseEnter
        /// and the matching MouseLeave, and null means no element is hovered.
        /// </summary>
        private ToolTip? _activeTooltip;
        /// <summary>
        /// The ToolTip the hovered element had before the copy tooltip replaced it. It is put back
        /// on MouseLeave and serves as the copy text for elements that are neither a TextBlock nor
        /// a ContentControl.
        /// </summary>
        private object? _originalTooltip;

        public GPADetailCertificateUControl()
        {
            try
            {
                // A failure here is logged and swallowed, so the control is still created but may
                // be only partly built.
                InitializeComponent();
            }
            #region Catch
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            #endregion
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing the box is the whole refresh in this handler; nothing else is reset
                // here.
                TxtCertSearchBox.Text = string.Empty;
            }
            #region Catch
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            #endregion
        }

        private void BtnMoreActionCertificates_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // WPF opens a ContextMenu on right click only, so this left-click handler opens it
                // itself. Senders that are not a Wpf.Ui button, or buttons without a menu, are
                // ignored.
                if (sender is Wpf.Ui.Controls.Button button && button.ContextMenu != null)
                {
                    var contextMenu = button.ContextMenu;
                    // Reset ContextMenu để đảm bảo nó mở lại đúng cách
                    button.ContextMenu = null;
                    button.ContextMenu = contextMenu;
                    // PlacementTarget anchors the popup to the clicked button before IsOpen shows
                    // it.
                    contextMenu.PlacementTarget = button;
                    contextMenu.IsOpen = true;
                }
            }
            #region Catch
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            #endregion
        }

        private void CopyableText_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender is not FrameworkElement element) return;

            // Nếu chưa có ToolTip nào được gán cho control này, khởi tạo mới
            if (_activeTooltip == null)
            {
                // A fresh tooltip is built on each hover because MouseLeave drops the old one,
                // which also discards the "Copied" text and checkmark a previous click wrote into
                // its template.
                _activeTooltip = new ToolTip
                {
                    Style = (Style)FindResource("GPACopyTooltipStyle"), // <--- Lấy style từ Resource
                    StaysOpen = true,
                    IsOpen = true,
                    PlacementTarget = element
                };
            }

            // Gán tooltip cho element hiện tại để hiển thị
            // Lưu ý: WPF cho phép 1 ToolTip object được gán nhiều lần cho nhiều element khác nhau nếu logic hợp lệ, 
            // nhưng để an toàn và cấu trúc rõ ràng, ta gán lại trước khi mở.
            if (!ReferenceEquals(element.ToolTip, _activeTooltip)) _originalTooltip = element.ToolTip;
            // The original is saved only when the element is not already showing the copy tooltip,
            // so a second MouseEnter cannot overwrite it with the copy tooltip. Setting IsOpen
            // shows the tooltip at once.
            element.ToolTip = _activeTooltip;
            _activeTooltip.IsOpen = true;
        }

        private void CopyableText_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Đóng tooltip hiện tại và xóa tham chiếu
            if (_activeTooltip != null)
            {
                _activeTooltip.IsOpen = false;
                // The original is restored only if the element still holds the copy tooltip, so a
                // tooltip set elsewhere in the meantime is left alone.
                if (sender is FrameworkElement leftElement && ReferenceEquals(leftElement.ToolTip, _activeTooltip)) leftElement.ToolTip = _originalTooltip;
            }

            // Reset biến để lần sau tạo lại nguyên bản (Import state)
            _activeTooltip = null;
        }

        private void CopyableText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The text to copy depends on the element type. A Wpf.Ui TextBlock gives its Text, a
            // ContentControl its Content as a string, and anything else its own tooltip, read from
            // _originalTooltip while the copy tooltip is in place. For example, a Border whose
            // ToolTip was "ABC" copies "ABC".
            if (sender is not FrameworkElement element) return;

            // Lấy giá trị
            string contentToCopy = element switch
            {
                Wpf.Ui.Controls.TextBlock tb => tb.Text,
                System.Windows.Controls.ContentControl cc => cc.Content?.ToString() ?? "",
                _ => (ReferenceEquals(element.ToolTip, _activeTooltip) ? _originalTooltip : element.ToolTip)?.ToString() ?? ""
            };

            // Null, empty or whitespace-only text copies nothing and leaves the tooltip unchanged.
            if (string.IsNullOrWhiteSpace(contentToCopy)) return;

            // Copy vào clipboard
            System.Windows.Clipboard.SetDataObject(contentToCopy);

            // --- LOGIC THÔNG BÁO COPY (Tìm đúng ToolTip đang hiển thị) ---
            if (_activeTooltip != null)
            {
                // Tìm TextBlock trong ToolTip Visual Tree
                if (_activeTooltip.Template.FindName("TooltipText", _activeTooltip) is Wpf.Ui.Controls.TextBlock textBlock)
                {
                    // Parts are looked up by name in the tooltip's applied template. When a part
                    // is not found, its step is skipped.
                    textBlock.Text = "Copied";
                }

                if (_activeTooltip.Template.FindName("Icon", _activeTooltip) is Wpf.Ui.Controls.SymbolIcon symbol)
                {
                    // The icon becomes a checkmark with a shifted margin. The change lasts only
                    // until the pointer leaves, because the tooltip is then discarded.
                    symbol.Symbol = SymbolRegular.Checkmark24;
                    symbol.Margin = new Thickness(0, 5, 5, 0);
                }
            }
        }

        private void MenuItemDetailCert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext is GPADetailsCertViewModel vm)
                {
                    // Without a GPADetailsCertViewModel in DataContext, the click does nothing.
                    vm.DetailCertificateCommand.Execute(null);
                }
            }
            #region Catch
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            #endregion
        }

        private void MenuItemRenewCert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext is GPADetailsCertViewModel vm)
                {
                    // Renew and update share ActionCertCommand and pass the menu item's Header as
                    // the parameter, so the view model tells the actions apart by that header
                    // value. Editing a Header changes what is passed.
                    vm.ActionCertCommand.Execute(MenuItemRenewCert.Header);
                }
            }
            #region Catch
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            #endregion
        }

        private void MenuItemUpdateCert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext is GPADetailsCertViewModel vm)
                {
                    vm.ActionCertCommand.Execute(MenuItemUpdateCert.Header);
                }
            }
            #region Catch
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            #endregion
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext is GPADetailsCertViewModel vm)
                {
                    // Despite its generic name, this handler runs the certificate-history command.
                    vm.CertificateHistoryCommand.Execute(null);
                }
            }
            #region Catch
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            #endregion
        }

        #region Search Header
        /// <summary>
        /// True while the header uses its two-row layout. Each new result is compared against it,
        /// so the animations play only when the layout actually switches.
        /// </summary>
        private bool _isWrapped = false;

        private void AdjustLayout()
        {
            // Chỉ thực hiện khi Grid đã render (ActualWidth > 0)
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The pass is queued at Background priority, so it runs after pending layout work.
                // A width of zero means the grid hasn't been laid out yet, and the pass is
                // skipped.
                double gridWidth = SearchHeaderGrid.ActualWidth;
                if (gridWidth <= 0) return;

                // 1. Đo kích thước
                TxtCertSearchBox.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                BtnRefresh.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                BtnAddCertificates.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

                // Measuring with infinite space yields each part's natural width, and 40 is added
                // as fixed spacing. With a box of 300, refresh of 40 and add of 120 the total is
                // 500, so a 450-wide grid wraps and a 600-wide one stays on one row.
                double requiredWidth = TxtCertSearchBox.DesiredSize.Width +
                                       BtnRefresh.DesiredSize.Width +
                                       BtnAddCertificates.DesiredSize.Width + 40;

                bool needWrap = requiredWidth > gridWidth;

                if (needWrap)
                {
                    // --- LAYOUT WRAPPED (XUỐNG DÒNG) ---

                    // Cấu hình Grid chính
                    if (SearchHeaderGrid.RowDefinitions.Count < 2) SearchHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    // SearchBox luôn ở Row 0, span toàn bộ
                    Grid.SetColumnSpan(TxtCertSearchBox, 3);
                    // Row 1 is added only when it is missing, so repeated wrapped passes don't
                    // pile up rows. The search box spans all three columns of row 0.
                    Grid.SetRow(TxtCertSearchBox, 0);
                    TxtCertSearchBox.HorizontalAlignment = HorizontalAlignment.Stretch;

                    // Tạo (hoặc lấy) StackPanel chứa Buttons
                    var stackPanel = SearchHeaderGrid.FindName("ButtonsStackPanel") as StackPanel;
                    // The panel is looked up by name so it is built only once. Registering its
                    // name lets the next wrapped pass find it.
                    if (stackPanel == null)
                    {
                        stackPanel = new StackPanel
                        {
                            Name = "ButtonsStackPanel",
                            Orientation = System.Windows.Controls.Orientation.Horizontal,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            Margin = new Thickness(0, 5, 0, 5)
                        };

                        // Tách button ra khỏi Grid cũ để bỏ vào Panel mới
                        SearchHeaderGrid.Children.Remove(BtnRefresh);
                        // The buttons leave the grid before entering the panel, since a WPF
                        // element can have only one parent.
                        SearchHeaderGrid.Children.Remove(BtnAddCertificates);

                        stackPanel.Children.Add(BtnRefresh);
                        stackPanel.Children.Add(BtnAddCertificates);

                        SearchHeaderGrid.RegisterName(stackPanel.Name, stackPanel);
                        Grid.SetRow(stackPanel, 1);
                        // Thiết lập để StackPanel chiếm toàn bộ không gian trên một hàng
                        Grid.SetColumn(stackPanel, 0);
                        // The panel sits in row 1 across columns 0 and 1.
                        Grid.SetColumnSpan(stackPanel, 2);
                        SearchHeaderGrid.Children.Add(stackPanel);
                    }

                    // Hiển thị Buttons full width
                    BtnRefresh.HorizontalAlignment = HorizontalAlignment.Stretch;
                    BtnAddCertificates.HorizontalAlignment = HorizontalAlignment.Stretch;
                }
                else
                {
                    // --- LAYOUT HORIZONTAL (NẰM NGANG) ---

                    // Xóa StackPanel nếu tồn tại
                    var stackPanel = SearchHeaderGrid.FindName("ButtonsStackPanel") as StackPanel;
                    if (stackPanel != null)
                    {
                        // Clearing the panel's children frees the buttons so the grid can take
                        // them back. Unregistering the name makes the next wrapped pass build a
                        // new panel.
                        stackPanel.Children.Clear();
                        SearchHeaderGrid.Children.Remove(stackPanel);
                        SearchHeaderGrid.UnregisterName("ButtonsStackPanel");

                        // Đưa Button trở lại Grid
                        if (!SearchHeaderGrid.Children.Contains(BtnRefresh)) SearchHeaderGrid.Children.Add(BtnRefresh);
                        // The Contains checks keep a button from being added to the grid twice.
                        if (!SearchHeaderGrid.Children.Contains(BtnAddCertificates)) SearchHeaderGrid.Children.Add(BtnAddCertificates);
                    }

                    // Cấu hình Row: Chỉ còn 1 hàng
                    if (SearchHeaderGrid.RowDefinitions.Count > 1) SearchHeaderGrid.RowDefinitions.RemoveAt(1);

                    // 1. Search Box: Row 0, span 1 cột, kéo giãn
                    Grid.SetRow(TxtCertSearchBox, 0);
                    // With one row left, the box returns to a single column, and the buttons go
                    // back to columns 1 and 2 with their one-row alignment.
                    Grid.SetColumnSpan(TxtCertSearchBox, 1);
                    TxtCertSearchBox.HorizontalAlignment = HorizontalAlignment.Stretch;

                    // 2. Refresh Button: Row 0, Column 1, canh phải
                    Grid.SetRow(BtnRefresh, 0);
                    Grid.SetColumn(BtnRefresh, 1); // Cột giữa
                    BtnRefresh.HorizontalAlignment = HorizontalAlignment.Right;

                    // 3. Add Button: Row 0, Column 2, canh trái
                    Grid.SetRow(BtnAddCertificates, 0);
                    Grid.SetColumn(BtnAddCertificates, 2); // Cột phải
                    BtnAddCertificates.HorizontalAlignment = HorizontalAlignment.Left;
                }

                if (needWrap != _isWrapped)
                {
                    _isWrapped = needWrap;
                    AnimateButtonWrap(BtnRefresh, needWrap);
                    AnimateButtonWrap(BtnAddCertificates, needWrap);
                }

                SearchHeaderGrid.InvalidateVisual();

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void AnimateButtonWrap(UIElement button, bool isWrapped)
        {
            // Tạo translation transform
            TranslateTransform translation = new TranslateTransform();
            // A new TranslateTransform replaces any RenderTransform the button had, so each call
            // starts from a zero offset.
            button.RenderTransform = translation;
            button.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);

            // Hiệu ứng bay lên hoặc xuống nhẹ
            Storyboard storyboard = new Storyboard();

            // Wrapped buttons start 15 units higher and slide down into place, while unwrapped
            // ones start 15 lower and slide up. Both ease out over 250 ms.
            DoubleAnimation yAnimation = new DoubleAnimation
            {
                From = isWrapped ? -15 : 15,
                To = 0,
                Duration = System.TimeSpan.FromMilliseconds(250),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            Storyboard.SetTarget(yAnimation, translation);
            Storyboard.SetTargetProperty(yAnimation, new PropertyPath("Y"));
            storyboard.Children.Add(yAnimation);

            // Hiệu ứng fade in
            DoubleAnimation fadeAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = System.TimeSpan.FromMilliseconds(250)
            };
            // Opacity runs from 0 to 1 over the same 250 ms, so the button fades in as it moves.
            Storyboard.SetTarget(fadeAnimation, button);
            Storyboard.SetTargetProperty(fadeAnimation, new PropertyPath("Opacity"));
            storyboard.Children.Add(fadeAnimation);

            storyboard.Begin();
        }

        private void SearchHeaderGrid_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            #region Catch
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            #endregion
        }

        private void SearchHeaderGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
            }
            #region Catch
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            #endregion
        }
        #endregion
    }
}
