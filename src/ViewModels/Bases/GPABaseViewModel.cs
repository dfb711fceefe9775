/*
 * Base for page view models, exposing the shared app model, a back-navigation stack and an
 * overridable empty Dispose.
 */
using ValleVia.Models.Bases;
using ValleVia.Services;
using ValleVia.Helpers;
using System;
using System.Collections.Generic;

namespace ValleVia.ViewModels.Bases
{
    public class GPABaseViewModel : GPAValidatableRecipientHelper, IDisposable
    {
        #region 取得 AppModel Property
        public GPABaseAppModel AppModelBase => GPABaseAppModel.Instance;
        #endregion 取得 AppModel Property

        #region 回退功能設定
        /// <summary>
        /// Static, so all view models share one stack; each entry pairs a navigation service with
        /// the view model to return to.
        /// </summary>
        public static Stack<BackToViewArgs> BackStack { get; } = new Stack<BackToViewArgs>();

        public record BackToViewArgs(GPANavigationService NavigationService, GPABaseViewModel ViewModelToBack);
        #endregion 回退功能設定
        #region 實作 IDisposable 接口的相關程式碼

        public virtual void Dispose()
        {
        }
        #endregion 實作 IDisposable 接口的相關程式碼
    }
}
