/*
 * Holds one entry of a workflow account's consumption history as Newtonsoft.Json maps it. Every
 * field is a nullable string that starts as null, so an absent key stays null rather than empty.
 * Balances and quantity arrive as text that callers must parse before using them as numbers. Each
 * code field, such as type, source_system_type or sync_status, has a *_remark partner holding its
 * companion text, and nothing here keeps the two in step.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography.X509Certificates;

namespace ValleVia.API.Object.Normal.Workflow
{
    public class GPAWorkflowConsumeHistoryDataObj
    {
        [JsonProperty("id")]
        public string? Id { get; set; } = null;
        [JsonProperty("created_at")]
        public string? CreatedAt { get; set; } = null;
        [JsonProperty("type")]
        public string? Type { get; set; } = null;
        [JsonProperty("type_remark")]
        public string? TypeRemark { get; set; } = null;
        [JsonProperty("source_system_type")]
        public string? SourceSystemType { get; set; } = null;
        [JsonProperty("source_system_type_remark")]
        public string? SourceSystemTypeRemark { get; set; } = null;
        [JsonProperty("quota_dimension")]
        public string? QuotaDimension { get; set; } = null;
        /// <summary>
        /// Used, remaining and added balance are independent strings; nothing here checks that they
        /// agree with each other.
        /// </summary>
        [JsonProperty("used_balance")]
        public string? UsedBalance { get; set; } = null;
        [JsonProperty("remaining_balance")]
        public string? RemainingBalance { get; set; } = null;
        [JsonProperty("added_balance")]
        public string? AddedBalance { get; set; } = null;
        [JsonProperty("quantity")]
        public string? Quantity { get; set; } = null;
        [JsonProperty("workflow_name")]
        public string? WorkflowName { get; set; } = null;
        [JsonProperty("participant_identifier")]
        public string? ParticipantIdentifier { get; set; } = null;
        [JsonProperty("sync_status")]
        public string? SyncStatus { get; set; } = null;
        [JsonProperty("sync_status_remark")]
        public string? SyncStatusRemark { get; set; } = null;

    }
}
