/*
 * Groups time entries under shared display values. Items holds the entries, and the other
 * properties hold their common project, task, tags and total Span. The list properties start empty
 * rather than null.
 */
using System;
using System.Collections.Generic;

using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;

namespace Garlelio.Shared.Model
{
    public class TimeEntryContainer
    {
        private readonly WorkspaceSettings _workspaceSettings;

        public TimeEntryContainer(WorkspaceSettings workspaceSettings)
        {
            _workspaceSettings = workspaceSettings;
            Items = new List<TimeEntry>();
            Tags = new List<GarlelioTag>();
            CustomFields = new List<CustomFieldRequest>();
        }

        public string ApprovalRequest { get; set; }

        public bool Billable { get; set; }

        public string Client { get; set; }
        /// <summary>
        /// Yields "- " plus the client name only when a project is set, it has a client, and its
        /// client name is non-empty; otherwise it yields an empty string.
        /// </summary>
        public string ClientForBinding => Project != null && !string.IsNullOrEmpty(Project?.clientName) && Project.HasClient ? "- " + Project?.clientName : string.Empty;

        public string Description { get; set; }

        /// <summary>
        /// Reads the settings passed to the constructor, so a null WorkspaceSettings there makes
        /// this getter throw.
        /// </summary>
        public string DisplaySpan => DateTimeUtil.FormatTimeSpan(Span, _workspaceSettings.GetDurationFormat(), _workspaceSettings.numberFormat);

        public List<TimeEntry> Items { get; set; }

        public Project Project { get; set; }

        /// <summary>
        /// Example: project "Alpha" with task "Review" gives "Alpha: Review"; with no task it gives
        /// the project name, or an empty string when there is no project.
        /// </summary>
        public string ProjectNameWithTask => !string.IsNullOrEmpty(Task) ? Project?.name + ": " + Task : Project?.name ?? string.Empty;

        public TimeSpan Span { get; set; }

        public List<GarlelioTag> Tags { get; set; }

        public List<CustomFieldRequest> CustomFields { get; set; }

        public string Task { get; set; }

        public string Type { get; set; }
    }
}
