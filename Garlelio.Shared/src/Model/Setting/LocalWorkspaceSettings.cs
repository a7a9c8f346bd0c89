/*
 * Holds per-workspace defaults and last-used references as plain data, identified by WorkspaceId.
 * DefaultProjectOption is nullable, so an unset choice stays distinct from any enum value.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model.Base;

// ReSharper disable once CheckNamespace

namespace Garlelio.Shared.Model.Setting;

public class LocalWorkspaceSettings : BaseModel
{
    public string WorkspaceId { get; set; }

    public string DefaultProject { get; set; }

    public string DefaultTask { get; set; }

    public DefaultProjectOption? DefaultProjectOption { get; set; }

    public bool IsDefaultProjectEnabled { get; set; }

    public string LastUsedEntry { get; set; }

    public string LastUsedProject { get; set; }
}
