/*
 * Shows a free-text custom field for a time entry. The constructor builds a
 * TextCustomFieldViewModel from the field definition, the stored value and the entry, binds it as
 * the DataContext, and tags the text box with an automation id containing the field id. Every
 * ICustomFieldControl member reads through to the view model, and Type is the fixed string "TXT".
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using RenraNix.ViewModels.CustomFields;

namespace RenraNix.Controls.CustomFields
{
    /// <summary>
    /// Interaction logic for TextCustomField.xaml
    /// </summary>
    public partial class TextCustomField : UserControl, Base.ICustomFieldControl
    {
        public TextCustomField(CustomField customField, CustomFieldRequest timeEntryValue, TimeEntry timeEntry)
        {
            InitializeComponent();
            TextCustomFieldViewModel = new TextCustomFieldViewModel(customField, timeEntryValue, timeEntry);
            DataContext = TextCustomFieldViewModel;

            // Id is read from the view model assigned just above.
            AutomationProperties.SetAutomationId(textBox, $"TEXT_CUSTOM_FIELD_TEXT_BOX_ID_{Id}");
        }

        /// <summary>
        /// Unlike the numeric field, the content is returned as the view model holds it, null
        /// included.
        /// </summary>
        string Base.ICustomFieldControl.Content => TextCustomFieldViewModel.Content;
        public bool FieldVisible => TextCustomFieldViewModel.FieldVisible == Visibility.Visible;
        public bool FieldEnabled => TextCustomFieldViewModel.FieldEnabled;
        public string Id => TextCustomFieldViewModel.Id;
        public bool IsValid => TextCustomFieldViewModel.IsValid;
        public TextCustomFieldViewModel TextCustomFieldViewModel { get; }
        public string Type => "TXT";
    }
}
