using Garlelio.Infrastructure.Models.Base;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using System;

namespace Garlelio.Infrastructure.Models
{
    public class TimeEntryDb : BaseModel, ITimeEntry
    {
        public string ContainerId { get; set; }
        public string UserId { get; set; }
        public string WorkspaceId { get; set; }
        public string ProjectId { get; set; }
        public string TaskId { get; set; }
        public string ApprovalRequestId { get; set; }
        public bool Billable { get; set; }
        public string Description { get; set; }
        public string TrackingItemId { get; set; }
        public bool HasMissingRequiredFields { get; set; }
        public bool IsLocked { get; set; }
        public SaveOperation SaveOperation { get; set; }
        public bool IsEntityArchived { get; set; }
        public string Duration { get; set; }
        public DateTime? End { get; set; }
        public DateTime Start { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// These two counts hold sizes only; the tag and custom field items themselves are not part
        /// of this row.
        /// </summary>
        public int TagsCount { get; set; }
        public int CustomFieldRequestsCount { get; set; }
        public string TimeZone { get; set; }

        public TimeEntryDb()
        {
        }

        public TimeEntryDb(TimeEntry domainModel)
        {
            if (domainModel == null)
            {
                return;
            }

            id = domainModel.id;
            UserId = domainModel.userId;
            WorkspaceId = domainModel.workspaceId;
            ProjectId = domainModel.projectId;
            // Only the task's id is kept; a null task gives a null TaskId.
            TaskId = domainModel.task?.id;
            ApprovalRequestId = domainModel.approvalRequestId;
            Description = domainModel.description;
            Billable = domainModel.billable;
            TrackingItemId = domainModel.TrackingItemId;
            Type = domainModel.type;
            IsEntityArchived = domainModel.IsEntityArchived;
            HasMissingRequiredFields = domainModel.HasMissingRequiredFields;
            // Duration and End allow a null timeInterval, but Start and TimeZone read it directly,
            // so timeInterval must be non-null here.
            Duration = domainModel.timeInterval?.duration;
            End = domainModel.timeInterval?.end;
            Start = domainModel.timeInterval.start;
            TimeZone = domainModel.timeInterval.timeZone;
            SaveOperation = domainModel.SaveOperation;
            IsLocked = domainModel.isLocked;
            // A null list counts as 0; a list of three tags gives TagsCount 3.
            TagsCount = domainModel.tags != null ? domainModel.tags.Count : 0;
            CustomFieldRequestsCount = domainModel.customFieldValues != null ? domainModel.customFieldValues.Count : 0;
        }

        public TimeEntry ToDomainModel()
        {
            // TaskId, ContainerId and both counts are not read here, so the rebuilt entry has no
            // task, project, tags or customFieldValues set.
            return new TimeEntry()
            {
                id = id,
                approvalRequestId = ApprovalRequestId,
                IsEntityArchived = IsEntityArchived,
                billable = Billable,
                description = Description,
                HasMissingRequiredFields = HasMissingRequiredFields,
                isLocked = IsLocked,
                projectId = ProjectId,
                SaveOperation = SaveOperation,
                timeInterval = new TimeInterval()
                {
                    start = Start,
                    duration = Duration,
                    timeZone = TimeZone,
                    end = End
                },
                TrackingItemId = TrackingItemId,
                type = Type,
                userId = UserId,
                workspaceId = WorkspaceId,
            };
        }
    }
}
