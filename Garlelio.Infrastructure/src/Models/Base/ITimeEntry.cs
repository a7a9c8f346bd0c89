/*
 * Defines the common shape of a time entry: its user, workspace, project and task ids, a required
 * Start with an optional End and a string Duration, and flags for locking, archiving and saving.
 */
using System;
using Garlelio.Shared.Enums;

namespace Garlelio.Infrastructure.Models.Base;

public interface ITimeEntry
{
    string UserId { get; set; }
    string WorkspaceId { get; set; }
    string ProjectId { get; set; }
    string TaskId { get; set; }
    string ApprovalRequestId { get; set; }
    bool Billable { get; set; }
    string Description { get; set; }
    string TrackingItemId { get; set; }
    bool HasMissingRequiredFields { get; set; }
    bool IsLocked { get; set; }
    SaveOperation SaveOperation { get; set; }
    bool IsEntityArchived { get; set; }
    string Duration { get; set; }
    /// <summary>
    /// Nullable, so an entry can exist without an end time.
    /// </summary>
    DateTime? End { get; set; }
    DateTime Start { get; set; }
    string TimeZone { get; set; }
    string Type { get; set; }
}
