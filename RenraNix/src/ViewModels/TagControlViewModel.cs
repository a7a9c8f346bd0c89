/*
 * View model for one tag chip in a details view. It shows the tag's name, builds automation ids
 * that include the name, and exposes a delete command that unchecks the tag in the owning
 * IDetailsViewModel and then asks it to redraw its selected tags.
 */
using Garlelio.Shared.Model;
using RenraNix.DispatcherWrapper;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace RenraNix.ViewModels
{
    public partial class TagControlViewModel : ViewModelBase
    {
        private readonly IDetailsViewModel _detailsViewModel;
        private readonly GarlelioTag? _tag;

        [ObservableProperty]
        private string _tagName;

        [ObservableProperty]
        private string _textBlockAutomationId;

        [ObservableProperty]
        private string _deleteButtonAutomationId;

        public TagControlViewModel(GarlelioTag? tag, IDetailsViewModel detailsViewModel)
        {
            _tag = tag;
            _detailsViewModel = detailsViewModel;
            TagName = tag.name;
            // Adding the tag name makes the ids different for each tag shown in the list.
            TextBlockAutomationId = $"DETAILS_TAGS_TAG_CONTROL_NAME_LABEL_{tag.name}";
            DeleteButtonAutomationId = $"DETAILS_TAGS_TAG_CONTROL_DELETE_BUTTON_{tag.name}";
        }

        /// <summary>
        /// The generated DeleteTagCommand is what the tag's delete button binds to.
        /// </summary>
        [RelayCommand]
        private async Task DeleteTagAsync()
        {
            if (_tag == null) return;
            // The tag is unchecked before the re-render so that the redrawn tag list no longer
            // contains it.
            _detailsViewModel.DecheckTag(_tag);
            await _detailsViewModel.RenderSelectedTagsAsync();
        }
    }
}
