/*
 * Pairs a custom field id with a value of any type.
 */
namespace Garlelio.Shared.Model.TimeEntryPutRequests
{
    public class CustomFieldsRequest
    {
        public string customFieldId { get; set; }
        public object value { get; set; }
    }
}
