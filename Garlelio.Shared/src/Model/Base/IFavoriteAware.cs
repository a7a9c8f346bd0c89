/*
 * Marks a model that can be favorited, along with a flag recording that its favorite state needs
 * updating.
 */
namespace Garlelio.Shared.Model.Base;

public interface IFavoriteAware
{
    #region Fields

    bool favorite { get; set; }
    bool NeedsFavoriteUpdate { get; set; }

    #endregion
}
