/*
 * Captures a key combination into a ShortcutModel for a modal dialog and decides whether OK may be
 * pressed. Each OnKeyDown records the pressed key, then checks for a duplicate through the
 * shortcuts handler and for an empty or unparseable shortcut. It then updates a private enabled
 * flag, the tooltip and the duplicate error text. IsOkButtonEnabled reads that flag under the same
 * lock, and GetOkModalResult returns the edited shortcut.
 */
using RenraNix.ViewModels.Base;
using System.Threading;
using System.Threading.Tasks;
using RenraNix.View.Modals.Base;
using Garlelio.Shared.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using RenraNix.Localization;
using RenraNix.Handlers.Interfaces;
using System.Windows;
using System.Windows.Input;
using RenraNix.Extensions;

namespace RenraNix.ViewModels;

public partial class CreateShortcutViewModel : ModalViewModelBase<ShortcutModel>
{
    [ObservableProperty]
    private Visibility _errorTextVisibility = Visibility.Collapsed;

    [ObservableProperty]
    private ShortcutModel _shortcut;

    [ObservableProperty]
    private string _toolTip;

    /// <summary>
    /// Static, so one lock is shared by every instance; it keeps the flag write in OnKeyDown and
    /// the read in IsOkButtonEnabled from interleaving.
    /// </summary>
    private static readonly Lock _okButtonLock = new();
    private readonly IShortcutsHandler _shortcutHandler;
    private bool _isOkButtonEnabled;

    public CreateShortcutViewModel(ShortcutModel shortcut, IShortcutsHandler shortcutHandler)
    {
        Shortcut = shortcut;
        this._shortcutHandler = shortcutHandler;

        ToolTip = LocalizationStrings.PressNewKeyCombination;
        ShowHideShortcutAlreadyExistsErrorText(false);

        OkButtonMinWidth = 147;
        CancelButtonMinWidth = 147;
    }

    public void OnKeyDown(KeyEventArgs args)
    {
        using (_okButtonLock.EnterScope())
        {
            // When Key is Alt and SystemKey carries a different real key, that key is recorded
            // instead of Alt itself.
            if (args.Key.IsAltKey() && args.SystemKey != Key.None && !args.SystemKey.IsAltKey())
            {
                Shortcut.SetValidShortcutFromKeyEvent(args.SystemKey);
            }
            else
            {
                Shortcut.SetValidShortcutFromKeyEvent(args.Key);
            }

            var shortcutAlreadyExists = _shortcutHandler.ShortcutAlreadyExists(Shortcut, true);
            // Any one failing check disables OK: a duplicate, an empty shortcut, a failed parse,
            // or a parsed key of None.
            if (shortcutAlreadyExists ||
                Shortcut.IsEmpty ||
                !Shortcut.TryParseShortcut(out var key, out _) ||
                key == Key.None)
            {
                _isOkButtonEnabled = false;
            }
            else
            {
                _isOkButtonEnabled = true;
            }
            // The prompt tooltip stays until a valid combination is entered.
            ToolTip = _isOkButtonEnabled ? null : LocalizationStrings.PressNewKeyCombination;
            // The error text appears only for duplicates, not for empty or unparseable input.
            ShowHideShortcutAlreadyExistsErrorText(shortcutAlreadyExists);

            // Marking the event handled stops the key from reaching other handlers.
            args.Handled = true;
        }
    }

    private void ShowHideShortcutAlreadyExistsErrorText(bool show)
    {
        ErrorTextVisibility = show ? Visibility.Visible : Visibility.Collapsed;
    }

    protected override Task<DialogResult<ShortcutModel>> GetOkModalResult()
    {
        // Returns the same Shortcut instance that OnKeyDown mutated.
        return Task.FromResult(new DialogResult<ShortcutModel>(Shortcut, cancelled: false));
    }

    protected override bool IsOkButtonEnabled()
    {
        using (_okButtonLock.EnterScope())
        {
            return _isOkButtonEnabled;
        }
    }
}
