/*
 * Backs the dialog that creates a tag in the active workspace or renames an existing one. When OK
 * is pressed, CanProceedOkButtonClick rejects a trimmed name that is already in the cached tag
 * list. When online, it also asks the server for a tag with that name. The create and edit result
 * methods return a dialog result straight away. The server save and the follow-up list and UI
 * updates then run on a background task, so the result is available before the save completes.
 * Offline, a new tag is flagged for insertion instead of being sent.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace RenraNix.ViewModels.EntityEditors
{
    public class TagEditorViewModel: EntityEditorViewModelBase<GarlelioTag>
    {
        /// <summary>
        /// Cached tag list: the local duplicate check reads it, and new or found tags are added to
        /// it.
        /// </summary>
        private readonly ITagsHandler _tagsHandler;

        protected override string EntityName => LocalizationStrings.Tag;

        public TagEditorViewModel(IDetailsViewModel detailsViewModel,
                                  ITagsHandler tagsHandler,
                                  IUserHandler userHandler,
                                  IHttpErrorHandler httpErrorHandler,
                                  IDispatcherWrapper dispatcherWrapper,
                                  ITimeEntryHandler timeEntryHandler,
                                  GarlelioTag editedTag = null) : base(userHandler, detailsViewModel, timeEntryHandler, httpErrorHandler, dispatcherWrapper, editedTag)
        {
            _tagsHandler = tagsHandler;

            // Seeds the editable name with the tag's current name, so AnyChangesMade reports no
            // change until the user edits it.
            if (IsEdit)
            {
                Name = editedTag.name;
            }
        }

        protected override async Task<bool> CanProceedOkButtonClick()
        {
            try
            {
                // Exact, case-sensitive comparison with the trimmed name. A null cached list skips
                // the local check and leaves only the server lookup.
                if (_tagsHandler.Tags?.FirstOrDefault(x => x.name.Equals(TrimmedName)) is not null)
                {
                    EntityAlreadyExists = true;
                    return false;
                }

                // OK proceeds only if the server also has no tag with this name.
                return !await CheckIfTagAlreadyExistsOnServerAsync();
            }
            catch (Exception ex)
            {
                // Any failure blocks OK rather than risking a duplicate.
                GarlelioLogger.AddError(ex, "Tag exists check failed");
                return false;
            }
        }
        protected override bool IsOkButtonEnabled()
        {
            // A name made only of spaces keeps OK disabled even though it counts as a change.
            return HasChangesToSave && !string.IsNullOrWhiteSpace(TrimmedName);
        }
        protected override bool AnyChangesMade()
        {
            // In create mode EditEntity is null, so the trimmed name is compared against null.
            return StringUtil.AreEqual(EditEntity?.name, TrimmedName) is false;
        }

        private void AddTagToTheList(GarlelioTag tag)
        {
            // Duplicates are judged by name in both lists, so a server tag already cached under
            // the same name is not added twice.
            if (tag is null)
                return;

            _tagsHandler.Tags?.AddIfNotExists(tag, (tg1, tg2) => tg1?.name == tg2?.name);
            DetailsViewModel.Tags?.AddIfNotExists(tag, (tg1, tg2) => tg1?.name == tg2?.name);
        }
        private async Task<bool> CheckIfTagAlreadyExistsOnServerAsync()
        {
            // Offline there is no server lookup, so only the local check can flag a duplicate.
            if (_isOffline)
            {
                return false;
            }

            // The name is URL-encoded before being passed to the lookup request.
            var escapedString = StringUtil.UrlEncode(TrimmedName);
            var tag = await UserHandler.GetTagByName(ActiveWorkspace.id, escapedString, ViewModelBase.CreateDefaultApiConfigData(HttpErrorHandler));
            if (tag is null)
                return false;

            // An archived tag still blocks creation, but it is not added to the selectable lists.
            if (!tag.archived)
            {
                AddTagToTheList(tag);
            }

            EntityAlreadyExists = true;
            return true;
        }
        protected override Task<DialogResult<GarlelioTag>> GetEditOkModalResult()
        {
            try
            {
                // The rename is applied to the edited tag in place, so the save, the later updates
                // and the returned result all see the new name.
                EditEntity.name = TrimmedName;
                var addOrUpdateTagTask = Task.CompletedTask;
                // Offline the save task stays already completed, so the follow-up updates run
                // straight away without a server call.
                if (!_isOffline)
                {
                    addOrUpdateTagTask = Task.Run(async () => await _tagsHandler.AddOrUpdateTagAsync(EditEntity));
                }
                // These updates run only after the save succeeds. If the save throws, none of them
                // run and the catch closes the editor instead.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await addOrUpdateTagTask;
                        TimeEntryHandler.TagUpdated(EditEntity);
                        _tagsHandler.TagUpdated(EditEntity);
                        await DetailsViewModel.LoadTagsAsync();
                        ShowEntityUpdatedSnackbarMessage();
                        GarlelioLogger.AddInfo($"Tag successfully updated! New tag name {TrimmedName}");
                    }
                    catch (Exception ex)
                    {
                        // HttpWrapperException is not logged here, but other exceptions are.
                        // Either way the tag editor window is closed.
                        if (ex is Garlelio.Shared.Exceptions.HttpWrapperException is false)
                        {
                            GarlelioLogger.AddError(ex);
                        }

                        await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.TAG_EDITOR);
                    }
                });
                // Returned before the background save and updates finish.
                return Task.FromResult(new DialogResult<GarlelioTag>(EditEntity, false));
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
                // A failure before the background task starts yields a result with no entity.
                return Task.FromResult(new DialogResult<GarlelioTag>(null, false));
            }
        }
        protected override Task<DialogResult<GarlelioTag>> GetCreateNewOkModalResult()
        {
            try
            {
                // The generated id stands until the online save replaces it with the id the tag
                // handler returns.
                var tag = new GarlelioTag
                {
                    id = IdUtil.GenerateIdForNewOfflineEntry(),
                    name = TrimmedName,
                    workspaceId = ActiveWorkspace.id
                };

                var addOrUpdateTagTask = Task.CompletedTask;
                if (_isOffline)
                {
                    // Offline the tag is flagged with an INSERT save operation instead of being
                    // sent to the server.
                    tag.SetSaveOperation(SaveOperation.INSERT);
                }
                else
                {
                    addOrUpdateTagTask = Task.Run(async () =>
                    {
                        return tag.id = await _tagsHandler.AddOrUpdateTagAsync(tag);
                    });
                }

                _tagsHandler.CheckTagsFromEntry(DetailsViewModel.Tags, DetailsViewModel.Entry);

                _ = Task.Run(async () =>
                {
                    try
                    {
                        await addOrUpdateTagTask;
                        _tagsHandler.Tags?.Add(tag);
                        // The details list gets a separate instance built from the tag, not the
                        // object placed in the handler's cache.
                        var tagCopy = new GarlelioTag(tag);

                        // The background task runs off the UI thread, so the details tag
                        // collection is changed through the dispatcher.
                        DispatcherWrapper.Invoke(System.Windows.Application.Current, () => DetailsViewModel.Tags?.Add(tagCopy));

                        DetailsViewModel.CheckTag(tagCopy);
                        await DetailsViewModel.RenderSelectedTagsAsync();
                        GarlelioLogger.AddInfo($"Tag with name {TrimmedName} successfully added!");
                        // Requeued at application idle so that commands re-evaluate whether they
                        // can execute now that the tag exists.
                        DispatcherWrapper.InvokeAsync(System.Windows.Application.Current, CommandManager.InvalidateRequerySuggested, DispatcherCallData.ApplicationIdleForceInvokeDispatcherData);
                    }
                    catch (Exception ex)
                    {
                        if (ex is Garlelio.Shared.Exceptions.HttpWrapperException is false)
                        {
                            GarlelioLogger.AddError(ex);
                        }

                        await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.TAG_EDITOR);
                    }
                });
                return Task.FromResult(new DialogResult<GarlelioTag>(tag, false));
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
                return Task.FromResult(new DialogResult<GarlelioTag>(null, false));
            }
        }
    }
}
