using Garlelio.Shared.Model;
using RenraNix.Handlers.Interfaces;
using RenraNix.View;
using RenraNix.ViewData;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace RenraNix.ViewModels.Interfaces
{
    /// <summary>
    /// View model for the details window, which takes input data and returns output data.
    /// </summary>
    public interface IDetailsViewModel : IViewModelBase, IDateAware, ITimeTrackerViewModelAware, IResultProducerViewModel<DetailsViewInputData, DetailsViewOutputData>
    {
        TimeEntry Entry { get; }
        ObservableCollection<GarlelioTag> Tags { get; set; }
        ObservableCollection<GarlelioTask> Tasks { get; set; }

        void CheckTag (GarlelioTag tag);

        void DecheckTag (GarlelioTag tag);
        Project GetSelectedProject ();
        GarlelioTask GetSelectedTask ();

        Task OnTagsDropDownOpenedAsync ();
        Task OnTasksDropDownClosedAsync ();
        void RefreshProjectsListCollectionView ();
        Task RefreshTasksListAsync ();
        void RefreshPlaceholders ();

        Task LoadTagsAsync ();
        Task RefreshStartEndDurationPickersAsync (DetailsView detailsView = null);
        Task RefreshTimeEntrySearchAsync (string descriptionInput);
        Task RenderSelectedTagsAsync ();
        void CheckEntityCreationPermissions ();
        Task<bool> SaveFavoriteProjectsAsync ();
        /// <summary>
        /// By default the selection change handler is not called.
        /// </summary>
        Task SetSelectedProjectAsync (Project project, bool callProjectSelectionChanged = false);
        Task SetSelectedTaskAsync(GarlelioTask task, bool callTaskSelectionChanged = false);
    }
}
