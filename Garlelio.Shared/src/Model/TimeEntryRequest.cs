/*
 * Describes a time entry to create or change, with its times, zone and ids held as strings and its
 * custom fields held as Customfield items. ToString renders a one-line summary of most of these
 * values.
 */
using System.Collections.Generic;
using System.Linq;

using Garlelio.Shared.Enums;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    public class TimeEntryRequest : BaseModel, IDescriptionAware
    {
        public bool billable { get; set; }
        public string continueStrategy { get; set; }

        public List<Customfield> customFields { get; set; }

        public string end { get; set; }
        public string description { get; set; }

        public EntryAction? EntryAction { get; set; }

        public string projectId { get; set; }

        public string start { get; set; }

        public string timeZone { get; set; }

        public List<string> tagIds { get; set; }

        public string taskId { get; set; }

        public string type { get; set; }

        public string userId { get; set; }

        public override string ToString()
        {
            try
            {
                // A null tag list renders as an empty string rather than throwing.
                string commaSeparatedTags = tagIds == null ? string.Empty : string.Join(",", tagIds);
                // Each custom field renders as "(id:x, value: y)", so id "a1" with value 5 gives
                // "(id:a1, value: 5)"; the fields are comma-joined.
                string commaSeparatedCFs = customFields == null ? string.Empty : string.Join(",", customFields.Select(x => string.Format("(id:{0}, value: {1})", x.customFieldId, x.value)));
                return $"TimeEntryRequest - start:{start}, end:{end}, zone: {timeZone}, type:{type}, project_id:{projectId}, description:{description}, tags:{commaSeparatedTags}, CF:{commaSeparatedCFs}";
            }
            catch
            {
                // Any exception while building the summary, such as one from a value's own
                // ToString, yields this fixed text instead.
                return "TimeEntryRequest ToString error";
            }
        }
    }

    /// <summary>
    /// One custom field value together with its source type; value is untyped, so it can hold any
    /// kind of value.
    /// </summary>
    public class Customfield
    {
        public string customFieldId { get; set; }
        public string sourceType { get; set; }
        public object value { get; set; }
    }
}
