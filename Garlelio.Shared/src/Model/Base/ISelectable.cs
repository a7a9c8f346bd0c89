/*
 * Selection contract. Its id matches IBaseModel's, so one property satisfies both.
 */
namespace Garlelio.Shared.Model.Base;

public interface ISelectable
{
    #region Fields

    string id { get; set; }
    bool? CheckedState { get; set; }

    #endregion
}
