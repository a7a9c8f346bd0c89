/*
 * Models a single-choice custom field whose options are the field's allowed values plus a "None"
 * entry. Content and Display both turn null, empty or "None" into an empty string, so picking
 * "None" clears the choice and makes a required field invalid. Initialization runs GetContent and
 * the base setup, then records InitContent.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Garlelio.Shared.Model;
using RenraNix.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenraNix.ViewModels.CustomFields;

public class SingleSelectCustomFieldViewModel : CustomFieldViewModelBase
{
    #region Properties
    public List<string> AllowedValues
    {
        get => _allowedValues;
        set => SetProperty(ref _allowedValues, value);
    }

    public string Content
    {
        get => _content;
        set
        {
            if (string.IsNullOrEmpty(value) || value.Equals("None"))
            {
                value = string.Empty;
            }
            _content = value;
            OnPropertyChanged(nameof(Content));
            OnPropertyChanged(nameof(IsValid));
            // Keeps Display in step with every Content change, and Display applies the same
            // normalization.
            Display = _content;
        }
    }

    public string Display
    {
        get => _display;
        set
        {
            if (string.IsNullOrEmpty(value) || value.Equals("None"))
            {
                value = string.Empty;
            }
            _display = value;
            OnPropertyChanged(nameof(Display));
        }
    }

    public string Id { get; }
    public string InitContent { get; private set; }

    public override bool IsValid =>
        !SingleSelectCustomField.required ||
        !string.IsNullOrEmpty(Content);

    public string Placeholder =>    SingleSelectCustomField.required
                                    ? SingleSelectCustomField.placeholder + " " + LocalizationStrings.Required
                                    : SingleSelectCustomField.placeholder;

    public CustomField SingleSelectCustomField
    {
        get => _singleSelectCustomField;
        set => SetProperty(ref _singleSelectCustomField, value);
    }
    #endregion

    #region Fields

    private List<string> _allowedValues;
    private string _content;
    private string _display;
    private CustomField _singleSelectCustomField;
    #endregion

    #region Constructors

    public SingleSelectCustomFieldViewModel(CustomField singleSelectCustomField, CustomFieldRequest timeEntryValue, TimeEntry timeEntry)
    {
        SingleSelectCustomField = singleSelectCustomField;
        Id = singleSelectCustomField.id;

        // Uses the CustomField's own list rather than a copy, so adding "None" below changes that
        // list too. The Contains check keeps a second construction from adding it twice.
        _allowedValues = singleSelectCustomField.allowedValues;

        if (!_allowedValues.Contains("None"))
        {
            _allowedValues.Add("None");
        }

        Initialize(timeEntryValue, timeEntry);
    }
    #endregion

    #region Methods
    private void Initialize(CustomFieldRequest timeEntryValue, TimeEntry timeEntry)
    {
        Content = GetContent(SingleSelectCustomField, timeEntryValue, timeEntry);

        SetupFieldsEnabledAndVisibility(SingleSelectCustomField, timeEntry);

        Display = Content;
        // Recorded after normalization, so a stored "None" is recorded as empty.
        InitContent = Content;
    }
    #endregion
}
