/*
 * Describes one member or pending invitation in the member-management settings list. Its identity,
 * contact, status and timestamp fields are exposed as change-notifying properties for binding.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValleVia.Enums;

namespace ValleVia.Models.Settings
{
    public partial class GPASettingManageMemberInfoModel : ObservableObject
    {
        /// <summary>
        /// Zero is the default until an invitation or member identifier is assigned.
        /// </summary>
        [ObservableProperty]
        private long _invitationId = 0;

        [ObservableProperty]
        private long _memberId = 0;

        [ObservableProperty]
        private int _numericalOrder = 1;

        [ObservableProperty]
        private string? _fullName;

        [ObservableProperty]
        private string? _email;

        [ObservableProperty]
        private string? _idCardNum;

        [ObservableProperty]
        private GPASettingsEnum.MemberStatus? _memberStatus;

        [ObservableProperty]
        private GPASettingsEnum.InvitationsStatus? _invitationsStatus;

        [ObservableProperty]
        private string? _createdDateTime;

        [ObservableProperty]
        private string? _sentDateTime;

        /// <summary>
        /// Defaults to true, so the delete-invite action shows unless a caller clears it.
        /// </summary>
        [ObservableProperty]
        public bool _isShowDeleteInvite = true;

    }
}
