/*
 * Defines a HideScrollBars attached property for WPF WebView2 controls. Setting it to true
 * initializes the control's browser core if needed. After each DOMContentLoaded event it then
 * injects a style that hides webkit scrollbars, so pages can still scroll but show no bars.
 */
using Microsoft.Web.WebView2.Wpf;
using System.Threading.Tasks;
using System.Windows;

namespace ValleVia.Extensions {
    public static class GPAWebView2Extensions {
        /// <summary>
        /// The default is false. OnHideScrollBarsChanged runs only when the value changes.
        /// </summary>
        public static readonly DependencyProperty HideScrollBarsProperty =
            DependencyProperty.RegisterAttached("HideScrollBars", typeof(bool), typeof(GPAWebView2Extensions),
                new PropertyMetadata(false, OnHideScrollBarsChanged));

        /// <summary>
        /// Get attached property HideScrollBars
        /// </summary>
        public static bool GetHideScrollBars(DependencyObject obj) => (bool)obj.GetValue(HideScrollBarsProperty);

        /// <summary>
        /// Attached property HideScrollBars
        /// </summary>
        public static void SetHideScrollBars(DependencyObject obj, bool value) => obj.SetValue(HideScrollBarsProperty, value);

        /// <summary>
        /// On value of attached property HideScrollBars changes
        /// </summary>
        private static async void OnHideScrollBarsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // Only a WebView2 target with a new value of true is handled; setting the property to
            // false runs no code here.
            if (d is WebView2 wv2 && (bool)e.NewValue) {
                await EnsureInit(wv2);
                // The handler is attached after EnsureInit because CoreWebView2 is null until
                // initialization completes.
                wv2.CoreWebView2.DOMContentLoaded += async (s, args) => { await HideScrollBarAsync(wv2); };
            }
        }

        private static async Task EnsureInit(WebView2 wv2) {
            if (wv2.CoreWebView2 is null) await wv2.EnsureCoreWebView2Async();
        }

        private static Task HideScrollBarAsync(WebView2 wv2) {
            string js = @"
        var style = document.createElement('style');
        style.innerHTML = '::-webkit-scrollbar { display: none; }';
        document.head.appendChild(style);";
            return wv2.ExecuteScriptAsync(js);
        }
    }
}
