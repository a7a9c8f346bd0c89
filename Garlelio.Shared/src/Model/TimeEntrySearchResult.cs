/*
 * Holds one time entry search match with its project, task, client and tags, plus read-only
 * display strings for combo boxes. The derived properties are skipped by System.Text.Json and
 * XmlSerializer. projectColor falls back to a fixed color when it is unset.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

using Garlelio.Shared.JsonConverters;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    public class TimeEntrySearchResult : BaseModel, IDescriptionAware
    {
        private string _projectColor;

        public Client client { get; set; }

        public string clientId { get; set; }

        public string clientName { get; set; }

        public string description { get; set; }

        [JsonCustom]
        public bool projectBillable { get; set; }

        [JsonCustom]
        public bool billableBasedOnCurrentTaskAndProject { get; set; }

        public string projectColor
        {
            get
            {
                // Null and empty both fall back to the default color below, so readers never get
                // an empty color.
                if (!string.IsNullOrEmpty(_projectColor))
                {
                    return _projectColor;
                }

                return "#838383";
            }

            set
            {
                _projectColor = value;
            }
        }

        public string projectId { get; set; }

        public string projectName { get; set; }

        public List<GarlelioTag> tags { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public bool taskExists => !string.IsNullOrEmpty(taskName);

        public string taskId { get; set; }

        public string taskName { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public string ProjectNameWithTask => (!taskExists ? projectName : projectName + ": " + taskName) ?? string.Empty;

        [JsonIgnore]
        [XmlIgnore]
        public string TaskNameForComboBox => !taskExists ? string.Empty : ":" + taskName;

        [JsonIgnore]
        [XmlIgnore]
        // Inject "|" and client name into combobox text if client exists for time entry
        public string ClientNameForComboBox => string.IsNullOrWhiteSpace(clientName) ? string.Empty : "| " + clientName;

        public override string ToString()
        {
            // Returns the description, which may be null.
            return description;
        }
    }
}
