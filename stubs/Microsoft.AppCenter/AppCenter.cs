// Stand-in for Microsoft.AppCenter (not served here): the analytics and crash-report service.
// This plain stand-in starts nothing and sends nothing anywhere.
namespace Microsoft.AppCenter;

public static class AppCenter
{
    public static void SetCountryCode(string countryCode)
    {
    }

    public static void Start(string appSecret, params Type[] services)
    {
    }
}
