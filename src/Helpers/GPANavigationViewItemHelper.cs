/*
 * Animates the active-item indicator of a WPF-UI NavigationView when the attached
 * AnimateActiveIndicator property is set to true on the view. Each enabled view gets a State entry
 * in a static dictionary, holding the current active item, the indicator's last center Y, a
 * version counter and a raised z-index element. On Loaded and on every LayoutUpdated, the code
 * walks the visual tree and hooks IsActive changes on each item. When a new item becomes active,
 * the previous item's "ActiveRectangle" is stretched and slid toward the target while the target's
 * own rectangle is hidden, and both are reset when the slide completes. Two public footer helpers
 * rebuild FooterMenuItems from clones and then run the first footer item's command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using WpfUiNavigationViewItem = global::Wpf.Ui.Controls.NavigationViewItem;
using WpfUiNavigationView = global::Wpf.Ui.Controls.NavigationView;

namespace ValleVia.Helpers
{
    public class GPANavigationViewItemHelper
    {
        /// <summary>
        /// Per-view bookkeeping shared by the event handlers, the deferred dispatcher callbacks and
        /// the animation Completed handler.
        /// </summary>
        private sealed class State
        {
            /// <summary>
            /// The item the indicator is considered to sit on, and the source for the next
            /// animation; it is null before the first activation and after a reset.
            /// </summary>
            public WpfUiNavigationViewItem? CurrentActiveItem { get; set; }
            /// <summary>
            /// Center Y of the indicator relative to the NavigationView, used as a fallback start
            /// point when the previous item's rectangle cannot be measured.
            /// </summary>
            public double? LastIndicatorCenterY { get; set; }
            /// <summary>
            /// Bumped when an animation starts, on unload or reset, and when the active item
            /// disappears; a Completed handler that captured an older value does not finalize.
            /// </summary>
            public long AnimationVersion { get; set; }
            /// <summary>
            /// The panel child whose ZIndex was raised for the running animation, restored later by
            /// RestoreRaisedItem.
            /// </summary>
            public UIElement? RaisedElement { get; set; }
            public int RaisedElementOriginalZIndex { get; set; }

            /// <summary>
            /// Holds the exact delegate added for each item so it can be removed; a key being
            /// present also stops repeated LayoutUpdated scans from hooking the same item twice.
            /// </summary>
            public Dictionary<WpfUiNavigationViewItem, EventHandler> ActiveHandlers { get; } = new();
        }

        /// <summary>
        /// The ScaleTransform and TranslateTransform taken from one rectangle's TransformGroup, so
        /// callers can animate both without searching the group again.
        /// </summary>
        private sealed class IndicatorTransforms
        {
            public required ScaleTransform Scale { get; init; }
            public required TranslateTransform Translate { get; init; }
        }

        /// <summary>
        /// Name of the indicator element looked up in each item's control template.
        /// </summary>
        private const string ActiveRectangleName = "ActiveRectangle";

        /// <summary>
        /// Lets the code observe IsActive on items it does not own through
        /// AddValueChanged/RemoveValueChanged, without subclassing the item.
        /// </summary>
        private static readonly DependencyPropertyDescriptor IsActiveDescriptor =
            DependencyPropertyDescriptor.FromProperty(WpfUiNavigationViewItem.IsActiveProperty, typeof(WpfUiNavigationViewItem));

        /// <summary>
        /// Entries are created when the attached property turns true and removed when it turns
        /// false.
        /// </summary>
        private static readonly Dictionary<WpfUiNavigationView, State> States = new();

        /// <summary>
        /// Defaults to false; only a change fires OnAnimateActiveIndicatorChanged, so setting the
        /// same value again neither attaches nor detaches anything.
        /// </summary>
        public static readonly DependencyProperty AnimateActiveIndicatorProperty =
            DependencyProperty.RegisterAttached(
                "AnimateActiveIndicator",
                typeof(bool),
                typeof(GPANavigationViewItemHelper),
                new PropertyMetadata(false, OnAnimateActiveIndicatorChanged));

        public static void SetAnimateActiveIndicator(DependencyObject element, bool value)
        {
            element.SetValue(AnimateActiveIndicatorProperty, value);
        }

        public static bool GetAnimateActiveIndicator(DependencyObject element)
        {
            return (bool)element.GetValue(AnimateActiveIndicatorProperty);
        }

        /// <summary>
        /// 动画开始时，把被拉伸的指示条所属项提到最顶层，防止被上方的项遮挡。
        /// </summary>
        private static void RaiseItemForAnimation(State state, WpfUiNavigationViewItem item)
        {
            // 先恢复上一次被提高的项
            RestoreRaisedItem(state);

            // ZIndex only orders siblings inside a Panel, so the element raised is the item's
            // ancestor that sits directly in a panel. If none is found, nothing is raised.
            var container = FindNearestPanelChild(item);
            if (container == null) return;

            state.RaisedElement = container;
            // The original value is kept so RestoreRaisedItem can put the element back exactly.
            state.RaisedElementOriginalZIndex = Panel.GetZIndex(container);

            // 用一个很大的 ZIndex 保证在所有其他项（包括设置页等最后一项）的上方完成整个动画
            Panel.SetZIndex(container, 10000);
        }

        private static void RestoreRaisedItem(State state)
        {
            // Returns early when nothing is raised, so repeated calls (from completion, reset and
            // the next raise) do no harm.
            if (state.RaisedElement == null) return;

            Panel.SetZIndex(state.RaisedElement, state.RaisedElementOriginalZIndex);
            state.RaisedElement = null;
            state.RaisedElementOriginalZIndex = 0;
        }

        /// <summary>
        /// 查找项在最近的面板里的直接子元素
        /// </summary>
        private static UIElement? FindNearestPanelChild(DependencyObject element)
        {
            // Walks up from the element until its parent is a Panel. For an item inside a
            // ContentPresenter inside a StackPanel, the ContentPresenter is returned; an item
            // placed directly in a panel is returned itself.
            DependencyObject? child = element;
            while (child != null)
            {
                DependencyObject? parent;
                try
                {
                    // GetParent throws for objects that are not Visual or Visual3D; any exception
                    // ends the search with null.
                    parent = VisualTreeHelper.GetParent(child);
                }
                catch
                {
                    return null;
                }

                if (parent is Panel && child is UIElement childElement)
                {
                    return childElement;
                }
                child = parent;
            }
            return null;
        }

        private static void OnAnimateActiveIndicatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property only has an effect on a NavigationView; on other elements it is stored
            // but ignored.
            if (d is not WpfUiNavigationView navigationView)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                // An existing State is kept, so re-enabling does not lose a view's tracked item.
                if (!States.ContainsKey(navigationView))
                {
                    States[navigationView] = new State();
                }

                navigationView.Loaded += OnLoaded;
                navigationView.Unloaded += OnUnloaded;
                navigationView.LayoutUpdated += OnLayoutUpdated;

                // Loaded will not fire again for a view that is already loaded, so setup runs
                // right away in that case.
                if (navigationView.IsLoaded)
                {
                    Initialize(navigationView);
                }
            }
            else
            {
                navigationView.Loaded -= OnLoaded;
                navigationView.Unloaded -= OnUnloaded;
                navigationView.LayoutUpdated -= OnLayoutUpdated;

                if (States.TryGetValue(navigationView, out var state))
                {
                    // Handlers are unhooked before the state is reset and dropped, so no item
                    // keeps calling back into a removed entry.
                    UnregisterAllItems(state);
                    ResetState(state);
                }

                States.Remove(navigationView);
            }
        }

        private static void OnLoaded(object? sender, RoutedEventArgs e)
        {
            if (sender is not WpfUiNavigationView navigationView)
            {
                return;
            }

            // Deferred to Loaded priority so the templates and layout are in place before
            // indicator positions are measured.
            navigationView.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                Initialize(navigationView);
            }));
        }

        private static void Initialize(WpfUiNavigationView navigationView)
        {
            // A view that was disabled before this deferred call ran has no State and is skipped.
            if (!States.TryGetValue(navigationView, out var state))
            {
                return;
            }

            RegisterNavigationItems(navigationView, navigationView, state);

            // 布局就绪后，把「当前激活项」的指示条对齐到真实位置（便于首屏后第一次切换动画）
            var activeItem = FindActiveItem(navigationView);
            // Overwritten even with null, so a view with no active item starts with no animation
            // source.
            state.CurrentActiveItem = activeItem;
            if (activeItem != null)
            {
                var rect = GetActiveRectangle(activeItem);
                if (rect != null)
                {
                    // The indicator is set to neutral first, so the recorded center is its resting
                    // position and not a leftover mid-animation pose.
                    ResetTransforms(rect);
                    state.LastIndicatorCenterY = GetVisualCenterY(rect, navigationView);
                }
            }
        }

        private static void OnUnloaded(object? sender, RoutedEventArgs e)
        {
            if (sender is not WpfUiNavigationView navigationView)
            {
                return;
            }

            if (!States.TryGetValue(navigationView, out var state))
            {
                return;
            }

            // Bumping the version first makes any pending Completed handler bail out instead of
            // touching the indicators.
            state.AnimationVersion++;
            UnregisterAllItems(state);
            ResetState(state);
        }

        private static void OnLayoutUpdated(object? sender, EventArgs e)
        {
            if (sender is not WpfUiNavigationView navigationView)
            {
                return;
            }

            if (!States.TryGetValue(navigationView, out var state))
            {
                return;
            }

            // LayoutUpdated fires on every layout pass. RegisterItem skips known items, so only
            // newly realized items get handlers, but the full tree walk runs each time.
            RegisterNavigationItems(navigationView, navigationView, state);
        }

        private static void RegisterNavigationItems(WpfUiNavigationView navigationView, DependencyObject root, State state)
        {
            int childrenCount;
            try
            {
                // GetChildrenCount throws for non-visual objects; such a branch is skipped
                // silently.
                childrenCount = VisualTreeHelper.GetChildrenCount(root);
            }
            catch
            {
                return;
            }

            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                if (child is WpfUiNavigationViewItem item)
                {
                    RegisterItem(navigationView, item, state);
                }

                // Recursion also goes into items, so nested MenuItems inside an item's template
                // are registered too.
                RegisterNavigationItems(navigationView, child, state);
            }
        }

        private static void RegisterItem(WpfUiNavigationView navigationView, WpfUiNavigationViewItem item, State state)
        {
            if (state.ActiveHandlers.ContainsKey(item))
            {
                return;
            }

            // The descriptor is a static field initialized once; this check simply leaves
            // registration off if it is null.
            if (IsActiveDescriptor == null)
            {
                return;
            }

            // The closure captures both the view and the item, so the shared callback knows which
            // State to use and which item changed.
            EventHandler handler = (_, _) => OnItemIsActiveChanged(navigationView, item);
            IsActiveDescriptor.AddValueChanged(item, handler);
            state.ActiveHandlers[item] = handler;

            // Only the first active item found fills an empty CurrentActiveItem; later scans never
            // overwrite a known current item.
            if (item.IsActive && state.CurrentActiveItem == null)
            {
                state.CurrentActiveItem = item;
                var indicator = GetActiveRectangle(item);
                if (indicator != null)
                {
                    state.LastIndicatorCenterY = GetVisualCenterY(indicator, navigationView);
                }
            }
        }

        private static void UnregisterAllItems(State state)
        {
            if (IsActiveDescriptor == null)
            {
                return;
            }

            foreach (var pair in state.ActiveHandlers)
            {
                IsActiveDescriptor.RemoveValueChanged(pair.Key, pair.Value);
            }

            state.ActiveHandlers.Clear();
        }

        private static void OnItemIsActiveChanged(WpfUiNavigationView navigationView, WpfUiNavigationViewItem item)
        {
            // A change that arrives after the view was disabled or removed is ignored.
            if (!States.TryGetValue(navigationView, out var state))
            {
                return;
            }

            if (item.IsActive)
            {
                ActivateItem(navigationView, state, item);
                return;
            }

            // Deactivation of an item other than the current one is ignored, because the
            // activation of the new item drives the animation.
            if (state.CurrentActiveItem == item)
            {
                // Deferred to Background so the newly active item's own IsActive change has been
                // handled first; if one exists, ActivateItem has already taken over.
                navigationView.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (!States.TryGetValue(navigationView, out var s))
                    {
                        return;
                    }

                    // 如果没有其他项被激活，视为内部状态变化（可能重建），重置状态
                    var activeItem = FindActiveItem(navigationView);
                    if (activeItem != null)
                    {
                        return;
                    }

                    s.CurrentActiveItem = null;
                    s.LastIndicatorCenterY = null;
                    // Clearing the state and bumping the version stops a running animation from
                    // finalizing onto an item that is no longer active.
                    s.AnimationVersion++;
                }));
            }
        }

        /// <summary>
        /// 激活新项时，在「原激活项与目标项之间」直接拉伸指示条。
        /// 动画作用于高亮指示条元素本身（而非父容器），这样只有一个小元素被拉伸，周围的项保持紧凑不动。
        /// </summary>
        private static void ActivateItem(WpfUiNavigationView navigationView, State state, WpfUiNavigationViewItem targetItem)
        {
            var previousItem = state.CurrentActiveItem;
            if (previousItem == targetItem)
            {
                return;
            }

            // Recorded before the rectangle check, so the next switch starts from this item even
            // when it has no indicator to animate.
            state.CurrentActiveItem = targetItem;

            var targetRectangle = GetActiveRectangle(targetItem);
            if (targetRectangle == null)
            {
                return;
            }

            // 无源项：启动，直接激活
            if (previousItem == null)
            {
                ResetTransforms(targetRectangle);
                ClearTemporaryOpacity(targetRectangle);
                // If measuring fails, the previous LastIndicatorCenterY is left in place.
                var t = GetVisualCenterY(targetRectangle, navigationView);
                if (!double.IsNaN(t))
                {
                    state.LastIndicatorCenterY = t;
                }
                return;
            }

            // 动画从源项的指示条开始（如果能拿到其位置），否则退化为用 LastIndicatorCenterY（例如先从 A 到 B 再到 C，动画应在当前被拉伸的 B 的位置起步）
            var sourceRectangle = GetActiveRectangle(previousItem);
            // Source priority is the previous rectangle's measured center, then
            // LastIndicatorCenterY, otherwise NaN, which later collapses to the target position.
            var sourceY = double.NaN;
            if (sourceRectangle != null)
            {
                sourceY = GetVisualCenterY(sourceRectangle, navigationView);
            }
            if (double.IsNaN(sourceY) && state.LastIndicatorCenterY.HasValue)
            {
                sourceY = state.LastIndicatorCenterY.Value;
            }

            // 确保目标矩形处于中性状态，并获取/创建动画变换（动画只作用于指示条本身）
            var targetTransforms = GetOrCreateTransforms(targetRectangle);
            // Any running animation on the target is stopped and its transforms cleared, so the
            // target is measured at rest.
            StopAnimations(targetRectangle, targetTransforms);
            targetTransforms.Scale.ScaleX = 1;
            targetTransforms.Scale.ScaleY = 1;
            targetTransforms.Translate.X = 0;
            targetTransforms.Translate.Y = 0;
            ((UIElement)targetRectangle).RenderTransformOrigin = new Point(0.5, 0.5);

            // Measured after the reset above, so targetY is the target's true resting center
            // relative to the view.
            var targetY = GetVisualCenterY(targetRectangle, navigationView);
            if (double.IsNaN(targetY))
            {
                // NaN means the rectangle could not be mapped into the view; the switch is then
                // recorded in CurrentActiveItem with no visual change.
                return;
            }

            // 使用当前可视指示条进行动画过渡；若没有源（并发场景），直接归位
            if (double.IsNaN(sourceY))
            {
                sourceY = targetY;
            }
            // Example: source center 40 and target center 160 give deltaY = -120, which
            // StartActiveAnimation turns into dir = 120 (target below).
            var deltaY = sourceY - targetY;
            if (sourceRectangle == null)
            {
                // 源项没有指示条：直接翻到目标
                ResetTransforms(targetRectangle);
                ClearTemporaryOpacity(targetRectangle);
                state.LastIndicatorCenterY = targetY;
            }
            else if (Math.Abs(deltaY) < 0.5)
            {
                // 切换但没移动或移动极小（源是目标的上/下侧项，或者项是全宽且无空隙，或者旧指示条已被重置回中性但尚未被清除 opacity）：
                // 避免源和目标指示条同时可见叠起来出现「重影」。
                // 直接翻到目标项，连同源项的指示条与过渡变换一起归位，也清掉 opacity 临时值。
                ResetTransforms(sourceRectangle);
                ResetTransforms(targetRectangle);
                ClearTemporaryOpacity(sourceRectangle);
                ClearTemporaryOpacity(targetRectangle);
                state.LastIndicatorCenterY = targetY;
            }
            else
            {
                // 把正在变身的源项提到最顶层，确保被拉伸的指示条（物理上会超出该项边界）
                // 不会被上方的项（如顺序上在后面的分隔符、设置项等）渲染出来遮挡
                RaiseItemForAnimation(state, previousItem);

                // 过渡阶段：两条指示条都画在容器顶部，其他项保持平齐（不被拉出间隙）
                SetTemporaryOpacity(sourceRectangle, 1);
                // During the slide only the moving source bar is visible; the target's own bar is
                // hidden until completion clears the override.
                SetTemporaryOpacity(targetRectangle, 0);

                var sourceTransforms = GetOrCreateTransforms(sourceRectangle);
                StopAnimations(sourceRectangle, sourceTransforms);
                
                sourceTransforms.Scale.ScaleX = 1;
                sourceTransforms.Scale.ScaleY = 1;
                sourceTransforms.Translate.X = 0;
                sourceTransforms.Translate.Y = 0;

                // The new version is captured by this animation's Completed handler and compared
                // when it fires.
                var version = ++state.AnimationVersion;
                StartActiveAnimation(navigationView, state, sourceRectangle, targetRectangle, targetTransforms, targetItem, targetY, deltaY, version);
            }
        }

        /// <summary>
        /// 拉伸动画：先沿「离开方向」柔和拉长（2.5～8 倍），再「先关键帧超调后弹簧回落」地收缩到目标项位置。
        /// 物理上只拉伸指示条自身（它没有 Padding、不会改变整个容器的尺寸，也不会影响其他项间距）。
        /// 当移动距离过大时间自动加长，使减速助推更自然。
        /// </summary>
        private static void StartActiveAnimation(
            WpfUiNavigationView navigationView,
            State state,
            Rectangle sourceRectangle,
            Rectangle targetRectangle,
            IndicatorTransforms targetTransforms,
            WpfUiNavigationViewItem targetItem,
            double targetY,
            double deltaY,
            long version)
        {
            // The caller passes a non-null rectangle; this guard keeps the method from running
            // without one.
            if (sourceRectangle == null)
            {
                return;
            }

            // dir 为正：目标在下方；为负：目标在上方
            var dir = -deltaY;
            var distance = Math.Abs(dir);

            // duration: 从小的基础时长 + 让移动距离更长时持续时间会额外增加，
            // 使「猛拉一下再弹回来」像有减速助推力一样，而不是一直匀速的线性移动
            var duration = CalculateDuration(distance);

            // 变换到源上只操作 Scale/Translate（移动距离固定，不受 RenderTransform 改变 Actual 影响）
            var activeTransforms = GetOrCreateTransforms(sourceRectangle);
            StopAnimations(sourceRectangle, activeTransforms);
            activeTransforms.Scale.ScaleX = 1;
            activeTransforms.Scale.ScaleY = 1;
            activeTransforms.Translate.X = 0;
            activeTransforms.Translate.Y = 0;

            SetTemporaryOpacity(sourceRectangle, 1);
            SetTemporaryOpacity(targetRectangle, 0);

            // Pinning the edge opposite the target means the scale grows the bar toward the target
            // while its start edge stays put.
            if (dir > 0)
            {
                // 目标在下方：顶部固定在原始位置（向下拉长）-> 最终平移到最终位置
                ((UIElement)sourceRectangle).RenderTransformOrigin = new Point(0.5, 0);
            }
            else
            {
                // 目标在上方：底部固定在原始位置（向上拉长）-> 最终平移到最终位置
                ((UIElement)sourceRectangle).RenderTransformOrigin = new Point(0.5, 1);
            }

            // Max(…, 1) avoids dividing by zero for a rectangle not yet measured. Example: height
            // 16 and distance 120 give 1 + 7.5 = 8.5, clamped to 8; distance 20 gives 2.25, raised
            // to 2.5.
            var baseHeight = Math.Max(sourceRectangle.ActualHeight, 1);
            var stretch = 1 + distance / baseHeight;
            stretch = Math.Clamp(stretch, 2.5, 8);

            // ------- 缩放动画：先拉伸再带超调地回落到 1 -------

            var scaleAnimation = new DoubleAnimationUsingKeyFrames
            {
                FillBehavior = FillBehavior.HoldEnd,
                KeyFrames =
                {
                    new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)),
                    // 第一阶段：沿离开方向拉长
                    new EasingDoubleKeyFrame(
                        stretch,
                        KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration * 0.42)),
                        new CubicEase { EasingMode = EasingMode.EaseOut }),
                    // 第二阶段：减速到达超调峰值（接近但未完全穿过到达点）
                    new EasingDoubleKeyFrame(
                        stretch * 0.92,
                        KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration * 0.58)),
                        new CubicEase { EasingMode = EasingMode.EaseInOut }),
                    // 第三阶段：超调峰值
                    new EasingDoubleKeyFrame(
                        1.45,
                        KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration * 0.86)),
                        new CubicEase { EasingMode = EasingMode.EaseInOut }),
                    // 第四阶段：回落到 1
                    new EasingDoubleKeyFrame(
                        1,
                        KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration)),
                        new CubicEase { EasingMode = EasingMode.EaseOut })
                }
            };

            // Ends at exactly dir pixels, which moves the bar from the source center onto the
            // target center once the scale has returned to 1. Both tracks share the same duration
            // and key fractions of about 0.42, 0.6 and 0.85.
            var translateAnimation = new DoubleAnimationUsingKeyFrames
            {
                FillBehavior = FillBehavior.HoldEnd,
                KeyFrames =
                {
                    // 原始位置：偏移 0
                    new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)),
                    // 第一阶段：轻微方向上冲
                    new EasingDoubleKeyFrame(
                        dir * 0.05,
                        KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration * 0.42)),
                        new CubicEase { EasingMode = EasingMode.EaseOut }),
                    // 第二阶段：渐进推进
                    new EasingDoubleKeyFrame(
                        dir * 0.25,
                        KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration * 0.6)),
                        new CubicEase { EasingMode = EasingMode.EaseIn }),
                    // 第三阶段：超调峰值范围
                    new EasingDoubleKeyFrame(
                        dir * 0.88,
                        KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration * 0.85)),
                        new CubicEase { EasingMode = EasingMode.EaseInOut }),
                    // 第四阶段：精准回到目标偏移量
                    new EasingDoubleKeyFrame(
                        dir,
                        KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration)),
                        new CubicEase { EasingMode = EasingMode.EaseOut })
                }
            };

            // Only the translate track signals completion; the scale track has the same total
            // length, so both have finished when this runs.
            translateAnimation.Completed += (_, _) =>
            {
                // Example: clicking A then B then C starts two animations; when the A-to-B one
                // completes, the version no longer matches. Its bar is reset only if B is not
                // current and not the element raised for the newer slide.
                if (state.AnimationVersion != version)
                {
                    // 有更新的激活发生（快速多次点击等）：不要落到旧目标上；
                    // 若旧源指示条未参与新的动画，则把它归位
                    if (sourceRectangle.TemplatedParent is WpfUiNavigationViewItem sourceItem
                        && sourceItem != state.CurrentActiveItem
                        && FindNearestPanelChild(sourceItem) != state.RaisedElement)
                    {
                        ResetTransforms(sourceRectangle);
                        ClearTemporaryOpacity(sourceRectangle);
                    }
                    return;
                }

                // Even with a matching version, the current item may have changed without a new
                // animation, for example through ResetState paths; then nothing is finalized.
                if (state.CurrentActiveItem != targetItem)
                {
                    // 状态已被外部改变：也不要落到旧目标上
                    return;
                }

                // 收尾：恢复中性变换、清掉临时透明度，并把 ZIndex 还原
                ResetTransforms(sourceRectangle);
                ClearTemporaryOpacity(sourceRectangle);
                ClearTemporaryOpacity(targetRectangle);
                ResetTransforms(targetRectangle);
                RestoreRaisedItem(state);
                state.LastIndicatorCenterY = targetY;
            };

            // SnapshotAndReplace starts from the current animated value and replaces any earlier
            // animation on the same property.
            activeTransforms.Scale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnimation, HandoffBehavior.SnapshotAndReplace);
            activeTransforms.Translate.BeginAnimation(TranslateTransform.YProperty, translateAnimation, HandoffBehavior.SnapshotAndReplace);
        }

        /// <summary>
        /// 较大的基础时长 + 与距离成正比的加时：太远跳转时动画更长、减速助推感更明显，但不会一直是匀速拖长。
        /// </summary>
        private static double CalculateDuration(double distance)
        {
            // A 450 ms base plus 0.65 ms per pixel of travel, kept within 500 to 800 ms.
            var ms = 450.0 + distance * 0.65;
            return Math.Clamp(ms, 500, 800);
        }

        /// <summary>
        /// 仅在指示条的 RenderTransform（pivot/scale/translate）动画结束前的转场帧里临时拉升透明度，
        /// 让源与目标指示条并存画在这两项的位置上；结束后清掉，由 NavigationView 正常接管。
        /// </summary>
        private static void SetTemporaryOpacity(Rectangle rectangle, double opacity)
        {
            // A zero-length animation with HoldEnd overrides the local or styled Opacity until
            // ClearTemporaryOpacity removes it, so the template's own value returns unchanged.
            rectangle.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation
            {
                To = opacity,
                Duration = TimeSpan.Zero,
                FillBehavior = FillBehavior.HoldEnd
            }, HandoffBehavior.SnapshotAndReplace);
        }

        private static void ClearTemporaryOpacity(Rectangle rectangle)
        {
            // Passing null removes the animation, so Opacity falls back to its base value.
            rectangle.BeginAnimation(UIElement.OpacityProperty, null);
        }

        private static IndicatorTransforms GetOrCreateTransforms(Rectangle rectangle)
        {
            // Reuses the first Scale and Translate found in an existing group, so an animation in
            // flight keeps working on the same objects.
            if (rectangle.RenderTransform is TransformGroup existingGroup)
            {
                ScaleTransform? scale = null;
                TranslateTransform? translate = null;
                foreach (var transform in existingGroup.Children)
                {
                    if (transform is ScaleTransform foundScale) scale ??= foundScale;
                    if (transform is TranslateTransform foundTranslate) translate ??= foundTranslate;
                }

                if (scale != null && translate != null)
                {
                    // 保留之前被拉长后的中间 Scale 值
                    return new IndicatorTransforms { Scale = scale, Translate = translate };
                }
            }

            // 新建中性变换组（缩放 1、平移 0）
            var newScale = new ScaleTransform(1, 1);
            var newTranslate = new TranslateTransform(0, 0);
            // Scale comes before Translate in the group, so the translation is applied in unscaled
            // pixels and dir maps directly to screen distance.
            var group = new TransformGroup();
            group.Children.Add(newScale);
            group.Children.Add(newTranslate);
            // Any other RenderTransform that was on the rectangle is replaced by this group.
            rectangle.RenderTransform = group;
            rectangle.RenderTransformOrigin = new Point(0.5, 0.5);
            return new IndicatorTransforms { Scale = newScale, Translate = newTranslate };
        }

        private static void StopAnimations(Rectangle rectangle, IndicatorTransforms transforms)
        {
            // Animations are removed first; with HoldEnd still active, the local values set below
            // would not be visible.
            transforms.Scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            transforms.Scale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            transforms.Translate.BeginAnimation(TranslateTransform.XProperty, null);
            transforms.Translate.BeginAnimation(TranslateTransform.YProperty, null);
            transforms.Scale.ScaleX = 1;
            transforms.Scale.ScaleY = 1;
            transforms.Translate.X = 0;
            transforms.Translate.Y = 0;
            rectangle.RenderTransformOrigin = new Point(0.5, 0.5);
        }

        /// <summary>
        /// 将指示条的变换重置为中性（缩放 1、平移 0），用于动画结束后的收尾。
        /// 会先停止属性上的动画（清除 HoldEnd），以免动画挡住最终值。
        /// </summary>
        private static void ResetTransforms(Rectangle rectangle)
        {
            // A rectangle never animated has no group and is already neutral.
            if (rectangle.RenderTransform is not TransformGroup group)
            {
                return;
            }

            foreach (var transform in group.Children)
            {
                if (transform is ScaleTransform scaleTransform)
                {
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                    scaleTransform.ScaleX = 1;
                    scaleTransform.ScaleY = 1;
                }

                if (transform is TranslateTransform translateTransform)
                {
                    translateTransform.BeginAnimation(TranslateTransform.XProperty, null);
                    translateTransform.BeginAnimation(TranslateTransform.YProperty, null);
                    translateTransform.X = 0;
                    translateTransform.Y = 0;
                }
            }

            rectangle.RenderTransformOrigin = new Point(0.5, 0.5);
        }

        /// <summary>
        /// 通过项自身的模板获取 NavigationViewItem 的高亮指示条，省掉递归查找子控件的开销。
        /// </summary>
        private static Rectangle? GetActiveRectangle(WpfUiNavigationViewItem item)
        {
            // ApplyTemplate makes sure template parts exist before FindName. The result is null if
            // there is no template, no element with that name, or it is not a Rectangle.
            item.ApplyTemplate();
            return item.Template?.FindName(ActiveRectangleName, item) as Rectangle;
        }

        private static WpfUiNavigationViewItem? FindActiveItem(DependencyObject root)
        {
            int childrenCount;
            try
            {
                childrenCount = VisualTreeHelper.GetChildrenCount(root);
            }
            catch
            {
                return null;
            }

            // Children are searched before the root itself, so an active nested item is returned
            // ahead of an active parent. Among siblings, the first match in tree order wins.
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                var found = FindActiveItem(child);
                if (found != null)
                {
                    return found;
                }
            }

            if (root is WpfUiNavigationViewItem item && item.IsActive)
            {
                return item;
            }

            return null;
        }

        /// <summary>
        /// 元素自己的 ActualCenterY（相对于指定祖先容器）。即使做了 RenderTransform（拉伸），Actual 维度本身不受影响。
        /// </summary>
        private static double GetVisualCenterY(FrameworkElement element, UIElement relativeTo)
        {
            try
            {
                // TranslatePoint maps the element's center into the coordinates of relativeTo and
                // takes render transforms into account; it throws when the two elements share no
                // visual ancestor, which yields NaN.
                var point = element.TranslatePoint(new Point(element.ActualWidth / 2d, element.ActualHeight / 2d), relativeTo);
                return point.Y;
            }
            catch
            {
                return double.NaN;
            }
        }

        private static void ResetState(State state)
        {
            // The version bump stops pending completions, and the z-index is restored before the
            // tracked item and position are cleared.
            state.AnimationVersion++;
            RestoreRaisedItem(state);
            state.CurrentActiveItem = null;
            state.LastIndicatorCenterY = null;
        }

        public static WpfUiNavigationViewItem DeepCloneFooter(WpfUiNavigationViewItem original)
        {
            // Only these properties are carried over, and each is assigned from the original
            // as-is. A new item instance is created, while Content, Icon and the command objects
            // are not cloned.
            var copy = new WpfUiNavigationViewItem
            {
                DataContext = original.DataContext,
                Content = original.Content,
                Icon = original.Icon,
                Tag = original.Tag,
                Command = original.Command,
                CommandParameter = original.CommandParameter
            };

            // Nested items are cloned recursively; MenuItems entries that are not
            // NavigationViewItem are left out of the copy.
            foreach (var child in original.MenuItems.OfType<WpfUiNavigationViewItem>())
            {
                copy.MenuItems.Add(DeepCloneFooter(child));
            }

            return copy;
        }

        public static void ResetMenuFooter(WpfUiNavigationView navView)
        {
            // 深拷贝项
            var cloned = navView.FooterMenuItems
                .OfType<WpfUiNavigationViewItem>()
                .Select(item => DeepCloneFooter(item))
                .ToList();

            // 清空并添加拷贝项（触发选中冲突项清理）
            navView.FooterMenuItems.Clear();
            // Adding fresh instances gives the view new item objects in place of the old ones.
            foreach (var item in cloned)
            {
                navView.FooterMenuItems.Add(item);
            }

            // 异步触发导航
            navView.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Queued at Background priority so the rebuilt footer has been processed first.
                // The first footer item's command runs only when it exists and CanExecute returns
                // true.
                if (navView.FooterMenuItems.OfType<WpfUiNavigationViewItem>().FirstOrDefault() is WpfUiNavigationViewItem item)
                {
                    if (item.Command?.CanExecute(item.CommandParameter) == true)
                        item.Command.Execute(item.CommandParameter);
                }
            }), DispatcherPriority.Background);
        }
    }
}
