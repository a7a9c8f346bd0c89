/*
 * Holds a project's default custom field value along with its status.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class ProjectDefaultValue
    {
        public string projectId { get; set; }
        public string status { get; set; }
        public CustomFieldValue value { get; set; }
    }
}
