using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace ValleVia.Views.Controls.PlanBilling.Personal;

public partial class GPAPlanBillingPersonalPackageInfoUControl : UserControl
{
    /// <summary>
    /// Tracks the layout last applied, so ApplyButtonsLayout rebuilds rows and replays the
    /// animation only when the wrap state actually flips; starts unwrapped.
    /// </summary>
    private bool _isWrapped = false;

    public GPAPlanBillingPersonalPackageInfoUControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Above a scale of 1.2 the summary card grows with its content and the profile card copies its
    /// height; otherwise both summary elements take the profile card's height.
    /// </summary>
    private void OnMaxScaleReached(object? sender, double scale)
    {
        if (scale > 1.2)
        {
            CardOtherSummary.Height = double.NaN;    // Tự tăng chiều cao theo content
            GridOtherSummary.Height = double.NaN;    // Tự tăng chiều cao theo content
            // ActualHeight here still reflects the last layout pass, so the copied height can lag
            // one pass behind the auto-sized card.
            CardPersonalProfile.Height = CardOtherSummary.ActualHeight;
        }
        else
        {
            CardOtherSummary.Height = CardPersonalProfile.ActualHeight;
            GridOtherSummary.Height = CardPersonalProfile.ActualHeight;
        }
    }

    /// <summary>
    /// Cập nhật layout của 2 Button trong Grid dựa trên việc Content có bị truncate hay không.
    /// </summary>
    /// <param name="grid">Grid chứa 2 Button (phải có 2 columns).</param>
    /// <param name="btnLeft">Button bên trái.</param>
    /// <param name="btnRight">Button bên phải.</param>
    private void UpdateButtonsLayout(Grid grid, UIElement btnLeft, UIElement btnRight)
    {
        // ActualWidth is zero before the grid is loaded, which would make every measurement report
        // truncation.
        if (!this.GridButtonsPaymentInfo.IsLoaded) return;

        double gridWidth = this.GridButtonsPaymentInfo.ActualWidth;
        if (gridWidth <= 0) return;

        // Only the right button's text is measured, so the decision rests on that button alone;
        // the cast throws if it is not a Wpf.Ui Button.
        bool shouldWrap = ShouldWrapByContentText(gridWidth, (Wpf.Ui.Controls.Button)btnRight);
        ApplyButtonsLayout(grid, btnLeft, btnRight, shouldWrap);
    }

    /// <summary>
    /// Check xem text content của button có bị truncate hay không.
    /// Chỉ xét text content, không tính Symbol icon.
    /// </summary>
    /// <param name="gridWidth">Chiều rộng của Grid chứa Button.</param>
    /// <param name="button">Button cần check (phải có TextContent).</param>
    /// <returns>True nếu text bị truncate, ngược lại False.</returns>
    private bool ShouldWrapByContentText(double gridWidth, Wpf.Ui.Controls.Button button)
    {
        // Get text content
        string? textContent = button.Content as string;
        
        // If no text content, don't wrap
        if (textContent == null || string.IsNullOrWhiteSpace(textContent))
            return false;

        // Calculate available width for text (each button takes 50%)
        double availableWidth = (gridWidth / 2) 
            - button.Margin.Left 
            - button.Margin.Right 
            - button.Padding.Left 
            - button.Padding.Right;

        // Create FormattedText to measure text width
        var formattedText = new FormattedText(
            textContent,
            System.Globalization.CultureInfo.CurrentUICulture,
            System.Windows.FlowDirection.LeftToRight,
            new Typeface(button.FontFamily, button.FontStyle, button.FontWeight, button.FontStretch),
            button.FontSize,
            Brushes.Black,
            VisualTreeHelper.GetDpi(button).PixelsPerDip);

        // Compare actual text width with available width
        return formattedText.Width > availableWidth;
    }

    /// <summary>
    /// Áp dụng layout cho 2 buttons: wrap thành 2 hàng hoặc để cạnh nhau.
    /// </summary>
    /// <param name="grid">Grid chứa 2 Button.</param>
    /// <param name="btnLeft">Button bên trái.</param>
    /// <param name="btnRight">Button bên phải.</param>
    /// <param name="shouldWrap">True để wrap thành 2 hàng, False để cạnh nhau.</param>
    private void ApplyButtonsLayout(Grid grid, UIElement btnLeft, UIElement btnRight, bool shouldWrap)
    {
        // Nếu trạng thái không thay đổi, không cần thay đổi layout
        if (_isWrapped == shouldWrap) return;

        _isWrapped = shouldWrap;

        if (shouldWrap)
        {
            // Wrap layout: 2 hàng
            EnsureTwoRows(grid);
            
            Grid.SetRow(btnLeft, 0);
            Grid.SetColumn(btnLeft, 0);
            Grid.SetColumnSpan(btnLeft, 2);
            
            Grid.SetRow(btnRight, 1);
            Grid.SetColumn(btnRight, 0);
            Grid.SetColumnSpan(btnRight, 2);
        }
        else
        {
            // Single row layout: 2 button cạnh nhau
            EnsureSingleRow(grid);
            
            Grid.SetRow(btnLeft, 0);
            Grid.SetColumn(btnLeft, 0);
            Grid.SetColumnSpan(btnLeft, 1);
            
            Grid.SetRow(btnRight, 0);
            Grid.SetColumn(btnRight, 1);
            Grid.SetColumnSpan(btnRight, 1);
        }

        // Smooth transition animation
        AnimateButtonWrap(btnLeft, shouldWrap);
        AnimateButtonWrap(btnRight, shouldWrap);
    }

    /// <summary>
    /// Đảm bảo Grid có 2 RowDefinitions (cho wrap layout).
    /// </summary>
    /// <param name="grid">Grid cần đảm bảo.</param>
    private static void EnsureTwoRows(Grid grid)
    {
        // Adds at most one Auto row, so the grid never has more than two rows while wrapped.
        if (grid.RowDefinitions.Count < 2)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
    }

    /// <summary>
    /// Đảm bảo Grid chỉ có 1 RowDefinition (cho single row layout).
    /// </summary>
    /// <param name="grid">Grid cần đảm bảo.</param>
    private static void EnsureSingleRow(Grid grid)
    {
        // Row 0 is always kept, since both buttons sit in it once unwrapped.
        while (grid.RowDefinitions.Count > 1)
        {
            grid.RowDefinitions.RemoveAt(1);
        }
    }

    /// <summary>
    /// Thêm animation (slide + fade) cho wrap/unwrap.
    /// </summary>
    private void AnimateButtonWrap(UIElement button, bool isWrapped)
    {
        // A fresh transform replaces any RenderTransform already on the button each time it runs.
        var translateTransform = new TranslateTransform();
        button.RenderTransform = translateTransform;
        button.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);

        // Each call builds a new storyboard; 250 ms slide from ±15 px to 0 and fade from 0 to 1,
        // so wrapping slides in from above and unwrapping from below.
        var storyboard = new Storyboard();

        // Slide animation: Y transform
        var slideAnimation = new DoubleAnimation
        {
            From = isWrapped ? -15 : 15,
            To = 0,
            Duration = TimeSpan.FromMilliseconds(250),
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
        };
        Storyboard.SetTarget(slideAnimation, translateTransform);
        Storyboard.SetTargetProperty(slideAnimation, new PropertyPath("Y"));
        storyboard.Children.Add(slideAnimation);

        // Fade-in animation: Opacity
        var fadeAnimation = new DoubleAnimation
        {
            From = 0,
            To = 1.0,
            Duration = TimeSpan.FromMilliseconds(250)
        };
        Storyboard.SetTarget(fadeAnimation, button);
        Storyboard.SetTargetProperty(fadeAnimation, new PropertyPath("Opacity"));
        storyboard.Children.Add(fadeAnimation);

        // Both buttons restart at opacity 0 on every layout change, not only the one that moved.
        storyboard.Begin();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }
}
