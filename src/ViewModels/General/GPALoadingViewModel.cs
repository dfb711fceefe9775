/*
 * Shows and hides a loading overlay over the main window. ShowOverlay runs on the UI dispatcher:
 * it blocks input on the main window, resets the LoadingOverlay control's opacity, sets the main
 * view model's IsLoadingVisible flag, publishes the new instance in SharedLoading and wires a
 * CloseAction that undoes those steps. Closing goes through SafeClose, which can be reached from
 * Cancel, from an optional timeout, or from SafeCloseAsync after a fade storyboard. The _isClosed
 * flag makes every close after the first return early. Input is re-enabled only while no dialog
 * overlay is visible.
 */
using CommunityToolkit.Mvvm.Input;
using ValleVia.ViewModels.Bases;
using ValleVia.ViewModels.Windows;
using ValleVia.Services;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ValleVia.Helpers;

namespace ValleVia.ViewModels.General
{
    public partial class GPALoadingViewModel : GPABaseDialogViewModel
    {
#pragma warning disable
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPALoadingViewModel)));
        private readonly GPANavigationService _navigationService;
        #region SINGLETON
        // שמירת ה-Instance היחיד
        public static GPALoadingViewModel SharedLoading { get; private set; }
        #endregion
        /// <summary>
        /// Assigned by ShowOverlay or ShowOverlayBak. SafeClose invokes it after it has updated the
        /// main view model.
        /// </summary>
        public Action CloseAction { get; set; }
        /// <summary>
        /// A one-way flag: once it is true, SafeClose, SafeCloseBak and SafeCloseAsync return
        /// without doing anything.
        /// </summary>
        private bool _isClosed = false;
        public GPALoadingViewModel()
        {
        }

        public GPALoadingViewModel(GPANavigationService navigationService)
        {
            _navigationService = navigationService;
        }
        [RelayCommand]
        public void Cancel()
        {
            SafeClose();
        }



        /// <summary>
        /// This is async void, so callers do not wait for it, and exceptions are logged here. With
        /// the default of 2000 ms the overlay closes after two seconds. If it was already closed,
        /// SafeClose stops at the flag check.
        /// </summary>
        public async void StartTimeout(int milliseconds = 2000)
        {
            try
            {
                await Task.Delay(milliseconds);
                SafeClose();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

            }
        }

        /// <summary>
        /// Hit testing is restored before the flag check, so even a repeated call re-enables input.
        /// Only CloseAction runs after that; the main view model flags are left as they are.
        /// </summary>
        public void SafeCloseBak()
        {
            var main = System.Windows.Application.Current.MainWindow;
            if (main != null)
            {
                main.IsHitTestVisible = true;
            }

            // הגנה מסגירה כפולה
            if (_isClosed) return;
            _isClosed = true;

            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    CloseAction?.Invoke();

                }
                catch (Exception ex)
                {
                    Logger.Error(ex);

                }

            });

            SharedLoading = null;
        }
        public void SafeClose()
        {
            // The flag is checked and set before dispatching, so a Cancel that comes after a
            // timeout, or the reverse, does nothing.
            if (_isClosed) return;
            _isClosed = true;

            // Invoke runs synchronously, so a caller on a background thread blocks until the UI
            // work is finished.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // order: first inform VM (to stop visible), then run CloseAction (if any)
                    if (Application.Current.MainWindow?.DataContext is GPAMainViewModel mainVM)
                    {
                        mainVM.IsLoadingVisible = false;
                        // Input stays blocked while a dialog overlay is still shown on the window.
                        if (!mainVM.IsDialogOverlayVisible)
                            Application.Current.MainWindow.IsHitTestVisible = true;
                    }

                    // For an instance from ShowOverlay, the CloseAction finds _isClosed already
                    // true and returns, so the hide steps above are the ones that take effect.
                    CloseAction?.Invoke();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
                finally
                {
                    // clear a stale reference
                    SharedLoading = null;
                }
            });
        }



        /// <summary>
        /// Shows the overlay by setting the Visibility of the named DialogOverlay border and the
        /// LoadingOverlay control directly, instead of through main view model flags. Any exception
        /// raised inside the dispatcher call is logged and rethrown to the caller.
        /// </summary>
        public static GPALoadingViewModel ShowOverlayBak(int timeoutMs = 0)
        {
            GPALoadingViewModel loadingVM;

            try
            {
                loadingVM = Application.Current.Dispatcher.Invoke(() =>
                {

                    var main = Application.Current.MainWindow;

                    if (main == null)
                        throw new InvalidOperationException("MAINWINDOW NOT INITIALIZED");


                    // חסום קלט
                    main.IsHitTestVisible = false;

                    var dialogOverlay = (Border)main.FindName("DialogOverlay");
                    var loadingUC = (UserControl)main.FindName("LoadingOverlay");

                    // צור Instance חדש בכל פעם
                    var newVM = new GPALoadingViewModel { _isClosed = false }; // איפוס דגל סגירה

                    // שמור ב-Static
                    SharedLoading = newVM;

                    // קשר DataContext
                    loadingUC.DataContext = newVM;

                    // הצג את ה-Overlay
                    dialogOverlay.Visibility = Visibility.Visible;

                    // ודא שהאנימציה לא קוטעת
                    loadingUC.BeginAnimation(UIElement.OpacityProperty, null);
                    loadingUC.Visibility = Visibility.Visible;
                    loadingUC.Opacity = 1;

                    // הגדר סגירה
                    newVM.CloseAction = () =>
                    {
                        dialogOverlay.Visibility = Visibility.Hidden;
                        loadingUC.Visibility = Visibility.Collapsed;
                        // שחרור Instance
                        SharedLoading = null;
                    };

                    // טיימר אופציונלי
                    if (timeoutMs > 0)
                        newVM.StartTimeout(timeoutMs);

                    return newVM;
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
            return loadingVM;
        }


        /// <summary>
        /// Needs MainWindow to exist and its DataContext to be a GPAMainViewModel. Otherwise an
        /// InvalidOperationException is logged and rethrown.
        /// </summary>
        public static GPALoadingViewModel ShowOverlay(int timeoutMs = 0)
        {
            GPALoadingViewModel loadingVM;

            try
            {
                loadingVM = Application.Current.Dispatcher.Invoke(() =>
                {
                    var main = Application.Current.MainWindow ?? throw new InvalidOperationException("MAINWINDOW NOT INITIALIZED");




                    // get main window VM
                    if (main.DataContext is not GPAMainViewModel mainVM)
                        throw new InvalidOperationException("MAINWINDOW DATACONTEXT INVALID");

                    // חסום קלט חזיתי
                    main.IsHitTestVisible = false;

                    // loading UserControl (inside MainWindow.xaml)
                    var loadingUC = (UserControl)main.FindName("LoadingOverlay");

                    // create a loading VM instance
                    var newVM = new GPALoadingViewModel();
                    newVM._isClosed = false;

                    // prepare UC for show (ensure animation starts from visible state)
                    loadingUC.BeginAnimation(UIElement.OpacityProperty, null);
                    // The animation is cleared first because a local Opacity value has no visible
                    // effect while an animation holds the property, so an overlay left at 0 by an
                    // earlier fade would stay invisible.
                    loadingUC.Opacity = 1.0;


                    // Any earlier instance is replaced here, even if it was never closed.
                    SharedLoading = newVM;
                    // show overlay by setting VM flag (binding will show it)
                    mainVM.IsLoadingVisible = true;


                    newVM.CloseAction = () =>
                    {
                        // CloseAction dispatches on its own, so it works when it is called from a
                        // non-UI thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {

                            // Its own flag check means that calling CloseAction directly, twice,
                            // still closes only once.
                            if (newVM._isClosed) return;
                            newVM._isClosed = true;

                            mainVM.IsLoadingVisible = false;
                            if (!mainVM.IsDialogOverlayVisible)
                                main.IsHitTestVisible = true;
                            SharedLoading = null;
                        });
                    };

                    // A timeout starts only for positive values. With the default of 0 the overlay
                    // stays up until it is closed explicitly.
                    if (timeoutMs > 0)
                        newVM.StartTimeout(timeoutMs);

                    return newVM;
                });

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
            return loadingVM;
        }




        /// <summary>
        /// Shows the overlay, then waits about 100 ms in InitializeAsync so the overlay can render
        /// before the caller starts its work.
        /// </summary>
        public static async Task<GPALoadingViewModel> ShowOverlayAsync(int timeoutMs = 0)
        {
            var loading = ShowOverlay(timeoutMs);
            await loading.InitializeAsync();
            return loading;
        }

        public async Task InitializeAsync()
        {
            // דיליי קטן כדי שה-UI יספיק להציג
            await Task.Delay(100);
        }

        /// <summary>
        /// The flag is checked before the fade so that an overlay already closed is not faded
        /// again. A failure in the fade is swallowed and SafeClose still runs.
        /// </summary>
        public async Task SafeCloseAsync()
        {
            if (_isClosed) return;

            try
            {
                // Fade animation before actual close
                await FadeOutAsync();
            }
            catch
            {
                // animation failure should not block close
            }

            SafeClose();
        }
        private Task FadeOutAsync()
        {
            // The task completes when the storyboard's Completed event fires. It completes at once
            // when there is no main window or no FadeOutStoryboard resource.
            var tcs = new TaskCompletionSource<bool>();

            Application.Current.Dispatcher.Invoke(() =>
            {
                var main = Application.Current.MainWindow;
                if (main == null)
                {
                    tcs.SetResult(true);
                    return;
                }

                // If LoadingOverlay is not found, reading Resources throws. The exception reaches
                // SafeCloseAsync, which catches it and then closes.
                var loadingUC = (UserControl)main.FindName("LoadingOverlay");

                // Load storyboard from UI Resources
                var sb = loadingUC.Resources["FadeOutStoryboard"] as Storyboard;

                if (sb != null)
                {
                    // TrySetResult does not throw if Completed fires for a task that has already
                    // completed.
                    sb.Completed += (s, e) => tcs.TrySetResult(true);
                    sb.Begin(loadingUC);
                }
                else
                {
                    tcs.TrySetResult(true);
                }
            });

            return tcs.Task;
        }

    }
}
