// Stand-in for Haley.Utils.LangUtils (not served here): registers the app's string resources
// and sets the culture they are read in.
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Haley.Utils;

public static class LangUtils
{
    /// <summary>
    /// The resources registered last, read from the assembly that registered them.
    /// </summary>
    public static ResourceManager ResourceManager { get; private set; }

    public static CultureInfo Culture { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Register(string resourceBaseName)
    {
        ResourceManager = new ResourceManager(resourceBaseName, Assembly.GetCallingAssembly());
    }

    /// <summary>
    /// Sets the culture of the calling thread and of every thread started later.
    /// </summary>
    public static void ChangeCulture(CultureInfo culture)
    {
        Culture = culture;
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }
}
