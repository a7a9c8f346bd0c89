// Stand-in for WK.Libraries.WTL.ThemeListener (not served here), which reports changes of the
// Windows theme. This plain stand-in keeps the switch and the subscribers but watches no theme,
// so it raises nothing.
namespace WK.Libraries.WTL;

public static class ThemeListener
{
    public static bool Enabled { get; set; }

    public static event EventHandler<ThemeSettingsChangedEventArgs> ThemeSettingsChanged;

    public class ThemeSettingsChangedEventArgs : EventArgs
    {
    }
}
