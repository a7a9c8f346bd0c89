/*
 * Holds the editable link custom field of a time entry. Initialize loads the starting text through
 * the base GetContent, applies metadata, marks the link populated when text exists and records
 * that text. When the text box loses focus, the typed text is turned into an https URL and checked
 * with UrlUtil. A valid URL is written back and marked populated; otherwise an error modal is
 * shown and the box is cleared.
 */
using Garlelio.Shared.Model;
using RenraNix.Helpers;
using RenraNix.Localization;
using Garlelio.Shared.Helpers;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace RenraNix.ViewModels.CustomFields;

public class LinkCustomFieldViewModel : CustomFieldViewModelBase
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
    public string InitializeContent { get; private set; }

    public override bool IsValid =>
        !LinkCustomField.required ||
        !string.IsNullOrWhiteSpace(Content);

    public CustomField LinkCustomField
    {
        get => _linkCustomField;
        set
        {
            _linkCustomField = value;
            OnPropertyChanged(nameof(LinkCustomField));
        }
    }

    /// <summary>
    /// Raising FieldVisible and LinkVisibility as well lets bindings that combine them with this
    /// flag update.
    /// </summary>
    public bool LinkIsPopulated
    {
        get => linkIsPopulated;
        set
        {
            linkIsPopulated = value;
            OnPropertyChanged(nameof(LinkIsPopulated));
            OnPropertyChanged(nameof(FieldVisible));
            OnPropertyChanged(nameof(LinkVisibility));
        }
    }

    public bool LinkVisibility =>
        FieldVisible == Visibility.Visible &&
        !LinkIsPopulated;

    public string Placeholder => LinkCustomField.required
                                    ? LinkCustomField.placeholder + " " + LocalizationStrings.Required
                                    : LinkCustomField.placeholder;
    #endregion

    #region Fields
    private string _content;
    private CustomField _linkCustomField;
    private bool linkIsPopulated;
    #endregion

    #region Constructors

    public LinkCustomFieldViewModel(CustomField linkCustomField, CustomFieldRequest timeEntryValue, TimeEntry timeEntry)
    {
        LinkCustomField = linkCustomField;
        Id = linkCustomField.id;

        Initialize(timeEntryValue, timeEntry);
    }
    #endregion

    #region Methods
    private void Initialize(CustomFieldRequest timeEntryValue, TimeEntry timeEntry)
    {
        Content = GetContent(LinkCustomField, timeEntryValue, timeEntry);
        SetupFieldsEnabledAndVisibility(LinkCustomField, timeEntry);

        // Uses IsNullOrEmpty, so whitespace-only text counts as populated even though IsValid
        // treats it as empty.
        LinkIsPopulated = !string.IsNullOrEmpty(Content);
        InitializeContent = Content;
    }
    #endregion

    #region Commands

    public async Task UrlTextBoxPreviewLostKeyboardFocusAsync(object sender, KeyboardFocusChangedEventArgs e)
    {
        // A loss of focus while the pointer is over the element named ClearButtonTextBlock leaves
        // the text and state untouched.
        if (Mouse.DirectlyOver is FrameworkElement { Name: "ClearButtonTextBlock" })
            return;

        if (sender is not TextBox { Text: var url } textBox || string.IsNullOrWhiteSpace(url))
            return;

        url = url.StartsWith("http") ? url : string.Format("https://" + url);

        if (!UrlUtil.IsValidLink(url))
        {
            await GarlelioWindow.OpenNewInfoModalSafeAsync(
                GarlelioWindow.DetailsWindow,
                new BaseModalData(LocalizationStrings.Error, LocalizationStrings.LinkFormatNotValid, LocalizationStrings.Ok, "Garlelio",
                    showCancelButton: false)
            );
            // The rejected text is cleared, and LinkIsPopulated keeps its previous value.
            textBox.Text = string.Empty;
            return;
        }

        // Writes the normalized URL back to the box before marking the link populated.
        textBox.Text = url;
        LinkIsPopulated = true;
    }
    #endregion
}
