/*
 * Wraps a check-box custom field of a time entry. The constructor builds a
 * CheckCustomFieldViewModel from the field, its current value and the entry, and binds it as
 * DataContext. Every ICustomFieldControl member then reads through to that view model, with
 * Content and InitialContent given as the string forms of its values.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garlelio.Shared.Model;
using RenraNix.Controls.Base;
using RenraNix.ViewModels.CustomFields;

namespace RenraNix.Controls.CustomFields;
/// <summary>
/// Interaction logic for CheckCustomField.xaml
/// </summary>
public partial class CheckCustomField : UserControl, ICustomFieldControl
{
    public CheckCustomField(
        CustomField customField,
        CustomFieldRequest timeEntryValue,
        TimeEntry timeEntry)
    {
        InitializeComponent();
        CheckCustomFieldViewModel = new CheckCustomFieldViewModel(customField, timeEntryValue, timeEntry);
        DataContext = CheckCustomFieldViewModel;
        // The automation id ends with the field's Id, so each check box on a form gets a distinct
        // id.
        AutomationProperties.SetAutomationId(toggleButton, $"CHECK_CUSTOM_FIELD_TOGGLE_ID_{Id}");
    }

    public CheckCustomFieldViewModel CheckCustomFieldViewModel { get; }

    string ICustomFieldControl.Content => CheckCustomFieldViewModel.Content.ToString();
    public bool FieldVisible => CheckCustomFieldViewModel.FieldVisible == Visibility.Visible;
    public bool FieldEnabled => CheckCustomFieldViewModel.FieldEnabled;
    public string Id => CheckCustomFieldViewModel.Id;
    public string InitialContent => CheckCustomFieldViewModel.InitialContent.ToString();
    public bool IsValid => CheckCustomFieldViewModel.IsValid;
    /// <summary>
    /// The enum member's name, "CHECKBOX", is the type string reported to callers.
    /// </summary>
    public string Type => CustomFieldType.CHECKBOX.ToString();
}
