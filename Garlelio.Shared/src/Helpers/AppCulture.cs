/*
 * Gives one place to read and set the app's formatting culture and UI culture. The getters prefer
 * the process-wide default for new threads and fall back to the calling thread's culture. The
 * setters write both values, so the current thread and threads created later agree.
 */
namespace Garlelio.Shared.Helpers;

using System.Globalization;

public static class AppCulture
{
  private static readonly object _currentCultureLock = new();
  private static readonly object _currentUICultureLock = new();

  public static CultureInfo CurrentCulture
  {
    get
    {
      return
        CultureInfo.DefaultThreadCurrentCulture ??
        CultureInfo.CurrentCulture;
    }
    set
    {
      // Each property has its own lock, so concurrent sets of one property run one at a time
      // without blocking sets of the other.
      lock (_currentCultureLock)
      {
        CultureInfo.CurrentCulture.ClearCachedData();
        CultureInfo.DefaultThreadCurrentCulture?.ClearCachedData();

        CultureInfo.CurrentCulture = value;
        CultureInfo.DefaultThreadCurrentCulture = value;
      }
    }
  }

  public static CultureInfo CurrentUICulture
  {
    get
    {
      return
        CultureInfo.DefaultThreadCurrentUICulture ??
        CultureInfo.CurrentUICulture;
    }
    set
    {
      lock (_currentUICultureLock)
      {
        CultureInfo.CurrentUICulture.ClearCachedData();
        CultureInfo.DefaultThreadCurrentUICulture?.ClearCachedData();

        CultureInfo.CurrentUICulture = value;
        CultureInfo.DefaultThreadCurrentUICulture = value;
      }
    }
  }
}
