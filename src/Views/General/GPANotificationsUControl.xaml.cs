/*
 * Handles the per-row buttons and context-menu items of a notification list whose DataContext is a
 * GPANotificationsViewModel, turning clicks into calls on the shared GPANotificationsService
 * instance. The more-options button opens its menu anchored to itself, and Mark as read finds its
 * notification through that anchor. Accept and decline act on an enterprise invitation: accept
 * calls the workflow API and re-runs login through a cached view model, while decline sends a
 * messenger message. Failures are logged, and most handlers also show a generic tray error hint.
 */
using CommunityToolkit.Mvvm.Messaging;
using Fleck;
using ValleVia.API;
using ValleVia.API.Object.Normal.Workflow;
using ValleVia.API.Request.Normal.Workflow;
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Helpers;
using ValleVia.Interfaces;
using ValleVia.Models.Auth;
using ValleVia.Models.Dialogs.Auth;
using ValleVia.Models.Generals;
using ValleVia.Services;
using ValleVia.ViewModels.Controls.Auth.Login;
using ValleVia.ViewModels.General;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ValleVia.Views.General;

/// <summary>
/// Interaction logic for GPANotificationsUControl.xaml
/// </summary>
public partial class GPANotificationsUControl : System.Windows.Controls.UserControl
{
    private readonly ILog Logger;

    public GPAISelectionCacheService CacheServiceMainLoginClass { get; private set; }

    public GPANotificationsUControl()
    {
        InitializeComponent();
        Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPANotificationsUControl)));
        // GetRequiredKeyedService throws if the key is not registered, while a null
        // App.ServiceProvider leaves this null despite the null-forgiving operator, which
        // BtnAccept_Click then turns into an ArgumentNullException.
        CacheServiceMainLoginClass = App.ServiceProvider?.GetRequiredKeyedService<GPAISelectionCacheService>(GPAConstants.Cache.KEY_VM_MAIN_LOGIN_CLASS)!;
    }

    #region "Base"
    private void BtnMoreOption_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is FrameworkElement button && button.ContextMenu is ContextMenu menu)
            {
                // Setting PlacementTarget is what lets MenuItemMarkAsRead_Click walk from the menu
                // back to this button and its notification.
                menu.PlacementTarget = button;
                menu.IsOpen = true;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }
    private void MenuItemMarkAsRead_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Walks from the menu item to its ContextMenu, then PlacementTarget, then that
            // element's DataContext; any missing link ends the handler silently with nothing
            // marked.
            if (sender is not MenuItem menuItem) return;
            if (menuItem.Parent is not ContextMenu contextMenu) return;
            if (contextMenu.PlacementTarget is not FrameworkElement owner) return;
            if (owner.DataContext is not GPANotificationModel notification) return;

            GPANotificationsService.Instance.MarkAsRead(notification);

            if (DataContext is GPANotificationsViewModel vm)
            {
                // The badge is refreshed only after marking succeeds and only when this control's
                // DataContext is the notifications view model.
                vm.AppModelBase.RefreshValueBadgeNotify();
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }
    private void MenuItemDelete_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is not MenuItem menuItem) return;
            // Unlike Mark as read, this reads the notification from the menu item's own
            // DataContext rather than through PlacementTarget.
            if (menuItem.DataContext is not GPANotificationModel notification) return;
            GPANotificationsService.Instance.Remove(notification);
            GPAHelper.ShowHintSystemtray(GPALanguagesHelper.Instance.Text["DeletedNotifications"], Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            GPAHelper.ShowHintErrorBaseSystemtray();
        }
    }
    private void MenuItemViewDetail_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is not MenuItem menuItem) return;
            if (menuItem.DataContext is not GPANotificationModel notification) return;

            if (DataContext is GPANotificationsViewModel vm)
            {
                // SelectedNotification is set before the command runs, and the notification is
                // also passed as the command parameter.
                vm.SelectedNotification = notification;
                vm.ViewDetailsCommand.Execute(notification);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            GPAHelper.ShowHintErrorBaseSystemtray();
        }
    }
    private async void BtnAccept_Click(object sender, RoutedEventArgs e)
    {
        // The overlay is shown before the try, and the finally block closes it whether the call
        // succeeds, throws, or the row carries no invitation data.
        await GPAHelper.ShowLoadingAsync();
        try
        {
            // This handler only acts when the pressed row's notification carries invitation data;
            // that row becomes SelectedNotification first.
            SelectRow(sender);
            if (DataContext is GPANotificationsViewModel notificationsVM
                && notificationsVM?.SelectedNotification != null
                && notificationsVM.SelectedNotification.Data is GPAWorkflowGetEnterpriseInvitationDataObj invitationData
            )
            {
                GPADialogAuthharedDataModel authharedDataModel = new()
                {
                    SelectedEnterpriseInvitation = new GPAEnterpriseInvitationModel()
                    {
                        InvitedBy = invitationData.InvitedBy,
                        InviteTokenHash = invitationData.InvitationTokenHash
                    }
                };
                // If this call throws, the catch below runs and the notification stays in the
                // list.
                await GPAAPIManagement.Workflow.Instance.ActionInvitation(
                   new GPAWorkflowEnterpriseInvitationDataReq()
                   {
                       InvitationActionType = GPAAPIConstants.WorkflowEndpoints.RequestActionInvitationType.ACCEPT,
                       InvitationToken = authharedDataModel.SelectedEnterpriseInvitation?.InviteTokenHash
                   }, true);

                GPAMainLoginViewModel? mainLoginCache = CacheServiceMainLoginClass?.Get<GPAMainLoginViewModel>("MainLoginClass");
                // A missing cached login view model throws here, is logged by the catch, and skips
                // both the login and the removal.
                ArgumentNullException.ThrowIfNull(mainLoginCache, nameof(mainLoginCache));
                mainLoginCache.LoginCommand.Execute(new GPAAccountInfoModel() { });

                // Removal comes last, so the notification is dropped only after the API call and
                // the login command's Execute return without throwing.
                GPANotificationsService.Instance.Remove(notificationsVM.SelectedNotification);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            GPAHelper.ShowHintErrorBaseSystemtray();
        }
        finally
        {
            await GPAHelper.CloseLoadingAsync();
        }
    }
    private async void BtnDecline_Click(object sender, RoutedEventArgs e)
    {
        await GPAHelper.ShowLoadingAsync();
        try
        {
            SelectRow(sender);
            if (DataContext is GPANotificationsViewModel notificationsVM
                && notificationsVM?.SelectedNotification != null
                && notificationsVM.SelectedNotification.Data is GPAWorkflowGetEnterpriseInvitationDataObj invitationData
            )
            {
                GPADialogAuthharedDataModel authharedDataModel = new()
                {
                    SelectedEnterpriseInvitation = new GPAEnterpriseInvitationModel()
                    {
                        InvitedBy = invitationData.InvitedBy,
                        InviteTokenHash = invitationData.InvitationTokenHash
                    }
                };
                // No API call is made here; the rejection goes out as a messenger message carrying
                // the invitation model, and the notification is removed right after sending.
                WeakReferenceMessenger.Default.Send(new GPAMessageViewModelService(GPAMVVMEnum.MessageType.REJECT_ENTERPIRSE_INVITATION, authharedDataModel));
                GPANotificationsService.Instance.Remove(notificationsVM.SelectedNotification);
                string msgRejected = $"{GPALanguagesHelper.Instance.Text["RejectedAnInvitation"]} {invitationData.EnterpriseName}";
                GPAHelper.ShowHintSystemtray(msgRejected, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Warning);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            GPAHelper.ShowHintErrorBaseSystemtray();
        }
        finally
        {
            await GPAHelper.CloseLoadingAsync();
        }
    }
    /// <summary>
    /// A row's button acts on that row's notification, not on the list's selection.
    /// </summary>
    private void SelectRow(object sender)
    {
        // If the sender is not a FrameworkElement or its DataContext is not a notification,
        // SelectedNotification stays as it was, so the caller acts on whatever was already
        // selected.
        if (DataContext is GPANotificationsViewModel vm && (sender as FrameworkElement)?.DataContext is GPANotificationModel row)
            vm.SelectedNotification = row;
    }
    #endregion
}
