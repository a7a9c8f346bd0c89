/*
 * Holds what one snackbar shows and does: message, button text and visibility, whether it can be
 * dismissed, the button command with its parameter, and the time before it closes itself.
 * CustomSnackbar copies these into its own properties when shown.
 */
using System.Windows.Input;

using Haley.Utils;

namespace RenraNix.Controls.Snackbar;

public class SnackbarData
{
    public string Message { get; set; }
    public string ButtonText { get; set; }
    public bool ButtonVisible { get; set; }
    public bool CanDismiss { get; set; }
    public ICommand ButtonCommand { get; set; }
    public object ButtonCommandParameter { get; set; }
    public TimeSpan Timeout { get; set; }

    public SnackbarData(
        string message,
        string buttonText,
        ICommand buttonCommand,
        object commandParameter,
        TimeSpan timeout,
        bool buttonVisible = true,
        bool canDismiss = true)
    {
        Message = message;
        ButtonText = buttonText;
        ButtonVisible = buttonVisible;
        CanDismiss = canDismiss;
        ButtonCommand = buttonCommand;
        ButtonCommandParameter = commandParameter;
        Timeout = timeout;
    }
}
