/*
 * Base for dialog view models, combining ObservableValidator's change notification and validation
 * with the shared dialog model and a refresh icon name.
 */
using ValleVia.Enums;
using ValleVia.Extensions;
using ValleVia.Models.Bases;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.ComponentModel.DataAnnotations;

namespace ValleVia.ViewModels.Bases
{
    public class GPABaseDialogViewModel : ObservableValidator, IDisposable
    {
        public GPABaseDialogModel DialogModelBase => GPABaseDialogModel.Instance;

        public string RefreshSVGLogoName { get; set; } = GPAGUIEnum.SvgIconName.REFESH.GetDescription();

        /// <summary>
        /// Empty hook; subclasses override to release resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
