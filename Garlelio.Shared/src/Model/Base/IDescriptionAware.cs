/*
 * Marks a model that carries a settable description text.
 */
namespace Garlelio.Shared.Model.Base;

public interface IDescriptionAware
{
    #region Fields

    string description { get; set; }

    #endregion
}
