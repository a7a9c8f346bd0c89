/*
 * Holds a partial project update in which a null field means leave that field unchanged.
 */
namespace Garlelio.Shared.Model
{
    public class PatchProjectRequest
    {
        public string name      { get; set; }
        public string clientId  { get; set; }
        public string color     { get; set; }
        public bool?  billable  { get; set; }

        /// <summary>
        /// For example, setting only billable to false gives true, because false is not null.
        /// </summary>
        public bool HasAnyChange => name != null || clientId != null || color != null || billable != null;
    }
}
