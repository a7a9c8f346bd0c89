/*
 * Shared base for modal dialogs that either create a new entity or edit an existing one, with the
 * mode fixed in the constructor by whether an entity was passed in. The constructor derives the
 * title, OK button text and name placeholder from the subclass's EntityName and its concrete type.
 * When OK is pressed, GetOkModalResult dispatches to the create or edit hook that subclasses
 * implement, and HasChangesToSave combines the mode with the subclass's AnyChangesMade check.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model.Base;
using RenraNix.Controls.Snackbar;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenraNix.ViewModels.Base
{
    public abstract partial class EntityEditorViewModelBase<T> : ModalViewModelBase<T> where T : BaseModel
    {
        /// <summary>
        /// Null in create mode; IsEdit is derived from it once and not recomputed.
        /// </summary>
        protected readonly T EditEntity;

        [ObservableProperty]
        private bool _entityAlreadyExists;

        [ObservableProperty]
        private string _entityNamePlaceholder;

        [ObservableProperty]
        private string _name;

        [ObservableProperty]
        private bool _isEdit;

        protected abstract string EntityName { get; }

        public EntityEditorViewModelBase(IUserHandler userhandler, IDetailsViewModel detailViewModel,
            ITimeEntryHandler timeEntryHandler,
            IHttpErrorHandler httpErrorHandler, IDispatcherWrapper dispatcherWrapper, T editEntry = default) : base()
        {
            EditEntity = editEntry;

            UserHandler = userhandler;
            DetailsViewModel = detailViewModel;
            HttpErrorHandler = httpErrorHandler;
            DispatcherWrapper = dispatcherWrapper;
            TimeEntryHandler = timeEntryHandler;

            // IsEdit must be set before GetTitle and GetEntityNamePlaceholder run, since both
            // branch on it. EntityName is read here during the base constructor, before the
            // subclass constructor body runs, so it must not depend on state set there.
            IsEdit = editEntry != null;
            Title = StringUtil.FirstLetterToUpper(GetTitle());

            // Edit mode shows plain save text, while create mode formats the create text with
            // EntityName.
            OkButtonText = StringUtil.FirstLetterToUpper(IsEdit ? LocalizationStrings.Save : string.Format(LocalizationStrings.Create, EntityName));
            EntityNamePlaceholder = StringUtil.FirstLetterToUpper(GetEntityNamePlaceholder());
            BottomPartHeight = 50;
            ButtonsAlignment = HorizontalAlignment.Right;
        }

        /// <summary>
        /// For example "  Foo " becomes "Foo", and null or whitespace-only input becomes an empty
        /// string.
        /// </summary>
        public string TrimmedName => !string.IsNullOrWhiteSpace(Name) ? Name.Trim() : string.Empty;

        public bool IsFree2026Plan =>
            ViewModelBase.ActiveWorkspace?.GetSubscriptionType() == Garlelio.Shared.Enums.SubscriptionType.Free_2026;

        protected IDetailsViewModel DetailsViewModel { get; }

        protected IHttpErrorHandler HttpErrorHandler { get; }

        protected IUserHandler UserHandler { get; }

        protected IDispatcherWrapper DispatcherWrapper { get; }

        protected ITimeEntryHandler TimeEntryHandler { get; }

        /// <summary>
        /// Create mode always counts as having changes; edit mode counts only when AnyChangesMade
        /// reports a difference.
        /// </summary>
        protected bool HasChangesToSave => !IsEdit || AnyChangesMade();

        protected override Task<DialogResult<T>> GetOkModalResult()
        {
            return IsEdit ? GetEditOkModalResult() : GetCreateNewOkModalResult();
        }

        protected abstract Task<DialogResult<T>> GetEditOkModalResult();

        protected abstract Task<DialogResult<T>> GetCreateNewOkModalResult();

        protected abstract bool AnyChangesMade();

        protected void ShowEntityUpdatedSnackbarMessage()
        {
            // Posted through the dispatcher because the snackbar is a UI element; it is shown for
            // five seconds.
            DispatcherWrapper.InvokeAsync(Application.Current, () =>
                GarlelioWindow.TimeTrackerWindow.snackbar.ShowSnackbar(
                    new SnackbarData(
                        StringUtil.FirstLetterToUpper(string.Format(LocalizationStrings.EntityUpdated, EntityName)),
                        null, null, null, TimeSpan.FromSeconds(5), false)));
        }

        /// <summary>
        /// Clearing the name to empty or whitespace resets the duplicate-name flag. Non-blank names
        /// leave the flag as it is, so whatever sets it must also clear it.
        /// </summary>
        partial void OnNameChanged(string oldValue, string newValue)
        {
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                return;
            }

            EntityAlreadyExists = false;
        }

        private string GetEntityNamePlaceholder()
        {
            if (IsEdit)
            {
                return string.Format(LocalizationStrings.EntityNewName, EntityName);
            }

#pragma warning disable IDE0010
            // Tag and task editors replace the %1% token with a different fixed value than all
            // other editors before EntityName is formatted in.
            switch (this)
            {
                case EntityEditors.TagEditorViewModel:
                case EntityEditors.TaskEditorViewModel:
                    return string.Format(LocalizationStrings.Name.Replace("%1%", "da"), EntityName);
            }
#pragma warning restore IDE0010

            return string.Format(LocalizationStrings.Name.Replace("%1%", "do"), EntityName);
        }

        private string GetTitle()
        {
            // For a Portuguese culture in create mode, the title uses hard-coded prefixes instead
            // of NewEntity. Tag and task editors get one prefix and every other editor gets the
            // other.
            if (AppCulture.CurrentCulture.TwoLetterISOLanguageName.Equals("pt") && !IsEdit)
            {
                return this switch
                {
                    EntityEditors.TagEditorViewModel or EntityEditors.TaskEditorViewModel => string.Format("Nova {0}", EntityName),
                    _ => string.Format("Novo {0}", EntityName)
                };
            }

            return IsEdit ? string.Format(LocalizationStrings.EditEntity, EntityName) : string.Format(LocalizationStrings.NewEntity, EntityName);
        }
    }
}
