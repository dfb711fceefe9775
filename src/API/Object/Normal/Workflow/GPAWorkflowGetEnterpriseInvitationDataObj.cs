/*
 * Describes one enterprise member or invitation record as exchanged in JSON, plus search and
 * filter fields that never enter the JSON. Ids default to -1 and text fields to null, so an absent
 * key stays distinguishable from a real value. The two read-only converted properties both derive
 * from the single Status string. One reads it as an invitation status and the other as a member
 * status. Each falls back to UNKNOWN when Status is null or empty, or when the parsed constant has
 * no matching case.
 */
using ValleVia.Constants;
using ValleVia.Enums;
using ValleVia.Helpers;
using log4net;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using System;

namespace ValleVia.API.Object.Normal.Workflow
{
    public class GPAWorkflowGetEnterpriseInvitationDataObj
    {
        /// <summary>
        /// A long cannot be null, so -1 is what remains when the JSON omits this key; the other ids
        /// below work the same way.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; } = -1;
        [JsonProperty("invitation_id")]
        public long InvitationId { get; set; } = -1;
        /// <summary>
        /// JsonIgnore keeps SearchText, like the filter properties below, out of both serialization
        /// and deserialization.
        /// </summary>
        [JsonIgnore]
        public string? SearchText { get; set; }
        /// <summary>
        /// Further filters of the member and invitation lists, sent as query parameters when set.
        /// </summary>
        [JsonIgnore]
        public string? FilterProductCode { get; set; }
        [JsonIgnore]
        public string? FilterBudgetId { get; set; }
        [JsonIgnore]
        public string? FilterRegistrationFormDateFrom { get; set; }
        [JsonIgnore]
        public string? FilterRegistrationFormDateTo { get; set; }
        [JsonProperty("role_id")]
        public long RoleId { get; set; } = -1;
        /// <summary>
        /// Dates are held as the raw strings from the JSON and are not parsed here.
        /// </summary>
        [JsonProperty("created_at")]
        public string? CreatedAt { get; set; } = null;
        [JsonProperty("expired_at")]
        public string? ExpiredAt { get; set; } = null;
        [JsonProperty("created_on")]
        public string? CreatedOn { get; set; } = null;
        [JsonProperty("enterprise_id")]
        public long EnterpriseId { get; set; } = -1;
        [JsonProperty("citizen_id")]
        public string? CitizenID { get; set; } = null;
        [JsonProperty("invited_by_user_id")]
        public long InvitedByUserId { get; set; } = -1;
        [JsonProperty("user_id")]
        public long UserId { get; set; } = -1;
        [JsonProperty("user_email")]
        public string? UserEmail { get; set; } = null;
        [JsonProperty("user_name")]
        public string? Username { get; set; } = null;
        [JsonProperty("user_name_alias")]
        public string? UsernameAlias { get; set; } = null;
        [JsonProperty("enterprise_role")]
        public string? EnterpriseRole { get; set; } = null;
        [JsonProperty("invited_by")]
        public string? InvitedBy { get; set; } = null;
        /// <summary>
        /// Nullable so that a missing key stays null rather than reading as false.
        /// </summary>
        [JsonProperty("two_factor_authentication")]
        public bool? TwoFactorAuthentication { get; set; } = null;
        [JsonProperty("status")]
        public string? Status { get; set; } = null;
        [JsonProperty("enterprise_name")]
        public string? EnterpriseName { get; set; } = null;
        [JsonProperty("invitation_token_hash")]
        public string? InvitationTokenHash { get; set; } = null;
        [JsonIgnore]
        public GPASettingsEnum.InvitationsStatus StatusInvitationConverted
        {
            get
            {
                // A null or empty Status skips the parse and goes straight to UNKNOWN.
                if (!string.IsNullOrEmpty(Status))
                {
                    // GPAHelper.ToEnum is handed UNKNOWN and ignoreCase: true. Whatever constant
                    // it returns is mapped one-to-one onto the settings enum, so a returned
                    // PENDING yields InvitationsStatus.PENDING.
                    switch (GPAHelper.ToEnum(Status, GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitationStatus.UNKNOWN, ignoreCase: true))
                    {
                        case GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitationStatus.PENDING:
                            return GPASettingsEnum.InvitationsStatus.PENDING;
                        case GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitationStatus.ACCEPTED:
                            return GPASettingsEnum.InvitationsStatus.ACCEPTED;
                        case GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitationStatus.REJECTED:
                            return GPASettingsEnum.InvitationsStatus.REJECTED;
                        case GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitationStatus.EXPIRED:
                            return GPASettingsEnum.InvitationsStatus.EXPIRED;
                        case GPAAPIConstants.WorkflowEndpoints.EnterpriseInvitationStatus.CANCELLED:
                            return GPASettingsEnum.InvitationsStatus.CANCELLED;
                        // Any constant without its own case, UNKNOWN included, maps to UNKNOWN.
                        default:
                            return GPASettingsEnum.InvitationsStatus.UNKNOWN;
                    }
                }
                else
                {
                    return GPASettingsEnum.InvitationsStatus.UNKNOWN;
                }
            }
        }
        /// <summary>
        /// Reads the same Status against the member constants instead. Only ACTIVE and INACTIVE
        /// have cases; null, empty or any other result gives UNKNOWN.
        /// </summary>
        public GPASettingsEnum.MemberStatus StatusMemberConverted
        {
            get
            {
                if (!string.IsNullOrEmpty(Status))
                {
                    switch (GPAHelper.ToEnum(Status, GPAAPIConstants.WorkflowEndpoints.EnterpriseMemberStatus.UNKNOWN, ignoreCase: true))
                    {
                        case GPAAPIConstants.WorkflowEndpoints.EnterpriseMemberStatus.ACTIVE:
                            return GPASettingsEnum.MemberStatus.ACTIVE;
                        case GPAAPIConstants.WorkflowEndpoints.EnterpriseMemberStatus.INACTIVE:
                            return GPASettingsEnum.MemberStatus.INACTIVE;
                        default:
                            return GPASettingsEnum.MemberStatus.UNKNOWN;
                    }
                }
                else
                {
                    return GPASettingsEnum.MemberStatus.UNKNOWN;
                }
            }
        }
    }
}
