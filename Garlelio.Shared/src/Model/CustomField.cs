/*
 * Defines a custom field: its name, type, status, allowed values, placeholder, and required and
 * admin-only flags. It also holds default values at workspace level and per project.
 */
using Garlelio.Shared.Model.Base;
using System;
using System.Collections.Generic;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class CustomField : BaseModel, IDescriptionAware
    {
        public List<string> allowedValues { get; set; }
        public string description { get; set; }
        public string name { get; set; }
        public bool onlyAdminCanEdit { get; set; }
        public string placeholder { get; set; }
        public List<ProjectDefaultValue> projectDefaultValues { get; set; }
        public bool required { get; set; }
        public string status { get; set; }
        public string type { get; set; }
        public CustomFieldValue workspaceDefaultValue { get; set; }
    }
}
