/*
 * Contract that tracks which entry ids are pomodoro breaks, with adds and removes for one entry,
 * for several ids, or for all of a user's ids in a workspace.
 */
using Garlelio.Shared.Model;

namespace Garlelio.Shared.Handlers.Interfaces
{
   public interface IPomodoroBreakEntriesHandler
   {
      void RemoveAllPomodoroBreakEntriesIds(string userId, string workspaceId);
      void RemovePomodoroBreakEntry(params string[] entryIds);
      void AddPomodoroBreakEntry(PomodoroBreakEntry entry);
      void AddPomodoroBreakEntries(string userId, string workspaceId, params string[] entriesIds);
      bool IsPomodoroBreakEntry(string entryId);
   }
}
