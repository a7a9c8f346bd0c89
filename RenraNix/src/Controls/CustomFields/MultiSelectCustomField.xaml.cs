/*
 * Shows a multi-select custom field as a combo box of checkable items. It is bound to a
 * MultiSelectCustomFieldViewModel that the constructor builds and that backs every
 * ICustomFieldControl member. Content is assembled here from the checked item names. Opening the
 * drop-down asks the view model to move checked items to the top.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garlelio.Shared.Model;
using RenraNix.Controls.Base;
using RenraNix.ViewModels.CustomFields;

namespace RenraNix.Controls.CustomFields;
/// <summary>
/// Interaction logic for MultiSelectCustomField.xaml
/// </summary>
public partial class MultiSelectCustomField : UserControl, ICustomFieldControl
{
    public MultiSelectCustomField(
        CustomField customField,
        CustomFieldRequest timeEntryValue,
        TimeEntry timeEntry)
    {
        InitializeComponent();
        MultiSelectCustomFieldViewModel = new MultiSelectCustomFieldViewModel(customField, timeEntryValue, timeEntry);
        DataContext = MultiSelectCustomFieldViewModel;
        AutomationProperties.SetAutomationId(MultiSelectComboBox, $"MULTI_SELECT_CUSTOM_FIELD_COMBO_BOX_ID_{Id}");
    }

    /// <summary>
    /// Gives empty text when nothing is selected. Otherwise the checked names in title order joined
    /// by "|", so checking "A" and "B" gives "A|B".
    /// </summary>
    string ICustomFieldControl.Content
    {
        get
        {
            // Emptiness is judged by the view model's Title, not by the items, so an empty Title
            // yields empty text even if some items are checked.
            if (String.IsNullOrEmpty(MultiSelectCustomFieldViewModel.Title))
                return string.Empty;

            // Item order follows ComboItems, so reordering on drop-down opening can change the
            // order of names in this text.
            return string.Join("|", MultiSelectCustomFieldViewModel.ComboItems.Where(x => x.IsChecked).Select(x => x.Name));
        }
    }

    public bool FieldVisible => MultiSelectCustomFieldViewModel.FieldVisible == Visibility.Visible;
    public bool FieldEnabled => MultiSelectCustomFieldViewModel.FieldEnabled;
    public string Id => MultiSelectCustomFieldViewModel.Id;
    public bool IsValid => MultiSelectCustomFieldViewModel.IsValid;
    public MultiSelectCustomFieldViewModel MultiSelectCustomFieldViewModel { get; }
    public string Type => CustomFieldType.MULTI_SELECT.ToString();

    private void ItemsComboBox_DropDownOpened(object sender, EventArgs e)
    {
        // The reorder runs on each opening, so the list always starts with whatever is checked at
        // that moment.
        MultiSelectCustomFieldViewModel.PutCheckedItemsOnTopOfTheList();
    }
}
