using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Infrastructure.Models
{
    public class CustomFieldRequestDb : BaseModel
    {
        public string CustomFieldId { get; set; }
        public string Name { get; set; }
        public string SourceType { get; set; }
        public string TimeEntryId { get; set; }
        public string Type { get; set; }
        public bool IsValueRequired { get; set; }
        public string ValueType { get; set; }
        public string ValueValue { get; set; }

        public CustomFieldRequestDb()
        {
        }

        public CustomFieldRequestDb(CustomFieldRequest domainModel)
        {
            if (domainModel == null)
            {
                return;
            }

            id = Shared.Helpers.IdUtil.GenerateId();
            CustomFieldId = domainModel.customFieldId;
            Type = domainModel.type;
            Name = domainModel.name;
            SourceType = domainModel.sourceType;
            TimeEntryId = domainModel.timeEntryId;
            // A null value stores false and two nulls; a value of isRequired true, type "text" and
            // value "x" stores true, "text" and "x".
            IsValueRequired = domainModel.value != null && domainModel.value.isRequired;
            ValueType = domainModel.value?.type;
            ValueValue = domainModel.value?.value;
        }

        public CustomFieldRequest ToDomainModel()
        {
            // value is never null in the result, so a request saved without a value is read back
            // with one holding false and two nulls.
            return new CustomFieldRequest()
            {
                customFieldId = CustomFieldId,
                name = Name,
                sourceType = SourceType,
                timeEntryId = TimeEntryId,
                type = Type,
                value = new CustomFieldValue()
                {
                    value = ValueValue,
                    isRequired = IsValueRequired,
                    type = ValueType
                }
            };
        }
    }
}
