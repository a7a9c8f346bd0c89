/*
 * Default project choice: a specific project or the last used one; SpecificProject is 0.
 */
namespace Garlelio.Shared.Enums
{
    public enum DefaultProjectOption
    {
        SpecificProject,
        LastUsedProject
    }
}
