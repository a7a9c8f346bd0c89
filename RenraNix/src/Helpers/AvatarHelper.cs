/*
 * Derives avatar initials from a name or an email, hashes them to a palette index, and maps that
 * index to a color string or a frozen brush for the light or dark theme. The static constructor
 * converts both palettes to brushes once. The hash index is cast to AvatarColor, and each lookup
 * checks its bounds and falls back to index 3.
 */
using System.Windows.Media;
using Garlelio.Shared.Helpers;

namespace RenraNix.Helpers
{
    public static class AvatarHelper
    {
        /// <summary>
        /// Each array is indexed in parallel with its palette from ApplicationConstants and is
        /// filled once by the static constructor.
        /// </summary>
        private static readonly SolidColorBrush[] LightBrushes;
        private static readonly SolidColorBrush[] DarkBrushes;

        static AvatarHelper()
        {
            var brushConverter = new BrushConverter();

            var lightColors = ApplicationConstants.LightProjectColors;
            var darkColors = ApplicationConstants.DarkProjectColors;

            LightBrushes = new SolidColorBrush[lightColors.Count];
            DarkBrushes = new SolidColorBrush[darkColors.Count];

            // The loop runs over the light count and indexes the dark list with the same i, so the
            // dark palette needs at least as many entries.
            for (int i = 0; i < lightColors.Count; i++)
            {
                var light = (SolidColorBrush)brushConverter.ConvertFromString(lightColors[i]);
                // Frozen brushes are immutable, so one instance can be shared by every avatar and
                // across threads.
                light.Freeze();
                LightBrushes[i] = light;

                var dark = (SolidColorBrush)brushConverter.ConvertFromString(darkColors[i]);
                dark.Freeze();
                DarkBrushes[i] = dark;
            }
        }

        public static string GetInitials(string name, string email = null)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                // Splitting on a null separator splits on whitespace, and RemoveEmptyEntries drops
                // the gaps left by repeated spaces.
                var parts = name.Trim().Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length == 1 && parts[0].Length > 0)
                {
                    return char.ToUpperInvariant(parts[0][0]).ToString();
                }

                // Takes the first letter of the first and the last word, so "ada m lovelace" gives
                // "AL".
                if (parts.Length > 1)
                {
                    char first = char.ToUpperInvariant(parts[0][0]);
                    char last = char.ToUpperInvariant(parts[parts.Length - 1][0]);
                    return $"{first}{last}";
                }
            }

            if (!string.IsNullOrWhiteSpace(email))
            {
                // Only the part before '@' is used: "john.doe@x" gives the local part "john.doe",
                // which splits into john and doe and yields "JD".
                var localPart = email.Trim().Split('@')[0];
                var emailParts = localPart.Split(new[] {'.', '_', '-'}, System.StringSplitOptions.RemoveEmptyEntries);

                if (emailParts.Length > 1)
                {
                    char first = char.ToUpperInvariant(emailParts[0][0]);
                    char last = char.ToUpperInvariant(emailParts[emailParts.Length - 1][0]);
                    return $"{first}{last}";
                }

                if (emailParts.Length == 1 && emailParts[0].Length > 0)
                {
                    return char.ToUpperInvariant(emailParts[0][0]).ToString();
                }
            }

            // The result is empty when neither source yields a letter, for example a blank name
            // and an email such as "@x".
            return string.Empty;
        }

        public static int GetColorIndexFromInitials(string initials)
        {
            if (string.IsNullOrWhiteSpace(initials))
            {
                // Blank initials get the fixed fallback index 3, the same default the lookup
                // methods use.
                return 3;
            }

            int hash = 0;
            var normalized = initials.Trim();

            for (int i = 0; i < normalized.Length; i++)
            {
                char c = normalized[i];
                // A polynomial hash with multiplier 31 that wraps on overflow in the default
                // unchecked context; "AB" gives 65*31+66 = 2081.
                hash = hash * 31 + (int)c;
            }

            int count = ApplicationConstants.LightProjectColors.Count;
            // With a palette of 10 colors, 2081 maps to index 1.
            return System.Math.Abs(hash) % count;
        }

        public static AvatarColor GetAvatarColorFromInitials(string initials)
        {
            // The index is reinterpreted directly as an AvatarColor, so enum values stand for
            // palette positions.
            return (AvatarColor)GetColorIndexFromInitials(initials);
        }

        public static string GetColorHex(AvatarColor color, bool isLightTheme)
        {
            int index = (int)color;

            var colors = isLightTheme
                ? ApplicationConstants.LightProjectColors
                : ApplicationConstants.DarkProjectColors;

            // Out-of-range values, such as an undefined enum value, fall back to index 3.
            if (index < 0 || index >= colors.Count)
            {
                index = 3;
            }

            return colors[index];
        }

        public static SolidColorBrush GetBackgroundBrush(AvatarColor color, bool isLightTheme)
        {
            int index = (int)color;

            // Returns the prebuilt frozen brushes, so repeated calls share instances instead of
            // allocating new ones.
            var brushes = isLightTheme ? LightBrushes : DarkBrushes;

            if (index < 0 || index >= brushes.Length)
            {
                index = 3;
            }

            return brushes[index];
        }

        public static SolidColorBrush GetBackgroundBrush(string initials, bool isLightTheme)
        {
            return GetBackgroundBrush(GetAvatarColorFromInitials(initials), isLightTheme);
        }
    }
}
