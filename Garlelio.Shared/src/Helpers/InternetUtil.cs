/*
 * Network helpers, starting with a connectivity probe that sends an HTTP GET to a fixed health
 * endpoint and counts only a 200 response as online. A polling wrapper repeats that probe with
 * delays between attempts. Another helper reports the first active Wi-Fi or Ethernet adapter, and
 * a URL opener falls back to platform commands when the shell launch throws. The probe and the
 * poll log failures and return false instead of throwing.
 */
using System;
using Garlelio.Shared.Logger;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Garlelio.Shared.Extensions;
using Microsoft.Extensions.Logging;

namespace Garlelio.Shared.Helpers;

public static class InternetUtil
{
    public static async Task<bool> CheckIfInternetConnectionExistsAsync(bool retryIfHostNotFound = true)
    {
        try
        {
            using var httpClient = new HttpClient();
            var response = await httpClient.GetAsync(new Uri("https://global.api.service.example/health"));
            return response.StatusCode == HttpStatusCode.OK;
        }
        catch (Exception ex)
        {
            // Only request failures with an inner socket error get special handling; any other
            // exception falls through to the generic log line and false.
            if (ex is HttpRequestException && ex.HasInnerExceptionOfType<SocketException>(out var socketException))
            {
                // Error code 11004 is the only case the probe retries.
                var isVpnHostNotFound = socketException.ErrorCode == 11004;
                
                GarlelioLogger.AddToLog(
                    $"Check internet connection failure (error code: {socketException.ErrorCode}). Is VPN issue: {isVpnHostNotFound}",
                    LogLevel.Information);

                if (isVpnHostNotFound && retryIfHostNotFound)
                {
                    // The DNS resolution may be not completed yet as VPN may still not be connected.
                    // Retry after 1 second
                    await Task.Delay(1000);
                    // This retries once; any further retries are left to the caller.
                    return await CheckIfInternetConnectionExistsAsync(false);
                }
                
                return false;
            }

            GarlelioLogger.AddToLog("Check internet connection failure.", LogLevel.Information);
            return false;
        }
    }
    
    public static string GetNetworkType()
    {
        // Adapters are checked in the order the OS lists them, so the first one that is up and is
        // Wi-Fi or Ethernet decides the result. An empty string means no such adapter was found.
        foreach (var nic in NetworkInterface.GetAllNetworkInterfaces().Where(x => x.OperationalStatus == OperationalStatus.Up))
        {
            if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                return "WIFI";

            if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                return "Ethernet";
        }
        
        return string.Empty;
    }

    public static async Task<bool> WaitForInternetConnectionAsync(int numberOfRetries = 5, int delayBetweenRetriesInMilliseconds = 3000)
    {
        try
        {
            // With the defaults, up to five probes run, with a 3000 ms wait after each failure
            // including the last. A fully offline run therefore takes about 15 seconds plus probe
            // time. Zero or negative retries return false at once.
            for (int i = 0; i < numberOfRetries; i++)
            {
                var checkInternetConnection = await CheckIfInternetConnectionExistsAsync();

                if (checkInternetConnection)
                {
                    GarlelioLogger.AddToLog($"WaitForInternetConnection iteration: {i} - connected to the internet.", LogLevel.Information);
                    return true;
                }

                GarlelioLogger.AddToLog($"WaitForInternetConnection iteration: {i} - still not connected to the internet.", LogLevel.Information);

                await Task.Delay(delayBetweenRetriesInMilliseconds);
            }

            return false;
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddToLog($"WaitForInternetConnection failed with exception: {ex}", LogLevel.Error);
            return false;
        }
    }
    
    public static void OpenUrl(string url)
    {
        try
        {
            Process.Start(new ProcessStartInfo(url)
            {
                UseShellExecute = true,
                Verb = "open"
            });
        }
        catch (Exception e)
        {
            GarlelioLogger.AddToLog($"OpenUrl failed: {e}", LogLevel.Error);
            
            // The fallback launches are not inside a try, so their exceptions reach the caller; on
            // any other platform the method returns after only logging.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Escapes cmd's special characters with carets so that, for example, an ampersand
                // in a query string is not read as a command separator. Carets are doubled first
                // so the added ones stay single.
                url = url.Replace("^", "^^").Replace("&", "^&").Replace("|", "^|").Replace("<", "^<").Replace(">", "^>");
                Process.Start(new ProcessStartInfo("cmd", $"/c start {url}")
                {
                    CreateNoWindow = true
                });
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Process.Start("xdg-open", url);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                Process.Start("open", url);
            }
        }
    }
}
