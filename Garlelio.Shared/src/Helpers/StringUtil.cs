/*
 * Collects string helpers: random alphanumeric generation, casing, URL encoding, quoting, format,
 * link and email checks. It also builds translated texts whose word order or wording depends on
 * the current app culture. Many helpers turn null or blank input into an empty string or false
 * rather than throwing.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Web;

namespace Garlelio.Shared.Helpers
{
    public static class StringUtil
    {
        private static readonly Random _random = new Random();

        private static readonly char[] _chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"
                                                    .ToCharArray();

        public static string RandomString(int length)
        {
            if (length <= 0)
                return string.Empty;

            // Each of the length positions independently picks one of the 62 characters, so
            // characters may repeat; length 5 makes five picks.
            return new string(Enumerable.Repeat(_chars, length).Select(s => s[_random.Next(s.Length)]).ToArray());
        }

        public static string FirstLetterToUpper(this string input)
        {
            if (!string.IsNullOrWhiteSpace(input))
            {
                var c = Char.ToUpper(input[0]);
                // Only the first character changes and the rest keeps its case, so "hELLO" becomes
                // "HELLO". Whitespace-only input returns empty, not the input.
                return $"{c}{input.Substring(1)}";
            }

            return string.Empty;
        }

        public static string FirstLetterToUpperRestLower(this string input)
        {
            if (!string.IsNullOrWhiteSpace(input))
            {
                var c = Char.ToUpper(input[0]); 
                return $"{c}{input.Substring(1).ToLower()}";
            }

            return string.Empty;
        }

        public static string UrlEncode(this string name)
        {
            if (!string.IsNullOrWhiteSpace(name))
                return HttpUtility.UrlEncode(name);

            return string.Empty;
        }

        public static string RemoveBulletFromProjectSearchText(string projectName)
        {
            if (string.IsNullOrWhiteSpace(projectName)) return string.Empty;

            // The longer patterns are removed first so that a bullet followed by two spaces or one
            // space goes together with its spacing. Any lone bullet left is then dropped.
            return projectName.Replace("●  ", string.Empty).Replace("● ", string.Empty).Replace("●", string.Empty);
        }

        public static bool AreEqual(this string str1, string str2, StringComparison? stringComparison = null)
        {
            // Null and empty are treated as equal here, unlike with string.Equals. Without a
            // comparison mode the check is ordinal.
            if (string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2))
                return true;

            if (!stringComparison.HasValue)
                return string.Equals(str1, str2);

            return string.Equals(str1, str2, stringComparison.Value);
        }

        public static bool HasSpecialCharacters(string str)
        {
            // Any character that is not a letter or digit counts as special, including spaces and
            // punctuation.
            return !string.IsNullOrEmpty(str) && str.Any(ch => !char.IsLetterOrDigit(ch));
        }

        public static string EscapeString(string str)
        {
            if (!string.IsNullOrWhiteSpace(str))
            {
                // Wraps the value in double quotes and doubles any inner quotes, so a"b becomes
                // "a""b".
                return "\"" + str.Replace("\"", "\"\"") + "\"";
            }

            return string.Empty;
        }

        /// <summary>
        /// Accepts exactly 24 characters, all letters or digits; char.IsLetter also admits
        /// non-Latin letters.
        /// </summary>
        public static bool IsId(string str) => !string.IsNullOrWhiteSpace(str) && str.Length == 24 && IsOnlyLettersAndNumbers(str);

        public static string RemoveNewLines(this string str)
        {
            return !string.IsNullOrEmpty(str) ? str.Replace(Environment.NewLine, "") : str;
        }

        public static bool IsOnlyLettersAndNumbers(string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return false;

            for (int i = 0; i < str.Length; i++)
            {
                if (!Char.IsLetter(str[i]) && !Char.IsNumber(str[i]))
                    return false;
            }

            return true;
        }

        public static string GetEntityPlaceholderText(this string genericTranslation, string entityLabel)
        {
            // In German the label is capitalised and, when the text has no {0} placeholder, placed
            // before the generic text. Other cultures append the label after it.
            var isGermanCulture = AppCulture.CurrentCulture.TwoLetterISOLanguageName.Equals("de");
            var isCurlyBracesInTranslation = genericTranslation.Contains("{0}");

            entityLabel = isGermanCulture ? FirstLetterToUpper(entityLabel) : entityLabel;

            if (isCurlyBracesInTranslation)
                return string.Format(genericTranslation, entityLabel);

            if (!isGermanCulture)
                return $"{genericTranslation} {entityLabel}";

            return $"{entityLabel} {genericTranslation}";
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
            return Regex.IsMatch(tld, @"^[a-z]{2,}$", RegexOptions.IgnoreCase);
        }

        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            try
            {
                var addr = new MailAddress(email);
                // MailAddress also parses forms such as a display name followed by an address in
                // angle brackets. Requiring the parsed address to equal the input rejects those
                // forms.
                return addr.Address == email;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// singularTranslation format:  You have been working for {0} minute
        /// pluralTranslation format:    You have been working for {0} minutes
        /// </summary>
        public static string GetYouHaveBeenWorkingXMinutesTranslation(string singularTranslation, string pluralTranslation, int minutes)
        {
            // Zero and one both use the singular text; only values above one pick the plural.
            return string.Format((minutes > 1) ? pluralTranslation : singularTranslation, minutes);
        }

        /// <summary>
        /// translation format:  The last activity was {0} minutes ago
        /// </summary>
        public static string GetXMinutesPassedSinceLastActivity(string translation, int minutes)
        {
            if (minutes > 1)
                return string.Format(translation, minutes);

            // For one minute or less in Portuguese, "passaram" is replaced with "passou" before
            // formatting. Other cultures use the text as given.
            var isPortugese = AppCulture.CurrentCulture?.TwoLetterISOLanguageName?.Equals("pt");

            if (isPortugese == true)
                return string.Format(translation.Replace("passaram", "passou"), minutes);

            return string.Format(translation, minutes);
        }

        public static string AddPeriod(string str)
        {
            if (str == null)
                return string.Empty;

            // A string already ending in a period is returned unchanged, so repeated calls never
            // double it; empty input becomes ".".
            if (str.EndsWith('.'))
                return str;

            return str + ".";
        }
    }
}
