namespace RenraNix.Converters;

/// <summary>
/// Workspace roles, by the names the server gives them.
/// </summary>
public enum RoleType
{
    PROJECT_MANAGER
}
