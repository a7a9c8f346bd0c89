/*
 * Contract through which the details window's view and controls reach its view model. It gives
 * read-only state for labels, visibility and required-field rules, the editable Description and
 * Tasks, and operations for tag checking, project and task selection, favorites and description
 * search. It extends the result-producer interface with DetailsViewInputData as input and
 * DetailsViewOutputData as output.
 */
using RenraNix.Controls.ComboBoxes;
using Garlelio.Shared.Model;
using System.Threading.Tasks;
using RenraNix.ViewModels.Base;
using RenraNix.ViewData;
using System.Collections.ObjectModel;
using System.Windows;

namespace RenraNix.ViewModels.Interfaces
{
    public partial interface IDetailsViewModel : IResultProducerViewModel<DetailsViewInputData, DetailsViewOutputData>
    {
        #region Properties

        string CreateProjectCustomLabel { get; }

        string CreateTaskCustomLabel { get; }

        bool DeleteDiscardButtonVisible { get; }

        string DeleteDiscardButtonText { get; }

        /// <summary>
        /// The implementation trims what is written and may return the input's default description
        /// instead of the entry's.
        /// </summary>
        string Description { get; set; }

        string DescriptionWatermark { get; }

        bool EndTimeControlEnabled { get; }

        bool EntryHasEndTime { get; }

        bool FromAutoTracker { get; }

        bool HadRequiredFields { get; }

        bool IsBreakEntry { get; }

        bool IsCreateProjectEnabled { get; }

        bool IsCreateTagsEnabled { get; }

        bool IsCreateTasksEnabled { get; }

        bool IsEntryReadonly { get; }

        bool IsProjectRequired { get; }

        bool IsSelectedProjectNull { get; }

        bool IsSelectedTaskNull { get; }

        bool IsTagRequired { get; }

        bool IsTaskRequired { get; }

        bool IsTasksComboBoxVisible { get; }

        bool IsTimeOffEntry { get; }

        bool NoTagsAreSelected { get; }

        string ProjectWatermark { get; }

        /// <summary>
        /// Assigning a new collection makes the implementation refresh the task list.
        /// </summary>
        ObservableCollection<GarlelioTask> Tasks { get; set; }

        string TagWatermark { get; }

        string TaskWatermark { get; }

        #endregion

        #region Methods

        Task<bool> SaveFavoriteTasksAsync();

        void RefreshProjectsListCollectionView();

        void RefreshProjectsListCollectionViewGroups();

        void CheckTag(GarlelioTag tag);

        void DecheckTag(GarlelioTag tag);

        Project GetSelectedProject();

        GarlelioTask GetSelectedTask();

        Task OnTagsDropDownOpenedAsync();

        Task OnTasksDropDownClosedAsync();

        Task RefreshTasksListAsync();

        Task RefreshTimeEntrySearchAsync(string descriptionInput);

        Task RenderSelectedTagsAsync();

        /// <summary>
        /// Pass true to run the full project change handling; false only sets the selection.
        /// </summary>
        Task SetSelectedProjectAsync(Project project, bool callProjectSelectionChanged = false);

        Task SetSelectedTaskAsync(GarlelioTask task, bool callTaskSelectionChanged = false);


        #endregion
    }
}
