/*
 * Holds a numeric custom field's value as text, with DoubleValue as a parsed view of it in the
 * app-wide ViewModelBase.NumberFormat. Initialization runs GetContent, then metadata setup, then
 * records InitContent.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using RenraNix.Localization;
using RenraNix.ViewModels.Base;

namespace RenraNix.ViewModels.CustomFields;

public class NumericCustomFieldViewModel : CustomFieldViewModelBase
{
    #region Properties

    /// <summary>
    /// Also raises DoubleValue, because that value is computed from this text rather than stored.
    /// </summary>
    public string Content
    {
        get => _content;
        set
        {
            _content = value;
            OnPropertyChanged(nameof(Content));
            OnPropertyChanged(nameof(IsValid));
            OnPropertyChanged(nameof(DoubleValue));
        }
    }

    /// <summary>
    /// Read on every access, so a change to the shared format affects later parsing and formatting.
    /// </summary>
    public string CurrentNumberFormat => ViewModelBase.NumberFormat;
    public double? DoubleValue
    {
        get => NumberFormatUtil.ToDouble(Content, CurrentNumberFormat);
        set
        {
            // Null clears the text. A number is first turned into a string with double.ToString in
            // the current culture, then reformatted by NumberFormatUtil.
            Content = value != null ? NumberFormatUtil.FormatNumber(value.Value.ToString(), CurrentNumberFormat, 2) : "";
            OnPropertyChanged(nameof(DoubleValue));
        }
    }

    public string Id { get; }
    public string InitContent { get; private set; }

    /// <summary>
    /// A required field is valid only when NumberFormatUtil accepts the text as a decimal number.
    /// Optional fields are always valid, even with text that does not parse.
    /// </summary>
    public override bool IsValid =>
        !NumericCustomField.required ||
        NumberFormatUtil.IsValidDecimalNumber(Content);

    public CustomField NumericCustomField
    {
        get => _numericCustomField;
        set
        {
            _numericCustomField = value;
            OnPropertyChanged(nameof(NumericCustomField));
        }
    }

    public string Placeholder => NumericCustomField.required
                                    ? NumericCustomField.placeholder + " " + LocalizationStrings.Required
                                    : NumericCustomField.placeholder;
    #endregion

    #region Fields
    private string _content;
    private CustomField _numericCustomField;
    #endregion

    #region Constructors

    public NumericCustomFieldViewModel(CustomField numericCustomField, CustomFieldRequest timeEntryValue, TimeEntry timeEntry)
    {
        NumericCustomField = numericCustomField;
        Id = numericCustomField.id;

        Initialize(timeEntryValue, timeEntry);
    }
    #endregion

    #region Methods
    private void Initialize(CustomFieldRequest timeEntryValue, TimeEntry entry)
    {
        Content = GetContent(NumericCustomField, timeEntryValue, entry);
        SetupFieldsEnabledAndVisibility(NumericCustomField, entry);

        InitContent = Content;
    }
    #endregion

}
