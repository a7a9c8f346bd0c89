/*
 * Offline-capable model that extends IBaseModel with the pending SaveOperation.
 */
using Garlelio.Shared.Enums;

namespace Garlelio.Shared.Model.Base;

public interface IOfflineModel : IBaseModel
{
    #region Fields

    SaveOperation SaveOperation { get; set; }

    #endregion
}
