/*
 * Stores one user's local account option, a flag for automatic time zone.
 */
using Garlelio.Shared.Model.Base;

// ReSharper disable once CheckNamespace

namespace Garlelio.Shared.Model.Setting;

public class LocalAccountSettings : BaseModel
{
    public string UserId { get; set; }
    public bool AutoTimeZone { get; set; }
}
