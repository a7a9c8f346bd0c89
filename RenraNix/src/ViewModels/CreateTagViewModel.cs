/*
 * Backs the modal that creates a tag. A name is rejected if it already exists in the local tag
 * list or on the server. A matching unarchived server tag is added to the local lists so it can be
 * picked instead. Otherwise a new tag is returned at once, and the server save and the additions
 * to the handler and details lists happen in a background task.
 */
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.Localization;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace RenraNix.ViewModels
{
    public class CreateTagViewModel : CreateEntityModalViewModelBase<GarlelioTag>
    {
        private IDetailsViewModel _detailsViewModel;
        private ITagsHandler _tagsHandler;

        public CreateTagViewModel(IDetailsViewModel detailsViewModel, ITagsHandler tagsHandler, IUserHandler userHandler,
            IHttpErrorHandler httpErrorHandler, IDispatcherWrapper dispatcherWrapper)
            : base(userHandler, detailsViewModel, httpErrorHandler, dispatcherWrapper)
        {
            _detailsViewModel = detailsViewModel;
            _tagsHandler = tagsHandler;
        }

        protected override string EntityName => LocalizationStrings.Tag;

        #region Methods

        protected override async Task<bool> CanProceedOkButtonClick()
        {
            try
            {
                // Exact, case-sensitive match against the trimmed name.
                if (_tagsHandler.Tags?.FirstOrDefault(x => x.name.Equals(TrimmedName)) != null)
                {
                    EntityAlreadyExists = true;
                    return false;
                }

                if (await CheckIfTagAlreadyExistsOnServerAsync())
                    return false;

                return true;
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e, "Tag exists check failed");
                return false;
            }
        }

        protected override Task<DialogResult<GarlelioTag>> GetOkModalResult()
        {
            try
            {
                // Starts with a local offline id; when online, the background save replaces it
                // with the server's id.
                var tag = new GarlelioTag
                {
                    id = IdUtil.GenerateIdForNewOfflineEntry(),
                    name = Name,
                    workspaceId = ActiveWorkspace?.id
                };

                Task addOrUpdateTagTask = Task.CompletedTask;
                if (_isOffline)
                {
                    tag.SetSaveOperation(Garlelio.Shared.Enums.SaveOperation.INSERT);
                }
                else
                {
                    addOrUpdateTagTask = Task.Run(async () =>
                    {
                        tag.id = await _tagsHandler.AddOrUpdateTagAsync(tag);
                    });
                }

                // Runs synchronously, before the background continuation, so it sees the lists
                // without the new tag.
                _tagsHandler.CheckTagsFromEntry(_detailsViewModel.Tags, _detailsViewModel.Entry);

                // Not awaited: the dialog result returns first. If the save throws, the tag is
                // never added to any list.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await addOrUpdateTagTask;
                        _tagsHandler.Tags?.Add(tag);
                        // The details list gets a separate copy, not the object held in the
                        // handler list.
                        GarlelioTag tagCopy = new GarlelioTag(tag);
                        // The details collection is changed on the UI thread through the
                        // dispatcher.
                        await DispatcherWrapper.InvokeAsync(Application.Current, () =>
                        {
                            DetailsViewModel.Tags?.Add(tagCopy);
                        });
                        DetailsViewModel.CheckTag(tagCopy);
                        await DetailsViewModel.RenderSelectedTagsAsync();
                        // Not awaited; command CanExecute states are re-evaluated once the
                        // application is idle.
                        DispatcherWrapper.InvokeAsync(Application.Current, CommandManager.InvalidateRequerySuggested, DispatcherCallData.ApplicationIdleForceInvokeDispatcherData);
                    }
                    catch (Exception e)
                    {
                        if (e is not HttpWrapperException)
                            GarlelioLogger.AddError(e);
                    }
                });

                return Task.FromResult(new DialogResult<GarlelioTag>(tag, false));
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e);
                return Task.FromResult(new DialogResult<GarlelioTag>(null, false));
            }
        }

        /// <summary>
        /// Unlike projects, a single non-blank character is enough.
        /// </summary>
        protected override bool IsOkButtonEnabled()
        {
            return !string.IsNullOrWhiteSpace(TrimmedName);
        }

        /// <summary>
        /// Puts a tag found on the server into both lists so it can be selected; a null tag is
        /// ignored.
        /// </summary>
        private void AddTagToTheList(GarlelioTag tag)
        {
            if (tag == null)
                return;

            _tagsHandler.Tags.Add(tag);
            DetailsViewModel.Tags.Add(tag);
        }

        private async Task<bool> CheckIfTagAlreadyExistsOnServerAsync()
        {
            if (_isOffline)
            {
                return false;
            }

            string encodedTagName = StringUtil.UrlEncode(TrimmedName);
            if (await UserHandler.GetTagByName(ActiveWorkspace?.id, encodedTagName, CreateDefaultApiConfigData(HttpErrorHandler)) is not GarlelioTag tagFromServer)
                return false;

            // Archived tags still count as duplicates but are not added to the lists.
            if (!tagFromServer.archived)
                AddTagToTheList(tagFromServer);

            EntityAlreadyExists = true;
            return true;
        }
        #endregion
    }
}
