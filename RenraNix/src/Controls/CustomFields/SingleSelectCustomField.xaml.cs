/*
 * Shows a single-select custom field for a time entry. The constructor builds a
 * SingleSelectCustomFieldViewModel from the field definition, the stored value and the entry,
 * binds it as the DataContext, and tags the combo box with an automation id containing the field
 * id. Every ICustomFieldControl member reads through to the view model, and Type is the fixed
 * string "SINGLE_SELECT".
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;
using RenraNix.ViewModels.CustomFields;

namespace RenraNix.Controls.CustomFields
{
    /// <summary>
    /// Interaction logic for SingleSelectCustomField.xaml
    /// </summary>
    public partial class SingleSelectCustomField : UserControl, Base.ICustomFieldControl
    {
        public SingleSelectCustomField(CustomField customField, CustomFieldRequest timeEntryValue, TimeEntry timeEntry)
        {
            InitializeComponent();
            SingleSelectCustomFieldViewModel = new SingleSelectCustomFieldViewModel(customField, timeEntryValue, timeEntry);
            DataContext = SingleSelectCustomFieldViewModel;

            // Id comes from the view model, so the view model must exist before this line.
            AutomationProperties.SetAutomationId(SingleSelectComboBox, $"SINGLE_SELECT_CUSTOM_FIELD_COMBO_BOX_ID_{Id}");
        }

        string Base.ICustomFieldControl.Content => SingleSelectCustomFieldViewModel.Content;
        /// <summary>
        /// Hidden and Collapsed both count as not visible.
        /// </summary>
        public bool FieldVisible => SingleSelectCustomFieldViewModel.FieldVisible == Visibility.Visible;
        public bool FieldEnabled => SingleSelectCustomFieldViewModel.FieldEnabled;
        public string Id => SingleSelectCustomFieldViewModel.Id;
        public bool IsValid => SingleSelectCustomFieldViewModel.IsValid;
        public SingleSelectCustomFieldViewModel SingleSelectCustomFieldViewModel { get; }
        public string Type => "SINGLE_SELECT";
    }
}
