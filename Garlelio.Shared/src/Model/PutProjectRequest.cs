/*
 * Holds a full project update. Billable is not nullable, so it always carries a value and defaults
 * to false.
 */
namespace Garlelio.Shared.Model
{
    public class PutProjectRequest
    {
        public string name     { get; set; }
        public string clientId { get; set; }
        public string color    { get; set; }
        public bool   billable { get; set; }
    }
}
