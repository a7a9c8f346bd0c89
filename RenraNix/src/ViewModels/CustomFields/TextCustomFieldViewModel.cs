/*
 * Holds a free-text custom field. Initialize loads the starting text through GetContent, applies
 * name, required mark, visibility and edit rights, and records InitContent.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Garlelio.Shared.Model;
using RenraNix.Localization;

namespace RenraNix.ViewModels.CustomFields;

public class TextCustomFieldViewModel : CustomFieldViewModelBase
{
    #region Properties

    /// <summary>
    /// Also raises IsValid, since validity is computed from this text.
    /// </summary>
    public string Content
    {
        get => _content;
        set
        {
            _content = value;
            OnPropertyChanged(nameof(Content));
            OnPropertyChanged(nameof(IsValid));
        }
    }

    public string Id { get; }
    public string InitContent { get; private set; }

    /// <summary>
    /// A required field needs at least one non-whitespace character, so "   " is invalid. Optional
    /// fields are always valid.
    /// </summary>
    public override bool IsValid =>
        !TextCustomField.required ||
        !string.IsNullOrWhiteSpace(Content);

    /// <summary>
    /// The localized Required suffix, with a space before it, is appended only for required fields.
    /// </summary>
    public string Placeholder => TextCustomField.required
                                    ? TextCustomField.placeholder + " " + LocalizationStrings.Required
                                    : TextCustomField.placeholder;

    public CustomField TextCustomField
    {
        get => _textCustomField;
        set
        {
            _textCustomField = value;
            OnPropertyChanged(nameof(TextCustomField));
        }
    }
    #endregion

    #region Fields
    private string _content;
    private CustomField _textCustomField;
    #endregion

    #region Constructors

    public TextCustomFieldViewModel(CustomField textCustomField, CustomFieldRequest timeEntryValue, TimeEntry timeEntry)
    {
        TextCustomField = textCustomField;
        Id = textCustomField.id;

        Initialize(timeEntryValue, timeEntry);
    }
    #endregion

    #region Methods
    private void Initialize(CustomFieldRequest timeEntryValue, TimeEntry entry)
    {
        Content = GetContent(TextCustomField, timeEntryValue, entry);
        SetupFieldsEnabledAndVisibility(TextCustomField, entry);

        // Recorded after setup, holding the text as first loaded.
        InitContent = Content;
    }
    #endregion
}
