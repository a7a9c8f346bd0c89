/*
 * Minimal model contract: a settable string identifier.
 */
namespace Garlelio.Shared.Model.Base;

public interface IBaseModel
{
    #region Fields

    string id { set; get; }

    #endregion
}
