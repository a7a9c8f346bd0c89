/*
 * Contract for the local GarlelioContainer and for side stores: error entries, time entries,
 * stop-entry data and offline survey data, most keyed by user and workspace ids. The container is
 * loaded, updated, added or removed through its own methods and is read through DataContainer.
 * Changes to container entries are announced through EntriesFromContainerModified, which carries
 * the affected ids and a ResourceStatus. The bulk add and remove methods can silence that event
 * during batch work.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.Survey;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garlelio.Shared.Handlers.Interfaces
{
   public interface ILocalDataHandler
   {
      event Action<string[], ResourceStatus> EntriesFromContainerModified;
      GarlelioContainer DataContainer { get; }
      void LoadDataContainer();
      void UpdateDataContainer();
      void RemoveDataContainer();
      void AddDataContainer(GarlelioContainer container);

      void AddErrorEntry(TimeEntry entry);
      /// <summary>
      /// Both error-entry remove methods return an int: one takes a single id, the other takes
      /// many.
      /// </summary>
      int RemoveErrorEntry(string id);
      int RemoveErrorEntries(IEnumerable<string> ids);
      void AddErrorEntries(IEnumerable<TimeEntry> entries);
      List<TimeEntry> GetErrorEntries(string userId, string workspaceId);

      void UpsertTimeEntry(UpsertEntryConfig config);
      /// <summary>
      /// Passing false stops the entries-modified event, which helps in bulk work. save also writes
      /// the container to the database.
      /// </summary>
      void RemoveEntries(List<string> entryIds, bool fireEntriesModifiedEvent = true, bool save = false);
      /// <summary>
      /// forceAllDataCountIncreasing has no default, while fireEntriesModifiedEvent defaults to
      /// true, the same as in RemoveEntries.
      /// </summary>
      void AddEntries(List<TimeEntry> entries, bool forceAllDataCountIncreasing, bool fireEntriesModifiedEvent = true);
      TimeEntry GetRunningEntry();
      bool HasRunningEntry();

      /// <summary>
      /// Stop-entry data and survey data are async and scoped by ids, while AddStopEntryData is
      /// synchronous.
      /// </summary>
      Task<StopEntryData> GetStopEntryDataAsync(string userId, string workspaceId);
      Task<int> RemoveStopEntryDataAsync(string userId, string workspaceId);
      void AddStopEntryData(StopEntryData stopEntryData);

      Task<SurveyGetData> GetPendingSurveyDataAsync(string workspaceId);
      Task RemoveSurveyOfflineDataAsync(string workspaceId);
      Task SaveSurveyOfflineDataAsync(SurveyGetData surveyGetData, string workspaceId);
   }
}
