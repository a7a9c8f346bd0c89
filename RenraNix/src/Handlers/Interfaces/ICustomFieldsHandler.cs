/*
 * Declares custom-field handling for time entries. Workspace field definitions are loaded from the
 * server, set up and rendered into a WPF panel for an entry, and checked for required values.
 * Changed values can be turned into CustomFieldsRequest items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.TimeEntryPutRequests;
using RenraNix.Controls.Base;

namespace RenraNix.Handlers.Interfaces
{
    public interface ICustomFieldsHandler
    {
        string CurrentTimeEntryId { get; }
        List<CustomField> WorkspaceCustomFields { get; set; }

        bool AreCurrentCustomFieldControlsValid ();
        List<string> GetRequiredCustomFieldNamesThatAreNotPopulated ();
        /// <summary>
        /// Takes the running entry, the active workspace, and whether the timer is started and the
        /// app is offline, all in one call.
        /// </summary>
        Task LoadWorkspaceCustomFieldsFromServerAndSetupRunningEntryAsync (TimeEntry currentTimeEntry, Workspace activeWorkspace, bool isStarted, bool isOffline);
        Task LoadWorkspaceCustomFieldsFromServerAsync ();
        void PopulateCustomFieldValuesForEntry (TimeEntry timeEntry, IEnumerable<ICustomFieldControl> customFieldControls);
        Task SetupAndRenderCustomFieldsForEntryAsync (TimeEntry entry, Panel cfHostPanel);
        void SetupCustomFieldsForEntry (TimeEntry entry);
        List<CustomFieldsRequest> GetModifiedCustomFields (TimeEntry entry);
        void ResetCustomFieldValuesForNonAdminUser (IDetailsViewModel detailsViewModel);
    }
}
