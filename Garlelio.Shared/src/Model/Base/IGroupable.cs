/*
 * Grouping contract. GroupName is settable, while SortGroupName is read-only and derived.
 */
namespace Garlelio.Shared.Model.Base;

public interface IGroupable
{
    #region Fields

    string GroupName { get; set; }
    string SortGroupName { get; }

    #endregion
}
