/*
 * Shows a link custom field that switches between a clickable URL text and an editable text box.
 * The constructor builds and binds a LinkCustomFieldViewModel, which also backs every
 * ICustomFieldControl member. Clicking the edit image clears LinkIsPopulated and focuses the text
 * box. Losing keyboard focus hands the event to the view model, and clicking the URL opens it with
 * the system's default handler.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using RenraNix.Controls.Base;
using RenraNix.ViewModels.CustomFields;

namespace RenraNix.Controls.CustomFields;
/// <summary>
/// Interaction logic for LinkCustomField.xaml
/// </summary>
public partial class LinkCustomField : UserControl, ICustomFieldControl
{
    public LinkCustomField(
        CustomField customField,
        CustomFieldRequest timeEntryValue,
        TimeEntry timeEntry)
    {
        InitializeComponent();
        LinkCustomFieldViewModel = new LinkCustomFieldViewModel(customField, timeEntryValue, timeEntry);
        DataContext = LinkCustomFieldViewModel;
        AutomationProperties.SetAutomationId(UrlTextBlock, $"LINK_CUSTOM_FIELD_URL_TEXT_BOX_ID_{Id}");
    }

    string ICustomFieldControl.Content => LinkCustomFieldViewModel.Content;
    public bool FieldVisible => LinkCustomFieldViewModel.FieldVisible == Visibility.Visible;
    public bool FieldEnabled => LinkCustomFieldViewModel.FieldEnabled;
    public string Id => LinkCustomFieldViewModel.Id;
    public bool IsValid => LinkCustomFieldViewModel.IsValid;

    public LinkCustomFieldViewModel LinkCustomFieldViewModel { get; }

    public string Type => CustomFieldType.LINK.ToString();

    private void EditImage_MouseUp(object sender, MouseButtonEventArgs e)
    {

        LinkCustomFieldViewModel.LinkIsPopulated = false;

        // Set focus when edit button is clicked
        UrlTextBox.Focus();

        // Position the cursor at the end of the text (so it doesn't start at the beginning)
        UrlTextBox.CaretIndex = int.MaxValue;

    }

    /// <summary>
    /// WPF event handlers return void, so the view model's task is awaited here, and an exception
    /// from it is not caught in this handler.
    /// </summary>
    private async void UrlTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        await LinkCustomFieldViewModel.UrlTextBoxPreviewLostKeyboardFocusAsync(sender, e);
    }

    private void URL_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (UrlTextBlock == null) return;

        if (!UrlTextBlock.Text.StartsWith("http"))
            UrlTextBlock.Text = "https://" + UrlTextBlock.Text;

        try
        {
            // Only absolute http or https URIs are opened. Anything else returns without action,
            // such as text that starts with "http" but does not parse.
            if (!Uri.TryCreate(UrlTextBlock.Text, UriKind.Absolute, out Uri uri)
                || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return;

            // UseShellExecute lets the system open the URL with its registered handler. An
            // exception from here is logged instead of reaching the UI.
            Process.Start(new ProcessStartInfo(UrlTextBlock.Text) { UseShellExecute = true });
        }
        catch (Exception exception)
        {
            GarlelioLogger.AddError(exception);
        }
    }
}
