/*
 * Builds workspace addresses under a fixed domain and reads workspace subdomains back out of URLs.
 * ExtractSubdomainFromUrl cuts a URL down to the text before the domain with
 * GetFirstPartOfGarlelioUrl and strips schemes and environment labels. It then uses the boot
 * data's target datacenter to rule out that datacenter's own host, comparing both sides through
 * TrimUrl. IsValidLink is a separate http/https link check.
 */
using Garlelio.Shared.Model;
using System;
using System.Linq;

namespace Garlelio.Shared.Helpers
{
    public static class UrlUtil
    {
        // The domain that the subdomain sign-in builds its address on and that
        // GetFirstPartOfGarlelioUrl reads the subdomain back from.
        private const string GARLELIO_DOMAIN = ".garlelio.example";

        public static string GetSubdomainUrl(string subdomainName)
        {
            return $"https://{subdomainName}{GARLELIO_DOMAIN}";
        }

        public static bool IsValidLink(string link)
        {
            if (string.IsNullOrWhiteSpace(link))
                return false;

            if (!Uri.TryCreate(link, UriKind.Absolute, out var uri))
                return false;

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return false;

            if (string.IsNullOrEmpty(uri.Host) || uri.Host.Split('.').Length < 2)
                return false;

            var tld = uri.Host.Split('.').Last();
            return System.Text.RegularExpressions.Regex.IsMatch(tld, @"^[a-z]{2,}$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        public static string ExtractSubdomainFromUrl(string baseUrl, BootData boot)
        {
            var url = GetFirstPartOfGarlelioUrl(baseUrl);

            if (string.IsNullOrWhiteSpace(url))
                return string.Empty;

            var parsedUrl = url.Replace("https://", string.Empty, StringComparison.OrdinalIgnoreCase)
                               .Replace("http://", string.Empty, StringComparison.OrdinalIgnoreCase)
                               .Replace(".fe.garlelio-dev.example", string.Empty, StringComparison.OrdinalIgnoreCase)
                               .Replace(".t8-env", string.Empty, StringComparison.OrdinalIgnoreCase)
                               .Replace(".t6-env", string.Empty, StringComparison.OrdinalIgnoreCase)
                               .Replace(".t4-env", string.Empty, StringComparison.OrdinalIgnoreCase)
                               .Replace(".dev.ops", string.Empty, StringComparison.OrdinalIgnoreCase)
                               .Replace(".stage.ops", string.Empty, StringComparison.OrdinalIgnoreCase);

            // When the URL is the target datacenter's own address, there is no workspace
            // subdomain.
            if (!string.IsNullOrWhiteSpace(boot?.targetDatacenter) && !boot.targetDatacenter.Equals("GLOBAL", StringComparison.OrdinalIgnoreCase))
            {
                if (boot.datacenters?.TryGetValue(boot.targetDatacenter, out var dataCenter) == true &&
                    !string.IsNullOrWhiteSpace(dataCenter.url) &&
                    TrimUrl(url) == TrimUrl(GetFirstPartOfGarlelioUrl(dataCenter.url)))
                    parsedUrl = string.Empty;
            }

            // Leftover dots or slashes mean it wasn't a single label; "app" is the generic host,
            // not a workspace.
            if (StringUtil.HasSpecialCharacters(parsedUrl) || parsedUrl.Equals("app", StringComparison.OrdinalIgnoreCase))
                return string.Empty;

            return parsedUrl;
        }

        public static string GetFirstPartOfGarlelioUrl(string garlelioUrl)
        {
            if (string.IsNullOrWhiteSpace(garlelioUrl))
                return string.Empty;

            // Exactly one occurrence of the domain is required; none or several give an empty
            // result.
            var url = garlelioUrl.Split(GARLELIO_DOMAIN);
            if (url == null || url.Length != 2)
            {
                // The dev domain is tried next; a URL that neither domain splits into exactly two
                // parts gives an empty string.
                url = garlelioUrl.Split(".fe.garlelio-dev.example");
                if (url == null || url.Length != 2)
                    return string.Empty;
            }

            return url[0];
        }

        private static string TrimUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return string.Empty;

            return url.Replace("https://", string.Empty, StringComparison.OrdinalIgnoreCase)
                      .Replace("http://", string.Empty, StringComparison.OrdinalIgnoreCase)
                      .Replace("www.", string.Empty, StringComparison.OrdinalIgnoreCase)
                      .TrimEnd('/')
                      .ToLower();
        }
    }
}
