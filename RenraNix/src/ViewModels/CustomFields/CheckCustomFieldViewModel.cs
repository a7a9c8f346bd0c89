/*
 * Builds the state of a yes/no custom field for one time entry. The starting value comes from the
 * entry's own value if there is one. Otherwise it comes from the default for the entry's project,
 * then the workspace default, and finally false. Shared name, required mark, visibility and edit
 * rules come from the base class, and the result is recorded as InitialContent.
 */
using Garlelio.Shared.Model;
using System;
using System.Linq;

namespace RenraNix.ViewModels.CustomFields;

public class CheckCustomFieldViewModel : CustomFieldViewModelBase
{
    #region Properties

    /// <summary>
    /// Raises only Content's change, because IsValid is the constant true and never needs a
    /// notification.
    /// </summary>
    public bool Content
    {
        get => _content;
        set
        {
            _content = value;
            OnPropertyChanged(nameof(Content));
        }
    }

    public string Id { get; }
    public bool InitialContent { get; private set; }

    public override bool IsValid => true;

    public string Placeholder { get; }
    #endregion

    #region Fields

    private bool _content;
    #endregion

    #region Constructors

    public CheckCustomFieldViewModel(CustomField customField, CustomFieldRequest timeEntryValue, TimeEntry timeEntry)
    {
        Id = customField.id;
        Placeholder = customField.placeholder;

        Initialize(customField, timeEntryValue, timeEntry);
    }
    #endregion

    #region Methods
    private void Initialize(CustomField customField, CustomFieldRequest timeEntryValue, TimeEntry timeEntry)
    {
        if (timeEntryValue is not null)
        {
            // A present entry value decides alone, and a missing inner value gives false.
            // Convert.ToBoolean accepts "true" or "false" in any case and throws FormatException
            // on other text.
            Content = timeEntryValue.value is not null && Convert.ToBoolean(timeEntryValue.value.value);
        }
        else
        {
            bool valueIsSet = false;

            if (customField.projectDefaultValues?.Count > 0 && timeEntry.project is not null)
            {
                // Prefers project.id and falls back to projectId when that is empty. Unlike the
                // base GetContent, the project default's status is not checked here.
                var searchProj = !string.IsNullOrEmpty(timeEntry.project.id) ? timeEntry.project.id : timeEntry.projectId;
                var currentProject = customField.projectDefaultValues.FirstOrDefault(p => p.projectId == searchProj);
                if (currentProject is not null)
                {
                    if (currentProject.value is not null && currentProject.value.value is not null)
                    {
                        valueIsSet = true;
                        Content = Convert.ToBoolean(currentProject.value.value);
                    }
                    else
                    {
                        Content = false;
                        valueIsSet = false;
                    }
                }
            }
            // Reached when no project default matched or its value was null, so the workspace
            // default fills in.
            if (!valueIsSet)
            {
                if (customField.workspaceDefaultValue is not null && customField.workspaceDefaultValue.value is not null)
                {
                    Content = Convert.ToBoolean(customField.workspaceDefaultValue.value);
                }
                else
                {
                    Content = false;
                }                
            }
        }

        SetupFieldsEnabledAndVisibility(customField, timeEntry);

        // Taken after every default and the setup have run, so it matches the value first shown.
        InitialContent = Content;
    }
    #endregion
}
