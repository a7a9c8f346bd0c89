/*
 * Shared base for modals that create a named entity. Its constructor fills the title, the OK
 * button text and the name placeholder from the abstract EntityName. It keeps the handlers and
 * details view model that derived classes use to check for duplicates and save.
 * EntityAlreadyExists is raised by derived classes when a duplicate is found, and it is cleared
 * here once the name is emptied.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Model.Base;
using RenraNix.DispatcherWrapper;
using RenraNix.Helpers;
using RenraNix.ViewModels.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using RenraNix.Localization;
using System.Windows;

namespace RenraNix.ViewModels.Base;

public abstract partial class CreateEntityModalViewModelBase<T> : ModalViewModelBase<T> where T : BaseModel
{
    [ObservableProperty]
    private string _name;
    [ObservableProperty]
    private bool _entityAlreadyExists;
    [ObservableProperty]
    private string _entityNamePlaceholder;

    /// <summary>
    /// Read during base construction, so an override runs before the derived constructor body and
    /// must not depend on state that body sets.
    /// </summary>
    protected abstract string EntityName { get; }

    public CreateEntityModalViewModelBase(IUserHandler userhandler, IDetailsViewModel detailViewModel, 
        IHttpErrorHandler httpErrorHandler, IDispatcherWrapper dispatcherWrapper)
    {
        UserHandler = userhandler;
        DetailsViewModel = detailViewModel;
        HttpErrorHandler = httpErrorHandler;
        DispatcherWrapper = dispatcherWrapper;

        // The title, button text and placeholder are computed once here, so a later change to
        // EntityName is not reflected.
        Title = GetTitle().FirstLetterToUpper();
        OkButtonText = string.Format(LocalizationStrings.Create, EntityName).FirstLetterToUpper();
        EntityNamePlaceholder = GetEntityNamePlaceholder().FirstLetterToUpper();
        BottomPartHeight = 50d;
        ButtonsAlignment = HorizontalAlignment.Right;
    }

    /// <summary>
    /// Example: "  Bug fix  " gives "Bug fix"; null, empty or all-whitespace names give "" rather
    /// than null.
    /// </summary>
    public string TrimmedName => !string.IsNullOrWhiteSpace(Name) ? Name.Trim() : string.Empty;
    /// <summary>
    /// False when there is no active workspace, because the null-conditional comparison yields
    /// false.
    /// </summary>
    public bool IsFree2026Plan => ActiveWorkspace?.GetSubscriptionType() == SubscriptionType.Free_2026;
    protected IDetailsViewModel DetailsViewModel { get; }
    protected IHttpErrorHandler HttpErrorHandler { get; }
    protected IUserHandler UserHandler { get; }
    protected IDispatcherWrapper DispatcherWrapper { get; }

    /// <summary>
    /// Only a blank name resets the duplicate flag; typing a non-blank name leaves any earlier
    /// EntityAlreadyExists value in place until the next check.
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
        // Tag and task modals put "da" into the %1% slot of the Name template, and all other
        // entities put "do".
        return this is (CreateTagViewModel or CreateTaskViewModel) 
            ? string.Format(LocalizationStrings.Name.Replace("%1%", "da"), EntityName) 
            : string.Format(LocalizationStrings.Name.Replace("%1%", "do"), EntityName);
    }

    private string GetTitle()
    {
        // Portuguese builds the title by hand with "Nova" for tag and task and "Novo" otherwise;
        // other cultures use the NewEntity format.
        if (AppCulture.CurrentCulture.TwoLetterISOLanguageName.Equals("pt"))
        {
            return this is CreateTagViewModel or CreateTaskViewModel ? $"Nova {EntityName}" : $"Novo {EntityName}";
        }

        return string.Format(LocalizationStrings.NewEntity, EntityName);
    }
}
