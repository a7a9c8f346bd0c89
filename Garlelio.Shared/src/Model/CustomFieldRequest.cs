/*
 * Payload that pairs a custom field and its value with a time entry, tagged with the field's type
 * and source type.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class CustomFieldRequest
    {
        public string customFieldId { get; set; }
        public string name { get; set; }
        public string sourceType { get; set; }
        public string timeEntryId { get; set; }
        public string type { get; set; }
        public CustomFieldValue value { get; set; }
    }
}
