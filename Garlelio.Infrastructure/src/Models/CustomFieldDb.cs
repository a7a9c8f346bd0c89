using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using System.Collections.Generic;

namespace Garlelio.Infrastructure.Models
{
    public class CustomFieldDb : BaseModel
    {
        public List<string> AllowedValues { get; set; }
        public string ContainerId { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public bool OnlyAdminCanEdit { get; set; }
        public string Placeholder { get; set; }
        public bool Required { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public bool WorkspaceDefaultValueIsRequired { get; set; }
        public string WorkspaceDefaultValueType { get; set; }
        public string WorkspaceDefaultValueValue { get; set; }

        public CustomFieldDb()
        {
        }

        public CustomFieldDb(CustomField customField)
        {
            // customField itself is read without a null check; only its nested default value may
            // be null.
            id = customField.id;
            AllowedValues = customField.allowedValues;
            Description = customField.description;
            Name = customField.name;
            Placeholder = customField.placeholder;
            OnlyAdminCanEdit = customField.onlyAdminCanEdit;
            Required = customField.required;
            Status = customField.status;
            Type = customField.type;
            // A null default value stores false, null and null, so these three columns cannot tell
            // it apart from a default value whose members are false and null.
            WorkspaceDefaultValueIsRequired = customField.workspaceDefaultValue != null && customField.workspaceDefaultValue.isRequired;
            WorkspaceDefaultValueType = customField.workspaceDefaultValue?.type;
            WorkspaceDefaultValueValue = customField.workspaceDefaultValue?.value;
        }

        public CustomField ToDomainModel()
        {
            // workspaceDefaultValue is always a new object here, so a field stored with a null
            // default comes back with isRequired false and type and value null instead of null.
            return new CustomField()
            {
                id = id,
                allowedValues = AllowedValues,
                onlyAdminCanEdit = OnlyAdminCanEdit,
                description = Description,
                name = Name,
                placeholder = Placeholder,
                required = Required,
                status = Status,
                type = Type,
                workspaceDefaultValue = new CustomFieldValue()
                {
                    isRequired = WorkspaceDefaultValueIsRequired,
                    type = WorkspaceDefaultValueType,
                    value = WorkspaceDefaultValueValue
                },
            };
        }
    }
}
