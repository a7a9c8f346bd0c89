/*
 * Identifier and display name of a workspace.
 */
namespace Garlelio.Shared.Model
{
    public class CakeWorkspace
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
