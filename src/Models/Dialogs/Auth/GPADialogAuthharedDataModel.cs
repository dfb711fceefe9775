/*
 * Holds the state that the authentication dialogs share: personal and enterprise account lists,
 * the chosen account, the role-switch mode and pending enterprise invitations. Generated
 * observable properties notify bindings when a value is replaced. Partial change hooks also follow
 * edits inside the invitation collection, so its count-based badge text and multiple-invitation
 * flag stay current. They also keep a check mark on the selected invitation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ValleVia.Enums;
using ValleVia.Models.Auth;
using ValleVia.Helpers;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ValleVia.Models.Dialogs.Auth
{
    public partial class GPADialogAuthharedDataModel : ObservableObject
    {
        private readonly log4net.ILog Logger = log4net.LogManager.GetLogger(
            GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPADialogAuthharedDataModel)));

        [ObservableProperty]
        private GPAAuthEnum.AccountSwitchRoleType? _switchRoleType = GPAAuthEnum.AccountSwitchRoleType.SWITCH_ACCOUNT;

        [ObservableProperty]
        private ObservableCollection<GPAAccountInfoModel>? _personalAccounts;

        [ObservableProperty]
        private ObservableCollection<GPAAccountInfoModel>? _enterpriseAccounts;

        [ObservableProperty]
        private GPAAccountInfoModel? _selectedAccount;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsMultipleInvitation))]
        [NotifyPropertyChangedFor(nameof(EnterpriseInvitationSize))]
        private ObservableCollection<GPAEnterpriseInvitationModel>? _enterpriseInvitations;

        [ObservableProperty]
        private GPAEnterpriseInvitationModel? _selectedEnterpriseInvitation;

        [ObservableProperty]
        private bool _isReloadWhenAcceptInvite = false;

        private string _currentEnterpriseInvitationSize = "0";

        /// <summary>
        /// The lifted comparison yields false, not null, when the collection is null; it is true
        /// only with two or more items.
        /// </summary>
        public bool? IsMultipleInvitation => EnterpriseInvitations?.Count > 1;

        public string EnterpriseInvitationSize
        {
            get
            {
                int count = EnterpriseInvitations?.Count ?? 0;
                // Caps the badge text, so 3 items give "3", 12 give "9+" and a null collection
                // gives "0".
                return count > 9 ? "9+" : count.ToString();
            }
        }

        /// <summary>
        /// Moves the CollectionChanged handler from the old collection to the new one, so adds and
        /// removes also refresh the derived properties.
        /// </summary>
        partial void OnEnterpriseInvitationsChanged(
            ObservableCollection<GPAEnterpriseInvitationModel>? oldValue,
            ObservableCollection<GPAEnterpriseInvitationModel>? newValue)
        {
            if (oldValue != null)
                oldValue.CollectionChanged -= EnterpriseInvitations_CollectionChanged;

            if (newValue != null)
                newValue.CollectionChanged += EnterpriseInvitations_CollectionChanged;

            UpdateEnterpriseInvitationProperties();
        }

        partial void OnSelectedEnterpriseInvitationChanged(
            GPAEnterpriseInvitationModel? oldValue,
            GPAEnterpriseInvitationModel? newValue)
        {
            // Clears the flag on the previous invitation before setting it on the new one, so the
            // check mark follows the selection.
            if (oldValue != null)
                oldValue.IsShowCheckMarkSelectedInvitation = false;

            if (newValue != null)
            {
                newValue.IsShowCheckMarkSelectedInvitation = true;
            }
        }

        private void EnterpriseInvitations_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateEnterpriseInvitationProperties();
        }

        private void UpdateEnterpriseInvitationProperties()
        {
            string newValue = EnterpriseInvitationSize;

            // Compares with the last raised text, so going from 10 to 11 items stays "9+" and
            // raises no notification.
            if (_currentEnterpriseInvitationSize != newValue)
            {
                _currentEnterpriseInvitationSize = newValue;
                OnPropertyChanged(nameof(EnterpriseInvitationSize));
            }

            // Raised on every change because this flag is not cached.
            OnPropertyChanged(nameof(IsMultipleInvitation));
        }
    }
}
