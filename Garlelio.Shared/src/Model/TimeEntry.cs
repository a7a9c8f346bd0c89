/*
 * Models one time entry that raises change notifications for its billable and description values,
 * can be cloned, and reads its creation time from its id. New instances start with empty tag and
 * custom-field lists and a zero-length interval at the current UTC time. The copy constructor
 * gives the clone its own lists and interval, and shares the project object. CreatedDate falls
 * back to the interval start when the entry is new or its id cannot be parsed, and equality
 * compares ids only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.JsonConverters;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model.Base;

using MongoDB.Bson;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class TimeEntry : BaseModel, INotifyPropertyChanged, IOfflineModel, IDescriptionAware
    {
        private bool _billable;

        private string _description;

        /// <summary>
        /// Marked NonSerialized so binary serialization skips the handlers attached to the event.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public TimeEntry()
        {
            tags = new List<GarlelioTag>();
            customFieldValues = new List<CustomFieldRequest>();
            // Start and end share one timestamp, so a freshly built entry has zero duration until
            // its end is changed.
            var currentTime = DateTimeUtil.GetDateIgnoreSeconds(DateTimeUtil.CurrentUtcTime);
            timeInterval = new TimeInterval { start = currentTime, end = currentTime };
        }

        /// <summary>
        /// Data clone method
        /// </summary>
        public TimeEntry(TimeEntry timeEntryCloned)
        {
            // This constructor does not chain to the default one, so tags, customFieldValues and
            // timeInterval stay null when the source's are null; a null source throws on this
            // first read.
            billable = timeEntryCloned.billable;
            description = timeEntryCloned.description;
            isLocked = timeEntryCloned.isLocked;
            id = timeEntryCloned.id;
            projectId = timeEntryCloned.projectId;
            project = timeEntryCloned.project;
            HasMissingRequiredFields = timeEntryCloned.HasMissingRequiredFields;
            userId = timeEntryCloned.userId;
            type = timeEntryCloned.type;
            workspaceId = timeEntryCloned.workspaceId;
            approvalRequestId = timeEntryCloned.approvalRequestId;
            EntryAction = timeEntryCloned.EntryAction;
            SaveOperation = timeEntryCloned.SaveOperation;
            TrackingItemId = timeEntryCloned.TrackingItemId;

            if (timeEntryCloned.tags != null)
            {
                // ToList gives the clone its own list, so adding or removing tags on one entry
                // does not change the other's list.
                tags = timeEntryCloned.tags.ToList();
            }

            task = timeEntryCloned.task;

            if (timeEntryCloned.timeInterval != null)
            {
                // The interval is rebuilt through TimeInterval's copy constructor, so moving the
                // clone's start or end leaves the source's alone.
                timeInterval = new TimeInterval(timeEntryCloned.timeInterval);
            }

            if (timeEntryCloned.customFieldValues != null)
            {
                customFieldValues = timeEntryCloned.customFieldValues.ToList();
            }
        }

        public string approvalRequestId { get; set; }

        [JsonCustom]
        public bool billable
        {
            get => _billable;
            set
            {
                // Returning early on an unchanged value keeps PropertyChanged from firing for
                // no-op sets.
                if (value == _billable)
                {
                    return;
                }

                _billable = value;
                OnPropertyChanged(nameof(billable));
            }
        }

        public DateTime CreatedDate
        {
            get
            {
                // IsNew picks the path: a new entry reports its interval start, or the current UTC
                // time when it has no interval.
                if (this.IsNew())
                {
                    return timeInterval?.start ?? DateTime.UtcNow;
                }

                try
                {
                    // Parsing the id as a MongoDB ObjectId yields its embedded creation time in
                    // whole seconds since the Unix epoch; a string that is not a valid ObjectId
                    // throws and lands in the catch below.
                    var timestamp = new BsonObjectId(new ObjectId(id)).Value.Timestamp;
                    var resultTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                    // Example: a timestamp of 3600 adds exactly one hour to the epoch start.
                    resultTime = resultTime.AddSeconds(timestamp);
                    return resultTime;
                }
                catch (Exception e)
                {
                    // The failure is logged with the offending id, and the getter then falls back
                    // exactly as it does for a new entry.
                    GarlelioLogger.AddError(e, "Created date getter failed for id:" + id);
                    return timeInterval?.start ?? DateTime.UtcNow;
                }
            }
        }

        public List<CustomFieldRequest> customFieldValues { get; set; }

        public string description
        {
            get => _description;
            set
            {
                if (value == _description)
                {
                    return;
                }

                _description = value;
                // Empty strings are stored as null, so readers need only a null check for a
                // missing description.
                if (string.IsNullOrEmpty(_description))
                {
                    _description = null;
                }

                OnPropertyChanged(nameof(description));
            }
        }

        public string TrackingItemId { get; set; }

        public bool HasMissingRequiredFields { get; set; }

        [JsonCustom]
        public bool isLocked { get; set; }

        /// <summary>
        /// NotMapped excludes the project object from mapping by frameworks that honor
        /// DataAnnotations schema attributes.
        /// </summary>
        [NotMapped]
        public Project project { get; set; }

        public string projectId { get; set; }
        public SaveOperation SaveOperation { get; set; }
        public EntryAction EntryAction { get; set; }

        public List<GarlelioTag> tags { get; set; }

        public bool IsEntityArchived { get; set; }

        public GarlelioTask task { get; set; }

        public TimeInterval timeInterval { get; set; }

        public string type { get; set; }

        public string userId { get; set; }

        public string workspaceId { get; set; }

        /// <summary>
        /// Two entries are equal when their ids match, whatever their other values are; two entries
        /// whose ids are both null also compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is TimeEntry timeEntry))
            {
                return false;
            }

            return id == timeEntry.id;
        }

        public override string ToString()
        {
            return this.GetDetailsText();
        }

        /// <summary>
        /// CallerMemberName fills in the calling member's name when none is passed; the setters
        /// here pass nameof explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
