/*
 * Holds one notification for data binding and rebuilds its displayed Title and SubTitle from
 * localized templates when RefreshLanguage is called. Type picks the branch, and the runtime type
 * of Data decides which placeholders get filled. TitleKey and SubTitleKey must be set before the
 * call. For certificates, the DateTime string is also compared with the certificate's ValidTo. Any
 * exception while building the text is logged and swallowed, so texts assigned before the failure
 * stay as they are.
 */
using System;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Models.Certificates;
using ValleVia.Models.PlanBillingV2;
using CommunityToolkit.Mvvm.ComponentModel;
using log4net;

namespace ValleVia.Models.Generals
{
    public partial class GPANotificationModel : ObservableObject
    {
        /// <summary>
        /// Day window passed to the remaining-days check for certificate notifications.
        /// </summary>
        public const int NUM_OF_DAY_CHECK_CERT = 30;
        /// <summary>
        /// Logger named after this type with its namespace stripped.
        /// </summary>
        private readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPANotificationModel)));
        [ObservableProperty]
        private GPASettingsEnum.NotifiationsType _type = GPASettingsEnum.NotifiationsType.ALL;
        [ObservableProperty]
        private bool _isNew = false;
        [ObservableProperty]
        private string _title = string.Empty;
        [ObservableProperty]
        private string _titleKey = string.Empty;
        [ObservableProperty]
        private string _subTitle = string.Empty;
        [ObservableProperty]
        private string _subTitleKey = string.Empty;
        [ObservableProperty]
        private string _fromDateTime = string.Empty;
        [ObservableProperty]
        private string _toDateTime = string.Empty;
        [ObservableProperty]
        private string _dateTime = string.Empty;
        /// <summary>
        /// Payload whose runtime type RefreshLanguage inspects; it may be a model object or a boxed
        /// NotifiationsDataType value.
        /// </summary>
        [ObservableProperty]
        private object _data;

        public void RefreshLanguage()
        {
            try
            {
                switch (Type)
                {
                    case GPASettingsEnum.NotifiationsType.CERTIFICATE:
                        GPACertInfoModel certInfoModel = Data as GPACertInfoModel;
                        // A certificate notification without a certificate payload keeps its
                        // current texts.
                        if (certInfoModel == null) return;
                        // DateTime here is this model's string property, not System.DateTime; it
                        // is read with a slash delimiter against the certificate's ValidTo.
                        GPADateTimeHelper.DateCheckResult dateCheckResult = GPADateTimeHelper.CheckRemainingDays(DateTime, certInfoModel.ValidTo, NUM_OF_DAY_CHECK_CERT, GPAHelperEnum.DateTimeDelimiter.Slash);
                        // Expired certificates get the title template with no {day} filled;
                        // otherwise the remaining day count replaces {day}.
                        if (dateCheckResult.IsExpired)
                        {

                            Title = GPALanguagesHelper.Instance.Text[TitleKey];
                            SubTitle = GPALanguagesHelper.Instance.Text[SubTitleKey].Replace("{name}", certInfoModel.IssuedTo).Replace("{time}", certInfoModel.ValidTo);
                        }
                        else
                        {
                            Title = GPALanguagesHelper.Instance.Text[TitleKey].Replace("{day}", dateCheckResult.RemainingDays.ToString());
                            SubTitle = GPALanguagesHelper.Instance.Text[SubTitleKey].Replace("{name}", certInfoModel.IssuedTo).Replace("{time}", certInfoModel.ValidTo);
                        }
                        break;
                    case GPASettingsEnum.NotifiationsType.SYSTEM:
                        // Title gets the raw template first so it has a value even when Data
                        // matches none of the checks below, which may overwrite it.
                        Title = GPALanguagesHelper.Instance.Text[TitleKey];
                        GPAPlanInvoicesV2Model? gpaPlanInvoicesV2Model = Data as GPAPlanInvoicesV2Model;
                        if (gpaPlanInvoicesV2Model != null)
                        {
                            // With no amount, the subtitle template is used as is and no currency
                            // word is added.
                            if (string.IsNullOrEmpty(gpaPlanInvoicesV2Model.Amount))
                            {
                                SubTitle = GPALanguagesHelper.Instance.Text[SubTitleKey];
                            }
                            else
                            {
                                // For example, Amount "500000" fills {amount}, then a space and
                                // the localized text under key "VND" are appended.
                                SubTitle = GPALanguagesHelper.Instance.Text[SubTitleKey].Replace("{amount}", gpaPlanInvoicesV2Model.Amount) + " " + GPALanguagesHelper.Instance.Text["VND"];
                            }
                        }
                        // An update payload fills {version} in the title from NewVersion.
                        GPAUpdateAppHelper? gpaUpdateAppModel = Data as GPAUpdateAppHelper;
                        if (gpaUpdateAppModel != null)
                        {
                            Title = GPALanguagesHelper.Instance.Text[TitleKey].Replace("{version}", gpaUpdateAppModel.NewVersion) ?? "";
                            SubTitle = GPALanguagesHelper.Instance.Text[SubTitleKey];
                        }
                        // Only the NEW_NOTIFICATIONS value changes the texts here; it also writes
                        // both to the debug log.
                        if (Data is GPASettingsEnum.NotifiationsDataType dataType)
                        {
                            switch (dataType)
                            {
                                case GPASettingsEnum.NotifiationsDataType.NEW_NOTIFICATIONS:
                                    Title = GPALanguagesHelper.Instance.Text[TitleKey] ?? "";
                                    SubTitle = GPALanguagesHelper.Instance.Text[SubTitleKey];
                                    Logger.Debug(Title ?? "");
                                    Logger.Debug(SubTitle ?? "");
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    case GPASettingsEnum.NotifiationsType.INVITATION:
                        // An invitation payload fills {entName} and {entOwner} in the subtitle;
                        // without one, Title and SubTitle are not touched.
                        GPAWorkflowGetEnterpriseInvitationDataObj? gpaWorkflowGetEnterpriseInvitationDataObj = Data as GPAWorkflowGetEnterpriseInvitationDataObj;
                        if (gpaWorkflowGetEnterpriseInvitationDataObj != null)
                        {
                            Title = GPALanguagesHelper.Instance.Text[TitleKey] ?? "";
                            SubTitle = GPALanguagesHelper.Instance.Text[SubTitleKey].Replace("{entName}",gpaWorkflowGetEnterpriseInvitationDataObj.EnterpriseName).Replace("{entOwner}", gpaWorkflowGetEnterpriseInvitationDataObj.InvitedBy) ?? "";
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Not rethrown, so a failed refresh never reaches the caller.
                Logger.Error(ex);
            }
        }
    }
}
