/*
 * Repository contract for the current container. It also keeps a separate set of error time
 * entries that can be filtered by user and workspace.
 */
using System.Collections.Generic;
using Garlelio.Shared.Model;

namespace Garlelio.Shared.Repositories.EFRepositories;

public interface IGarlelioContainerRepositoryEF
{
    #region Methods

    void Add(GarlelioContainer container);
    void Update(GarlelioContainer container);
    void Remove(GarlelioContainer container);
    GarlelioContainer GetCurrentContainer();
    void AddErrorEntries(IEnumerable<TimeEntry> errorEntries);
    /// <summary>
    /// Both removal calls return an int, while adding error entries returns nothing.
    /// </summary>
    int RemoveErrorEntry(string id);
    int RemoveErrorEntries(IEnumerable<string> id);
    /// <summary>
    /// Both ids are needed. Entries are filtered by user and workspace together.
    /// </summary>
    List<TimeEntry> GetErrorEntries(string userId, string workspaceId);

    #endregion
}
