/*
 * Covers the entry and tag part of the details view model, which produces DetailsViewOutputData
 * from DetailsViewInputData. It has placeholder and picker refreshes, a check of entity-creation
 * permissions and saving favorite projects.
 */
using Garlelio.Shared.Model;
using RenraNix.Handlers.Interfaces;
using RenraNix.View;
using RenraNix.ViewData;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace RenraNix.ViewModels.Interfaces
{
    public partial interface IDetailsViewModel : IViewModelBase, IDateAware, ITimeTrackerViewModelAware, IResultProducerViewModel<DetailsViewInputData, DetailsViewOutputData>
    {
        TimeEntry Entry { get; }
        ObservableCollection<GarlelioTag> Tags { get; set; }

        void RefreshPlaceholders ();

        Task LoadTagsAsync ();
        /// <summary>
        /// The details view argument defaults to null.
        /// </summary>
        Task RefreshStartEndDurationPickersAsync (DetailsView detailsView = null);
        void CheckEntityCreationPermissions ();
        Task<bool> SaveFavoriteProjectsAsync ();
    }
}
