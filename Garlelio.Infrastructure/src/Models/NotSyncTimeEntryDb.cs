using Garlelio.Infrastructure.Models.Base;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using System;
using System.Collections.Generic;

namespace Garlelio.Infrastructure.Models
{
    public class NotSyncTimeEntryDb : BaseModel, ITimeEntry
    {
        public string UserId { get; set; }
        public string WorkspaceId { get; set; }
        public string ProjectId { get; set; }
        public Project Project { get; set; }
        public List<GarlelioTag> Tags { get; set; }
        public List<CustomFieldRequest> CustomFieldRequests { get; set; }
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
        public string TimeZone { get; set; }

        public NotSyncTimeEntryDb()
        {

        }

        public NotSyncTimeEntryDb(TimeEntry domainModel)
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
            // Tags, Project and CustomFieldRequests take the same references as the domain model,
            // so later changes to those objects or lists also show in this record.
            Tags = domainModel.tags;
            Project = domainModel.project;
            CustomFieldRequests = domainModel.customFieldValues;
            IsEntityArchived = domainModel.IsEntityArchived;
            HasMissingRequiredFields = domainModel.HasMissingRequiredFields;
            // Duration and End allow a null timeInterval, but Start and TimeZone read it directly,
            // so timeInterval must be non-null for this constructor to complete.
            Duration = domainModel.timeInterval?.duration;
            End = domainModel.timeInterval?.end;
            Start = domainModel.timeInterval.start;
            TimeZone = domainModel.timeInterval.timeZone;
            SaveOperation = domainModel.SaveOperation;
            IsLocked = domainModel.isLocked;
        }

        /// <summary>
        /// The returned entry gets its own TimeInterval but shares the Project, Tags and
        /// CustomFieldRequests instances held by this record.
        /// </summary>
        public TimeEntry ToDomainModel()
        {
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
                project = Project,
                tags = Tags,
                customFieldValues = CustomFieldRequests,
                type = Type,
                userId = UserId,
                workspaceId = WorkspaceId
            };
        }
    }
}
