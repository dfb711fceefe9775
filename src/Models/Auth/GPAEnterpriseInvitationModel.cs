/*
 * Observable invitation entry that extends account info with an id, the inviter, a token hash and
 * flags for selection and for an accept or reject in progress.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ValleVia.Models.Auth
{
    public partial class GPAEnterpriseInvitationModel : GPAAccountInfoModel
    {
        /// <summary>
        /// Holds -1 until a real id is assigned.
        /// </summary>
        [ObservableProperty]
        private long _id = -1;
        [ObservableProperty]
        private string? _invitedBy;
        [ObservableProperty]
        private bool _isShowCheckMarkSelectedInvitation;
        [ObservableProperty]
        private string? _inviteTokenHash;
        [ObservableProperty]
        private bool _isRejecting = false;
        [ObservableProperty]
        private bool _isAccepting = false;
    }
}
