/*
 * Converts a ProjectDefaultValue to a flat record and back, storing its nested value as three
 * Value columns. A null input returns early and leaves the id unset; otherwise a fresh id is
 * generated, and that id is not part of the rebuilt domain model.
 */
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Infrastructure.Models
{
    public class CustomFieldProjectDefaultValueDb : BaseModel
    {
        public string ProjectId { get; set; }
        public string Status { get; set; }
        public string CustomFieldId { get; set; }
        public bool ValueIsRequired { get; set; }
        public string ValueType { get; set; }
        public string ValueValue { get; set; }

        public CustomFieldProjectDefaultValueDb()
        {
        }

        public CustomFieldProjectDefaultValueDb(ProjectDefaultValue domainModel)
        {
            if (domainModel == null)
            {
                return;
            }

            // CustomFieldId is not set here, because no member of the domain model is read for it.
            id = Shared.Helpers.IdUtil.GenerateId();
            ProjectId = domainModel.projectId;
            Status = domainModel.status;
            ValueIsRequired = domainModel.value != null && domainModel.value.isRequired;
            ValueType = domainModel.value?.type;
            ValueValue = domainModel.value?.value;
        }

        public ProjectDefaultValue ToDomainModel()
        {
            // value is always rebuilt as a non-null CustomFieldValue, so a source with a null
            // value comes back as false, null and null.
            return new ProjectDefaultValue()
            {
                projectId = ProjectId,
                status = Status,
                value = new CustomFieldValue()
                {
                    isRequired = ValueIsRequired,
                    value = ValueValue,
                    type = ValueType
                }
            };
        }
    }
}
