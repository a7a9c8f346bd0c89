using System.Windows.Input;

namespace RenraNix.Controls.Base;

/// <summary>
/// A text box for a number, time or duration with step buttons, whose commands its owner sets.
/// </summary>
public interface INumberBoxControl
{
    string Text { get; set; }
    bool IsEnabled { get; }
    ICommand LostFocusCommand { get; set; }
    ICommand IncreaseCommand { get; set; }
    ICommand DecreaseCommand { get; set; }
}
