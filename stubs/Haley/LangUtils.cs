// Stand-in for Haley.Utils.LangUtils (not served here): registers the app's string resources
// and sets the culture they are read in.
using System.Globalization;

namespace Haley.Utils;

public static class LangUtils
{
    /// <summary>
    /// The app reads the registered resources through its own generated strings class, which
    /// follows the culture that ChangeCulture sets, so nothing more needs keeping here.
    /// </summary>
    public static void Register(string resourceBaseName)
    {
    }

    /// <summary>
    /// Sets the culture of the calling thread and of every thread started later.
    /// </summary>
    public static void ChangeCulture(CultureInfo culture)
    {
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }
}
