/*
 * Shows a numeric custom field for a time entry. The constructor builds a
 * NumericCustomFieldViewModel from the field definition, the entry's stored value and the entry,
 * makes it the DataContext, and tags the number box with an automation id built from the field id.
 * The ICustomFieldControl members read through to that view model. The key handler swallows any
 * keystroke outside a set of numeric and editing keys, and the paste handler keeps pasted content
 * only when it is a string that NumberFormatUtil accepts as a decimal.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using RenraNix.Controls.Base;
using RenraNix.ViewModels.CustomFields;

namespace RenraNix.Controls.CustomFields
{
    /// <summary>
    /// Interaction logic for NumericCustomField.xaml
    /// </summary>
    public partial class NumericCustomField : UserControl, ICustomFieldControl
    {
        public NumericCustomField(CustomField customField, CustomFieldRequest timeEntryValue, TimeEntry timeEntry)
        {
            InitializeComponent();
            NumericCustomFieldViewModel = new NumericCustomFieldViewModel(customField, timeEntryValue, timeEntry);
            DataContext = NumericCustomFieldViewModel;

            // Id is read from the view model, so it must be assigned before this call.
            AutomationProperties.SetAutomationId(numberBox, $"NUMERIC_CUSTOM_NUMBER_BOX_ID_{Id}");
        }

        /// <summary>
        /// Both null and empty content come back as string.Empty, so callers never get null.
        /// </summary>
        string ICustomFieldControl.Content =>
            string.IsNullOrEmpty(NumericCustomFieldViewModel.Content) || NumericCustomFieldViewModel.Content.Length == 0
                ? string.Empty
                : NumericCustomFieldViewModel.Content;

        /// <summary>
        /// Both Hidden and Collapsed map to false.
        /// </summary>
        public bool FieldVisible => NumericCustomFieldViewModel.FieldVisible == Visibility.Visible;
        public bool FieldEnabled => NumericCustomFieldViewModel.FieldEnabled;
        public string Id => NumericCustomFieldViewModel.Id;
        public bool IsValid => NumericCustomFieldViewModel.IsValid;
        public NumericCustomFieldViewModel NumericCustomFieldViewModel { get; }

        public string Type => "NUMBER";

        /// <summary>
        /// Blocks every key outside digits, number-pad digits, minus, comma, period and editing
        /// keys such as Backspace, Delete, arrows and Tab while this handler is attached.
        /// </summary>
        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Subtract and Decimal are number-pad keys, and the Oem keys are their main-keyboard
            // counterparts, so both a comma and a period can be typed as a separator.
            var isAllowedKey = (e.Key >= System.Windows.Input.Key.D0 && e.Key <= System.Windows.Input.Key.D9) ||
                               (e.Key >= System.Windows.Input.Key.NumPad0 && e.Key <= System.Windows.Input.Key.NumPad9) ||
                               e.Key == System.Windows.Input.Key.Subtract || e.Key == System.Windows.Input.Key.Decimal ||
                               e.Key == System.Windows.Input.Key.OemComma || e.Key == System.Windows.Input.Key.OemMinus ||
                               e.Key == System.Windows.Input.Key.OemPeriod ||
                               e.Key == System.Windows.Input.Key.Back || e.Key == System.Windows.Input.Key.Delete ||
                               e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right ||
                               e.Key == System.Windows.Input.Key.Up || e.Key == System.Windows.Input.Key.Down ||
                               e.Key == System.Windows.Input.Key.Home || e.Key == System.Windows.Input.Key.End ||
                               e.Key == System.Windows.Input.Key.Tab;

            if (!isAllowedKey)
            {
                // Marking the event handled stops the key from reaching the text box.
                e.Handled = true;
            }
        }

        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e == null || e.DataObject == null)
            {
                return;
            }

            // If reading the clipboard data throws, the empty catch lets the paste go ahead
            // unchanged.
            try
            {
                // Content with no string form is always rejected.
                if (e.DataObject.GetDataPresent(typeof(string)))
                {
                    var isValidDecimal = NumberFormatUtil.IsValidDecimalNumber((string)e.DataObject.GetData(typeof(string)));
                    if (!isValidDecimal)
                    {
                        // An invalid string cancels the whole paste rather than trimming it.
                        e.CancelCommand();
                    }
                }
                else
                {
                    e.CancelCommand();
                }
            }
            catch
            {
            }
        }
    }
}
