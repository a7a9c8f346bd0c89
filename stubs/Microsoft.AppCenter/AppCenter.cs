// Stand-in for Microsoft.AppCenter (not served here): the analytics and crash-report service.
// It keeps what it is given and sends nothing anywhere.
namespace Microsoft.AppCenter;

public static class AppCenter
{
    public static string CountryCode { get; private set; }

    public static bool Started { get; private set; }

    public static void SetCountryCode(string countryCode)
    {
        CountryCode = countryCode;
    }

    /// <summary>
    /// Marks the service as started; the secret and the service types are not used.
    /// </summary>
    public static void Start(string appSecret, params Type[] services)
    {
        Started = true;
    }
}
