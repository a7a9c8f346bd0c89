/*
 * Shared base for the custom-field view models, giving each field type a bindable name, required
 * mark, enabled flag and visibility. GetContent finds a field's starting text by precedence: the
 * time entry value, then a VISIBLE project default, then the workspace default, then empty.
 * SetupFieldsEnabledAndVisibility applies the field's metadata and the current user's rights.
 * Subclasses each define IsValid.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Garlelio.Shared.Model;
using RenraNix.ViewModels.Base;
using System.Linq;
using System.Windows;

namespace RenraNix.ViewModels.CustomFields;

public abstract class CustomFieldViewModelBase : ObservableObject
{
    #region Properties
    public string CustomFieldName
    {
        get => _customFieldName;
        set => SetProperty(ref _customFieldName, value);
    }

    public bool FieldEnabled
    {
        get => _fieldEnabled;
        set => SetProperty(ref _fieldEnabled, value);
    }

    public Visibility FieldVisible
    {
        get => _fieldVisible;
        set => SetProperty(ref _fieldVisible, value);
    }

    public string RequiredFieldSign
    {
        get => _requiredFieldSign;
        set => SetProperty(ref _requiredFieldSign, value);
    }

    public abstract bool IsValid { get; }
    #endregion

    #region Fields
    private string _customFieldName;
    /// <summary>
    /// Fields start enabled and, since Visibility's default member is Visible, shown. Setup only
    /// ever disables or collapses them.
    /// </summary>
    private bool _fieldEnabled = true;
    private Visibility _fieldVisible;
    private string _requiredFieldSign;
    #endregion

    #region Methods
    internal static string GetContent(CustomField customField, CustomFieldRequest timeEntryValue, TimeEntry timeEntry)
    {
        if (timeEntryValue is not null)
        {
            // An existing entry value wins even when its inner value is null, which yields an
            // empty string. Its text is returned as it is, so it may itself be null.
            return timeEntryValue.value == null
                    ? string.Empty
                    : timeEntryValue.value.value;
        }

        var contentValue = string.Empty;
        var projectHasDefaultValueInChache = false;

        if (customField.projectDefaultValues?.Count > 0 && timeEntry.project is not null)
        {
            // Prefers project.id and falls back to projectId when that is empty. The lookup only
            // runs when the project object is present.
            var projectId = !string.IsNullOrEmpty(timeEntry.project.id) ? timeEntry.project.id : timeEntry.projectId;
            var currentProject = customField.projectDefaultValues?.FirstOrDefault(p => p.projectId == projectId);
            if (currentProject is not null)
            {
                // Only a VISIBLE project default counts. With any other status or no match, the
                // workspace default below is used instead. Example: status INVISIBLE and a
                // workspace default "x" return "x".
                if (currentProject.status == "VISIBLE")
                {
                    projectHasDefaultValueInChache = true;
                    contentValue = currentProject.value?.value ?? string.Empty;
                }
            }
        }

        if (!projectHasDefaultValueInChache && customField.workspaceDefaultValue is not null)
        {
            contentValue = customField.workspaceDefaultValue.value ?? string.Empty;
        }

        return contentValue;
    }

    protected void SetupFieldsEnabledAndVisibility(CustomField customField, TimeEntry timeEntry)
    {
        if (customField is null) return;

        ProjectDefaultValue projectDefaultValue = null;
        // Unlike GetContent, this match uses projectId alone.
        if (customField.projectDefaultValues != null && timeEntry != null && !string.IsNullOrEmpty(timeEntry.projectId))
        {
            projectDefaultValue = customField.projectDefaultValues.FirstOrDefault(x => x != null && x.projectId == timeEntry.projectId);
        }

        CustomFieldName = customField.name;
        RequiredFieldSign = customField.required
            ? "*"
            : string.Empty;

        // A matching project entry overrides the field's own status. The project's INVISIBLE hides
        // the field, and any other project status leaves it visible even when the field itself is
        // INVISIBLE.
        if (projectDefaultValue != null)
        {
            if (projectDefaultValue.status == "INVISIBLE")
            {
                FieldVisible = Visibility.Collapsed;
            }
        }
        else
        {
            if (customField.status == "INVISIBLE")
            {
                FieldVisible = Visibility.Collapsed;
            }
        }

        // Reads the signed-in user from the static ViewModelBase.CurrentUser, so that user must be
        // set before any field is built.
        if (!ViewModelBase.CurrentUser.isAdmin && customField.onlyAdminCanEdit)
            FieldEnabled = false;
    }
    #endregion
}
